/*
 * Spawns a ground effect under the target and applies a single hit once its animation has had time
 * to play. Spawn puts the clone at the target's hit node, freezes the clone's animator and hides
 * its impact objects, then starts iProcess. iProcess waits, unfreezes the animator, waits again,
 * shows the impact objects and deals the hit. It can optionally end the caster's turn, and it
 * fades the shadow before the clone is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BattleManager
{
    /// <summary>
    /// FXRoot, Efecto de impacto en el objetivo, normalmente elemental
    /// generados desde el suelo
    /// </summary>
    [
        AddComponentMenu("[ PeltaVex ]/FX Node/FX-Root"),
        DisallowMultipleComponent
    ]
    public class FXRoot : FXNode
    {
        [Header("FX Root"), Range(0, 10)]
        public  float startAnimDelay;

        public Animator                 animatorControl;
        
        public DecalShadow              shadow;

        [Header("Impact"), Range(0, 4)]
        public float                    impactHitDelay;
        public List<GameObject>         impactObjects;

        [Header("Finish Turn"), Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn;
        [Range(0, 20)]
        public float finishTurnDelay = 1.0f;

        public FXRoot() {}

        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {

            if (_target == null)
            {
                Debug.LogWarningFormat("<b>Spawn FXImpact {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", this.name);
                return null;
            }

            Transform point = _target.actor.getNode("HitPoint");
            // The target's HitPoint node is passed through Core.Util.placeOverGround before the
            // clone is placed on it.
            Core.Util.placeOverGround(point, 0.05f);

            // il effetto dovrebbe apparire sotto al piede destro.
            GameObject go = base.SpawnAtPoint(point, _parent, _target);
            FXRoot fxRoot = go.GetComponent<FXRoot>();

            // nascondiamo animator para no se activen los animacion
            if (fxRoot.animatorControl)
            {
                // Freezing the animator and hiding the impact objects on the clone keeps anything
                // from showing before startAnimDelay and impactHitDelay have passed.
                fxRoot.animatorControl.speed = 0.0f;
            }
            foreach (GameObject impactObject in fxRoot.impactObjects)
            {
                impactObject.SetActive(false);
            }

            fxRoot.StartCoroutine(fxRoot.iProcess(_target, _parent, this));

            return go;
        }
        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXRoot originData)
        {
            // Delays of 0.01 or less skip the wait entirely, so the effect starts in the same
            // frame as the spawn.
            if ( startAnimDelay > 0.01f )
            {
                yield return new WaitForSeconds(startAnimDelay);
            }

            // starting animation for ultima - 1
            if ( animatorControl )
            {
                animatorControl.speed = 1.0f;
            }

            // delay exta tras la para de animator y momento de impacta
            if (impactHitDelay > 0.01f)
            {
                yield return new WaitForSeconds(impactHitDelay);
            }

            // show all effects
            foreach (GameObject impactObject in impactObjects)
            {
                impactObject.SetActive(true);
            }
            
            // The hit lands after both delays. With startAnimDelay 1 and impactHitDelay 0.5, it
            // comes about 1.5 s after the spawn.
            parentActor.onDoAttack(this, _target, (int)config.damageClass, 0, config.fatalityFX);

            // Without doFinishTurn, this node never returns the caster; per the field's tooltip,
            // the actor's timeline must call MoveToOrigin.
            if ( doFinishTurn )
            {
                yield return new WaitForSeconds(finishTurnDelay);

                if( ! parentActor.IsDead() )
                {
                    parentActor.actor.MoveToOrigin(0);
                }
            }

            if ( shadow )
            {
                shadow.doDissapear();
            }

            // cleanup of level
            Destroy(this.gameObject, config.autoDestroyTimeOut);
        }

    }
}
