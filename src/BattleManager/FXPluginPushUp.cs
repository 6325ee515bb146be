/*
 * Throws the hit actor upward with a physics impulse and can add a splash bounce.
 */
using UnityEngine;
using Core;
using Core.Class.Heroes;
using UI;
namespace BattleManager {
	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Plugin-PushUp")]
	public class FXPluginPushUp : FXPluginBase
    {
        [Range(0,100)]
        public float force = 10;
        [Range(0, 5)]
        public float waitTimeForBounce = 1;
        public bool doSplashBounce;
		public override void applyPostAttack(HeroHit hit)
		{
			if (hit != null && hit.target != null)
			{
                var rigidbody = hit.target.actor.GetComponent<UnityEngine.Rigidbody>();
                if(rigidbody != null)
                {
                    // Force is scaled by 100, so 10 gives an upward impulse of 1000. Actors
                    // without a Rigidbody get neither the push nor the splash.
                    rigidbody.AddForce(UnityEngine.Vector3.up * force * 100, UnityEngine.ForceMode.Impulse);
                    if (doSplashBounce)
                    {
                        hit.target.DoSplash(waitTimeForBounce);
                    }
                }
			}
		}
	}
}
