/*
 * After a hit, makes the target bounce along X or Y, depending on SmashX, using waitTime.
 */
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;
namespace BattleManager
{
	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-Smash")]
	public class FXPluginSmash : FXPluginBase
    {
        [Range(0,5)]
        public float waitTime = 1;
        public bool SmashX;

		public override void applyPostAttack(HeroHit hit)
		{
			if (hit != null && hit.target != null)
			{
                if (SmashX)
                {
                    hit.target.DoBounceX(waitTime, true);
                }
                else
                {
                    hit.target.DoBounceY(waitTime, true);
                }
			}
		}
	}
}
