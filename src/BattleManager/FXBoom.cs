/*
 * Spawns an impact effect and, after damageDelay, shakes the main camera before the node destroys
 * itself. Both spawn paths, at the target's named node or at a world point, go through
 * OnAfterSpawn, which starts iProcess on the new instance. A missing target stops Spawn before
 * anything is created.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;

namespace BattleManager {

	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-Boom")]
    [DisallowMultipleComponent]
    public class FXBoom : FXNode
    {
        [Header("FX Boom Config")]
        [Range(0, 10)]
        public float damageDelay = 1;
        [Range(0, 2)]
        public float shakeMagnitude = 1;
        [Range(0, 2)]
        public float shakeDuration;
        public string spawnPoint = "ArrowHitPoint";

        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXImpact {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", name);
                return null;
            }

            // The node named by spawnPoint on the target actor sets where the effect appears.
            Transform t = _target.actor.getNode(spawnPoint);
            GameObject newInstance = base.SpawnAtPoint(t, _parent, _target);
            return OnAfterSpawn(newInstance);
        }

        public override GameObject SpawnAtPoint(Vector3 p)
        {
            GameObject newInstance = base.SpawnAtPoint(p);
            return OnAfterSpawn(newInstance);
        }

        public GameObject OnAfterSpawn(GameObject newInstance)
        {
            FXBoom p = newInstance.GetComponent<FXBoom>();
            p.StartCoroutine(p.iProcess(this));
            return newInstance;
        }

        /// <summary>
        /// damageDelay only delays the shake and the destroy timer here; shakes of 0.01 seconds or
        /// less are skipped, as is a main camera without a LevelCamera.
        /// </summary>
        IEnumerator iProcess(FXBoom originData)
        {
            yield return new WaitForSeconds(damageDelay);
            if (shakeDuration > 0.01f)
            {
                LevelCamera lc = Camera.main.GetComponent<LevelCamera>();
                if (lc)
                {
                    lc.Shake(shakeDuration, shakeMagnitude);
                }
            }

            Destroy(gameObject, config.autoDestroyTimeOut);
        }
    }
}
