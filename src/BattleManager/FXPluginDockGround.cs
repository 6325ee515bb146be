/*
 * After spawning, waits for the end of the frame and one more frame, then places the source node's
 * transform over the ground with offset d.
 */
using UnityEngine;
using System.Collections;
using Core;
using Core.Class.Heroes;
namespace BattleManager
{

	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-DockGround")]
	public class FXPluginDockGround : FXPluginBase
    {
        public float d = 1;

		public override void applyPostSpawn(FXNode source)
		{
			StartCoroutine(iMoveToGround(source.transform));
		}

		IEnumerator iMoveToGround(Transform t)
		{
			yield return new WaitForEndOfFrame();
            yield return null;
			Util.placeOverGround(t, d, 1000);
			yield return null;
		}

	}
}
