/*
 * Plays a timed strike on a single target. Spawn grounds the target's Attacker node, clones the
 * effect there with SpawnAtPoint, freezes its animator, hides impactObjects and runs iProcess on
 * the clone. iProcess resumes the animation after startAnimDelay, reveals impactObjects and
 * applies damage after impactHitDelay, bounces the target, ends the turn when doFinishTurn is set,
 * fades the shadow and destroys the clone after config.autoDestroyTimeOut.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace BattleManager {

    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-Odin")]
    [DisallowMultipleComponent]
    public class FXOdin : FXNode {

        [Header("FX Odin")]
        [Range(0f, 10)]
        public float startAnimDelay;
        public Animator animatorControl;
        public DecalShadow shadow;

        [Header("Impact")]
        [Range(0f,4)]
        public float impactHitDelay;
        public List<GameObject> impactObjects;

        [Header("Finish Turn")]
        [Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn;
        [Range(0,20)]
        public float finishTurnDelay = 1.0f;


        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target) {
            if (_target == null) {
                Debug.LogWarningFormat("<b>Spawn FXImpact {0}</b>\nEstá marcado como proyectil, pero no hay objetivo", name);
                return null;
            }

            // The Attacker node itself is moved onto the ground, so the clone spawns at that
            // height.
            var attacker = _target.actor.getNode("Attacker");
            Util.placeOverGround(attacker, 0.05f, 1000); //encuentra la altura donde tiene que rotar el fx
            
            var result = base.SpawnAtPoint(attacker, _parent, _target);
            var self = result.GetComponent<FXOdin>();

            if (self.animatorControl) {
                // Speed 0 holds the animation still until iProcess sets it back to 1.
                self.animatorControl.speed = 0;
            }

            foreach(var obj in self.impactObjects) {
                obj.SetActive(false);
            }
            self.StartCoroutine(self.iProcess(_target, _parent, this));
            return result;
        }

        private IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXOdin originData) {
            // Delays of 0.01 s or less run on without yielding.
            if(startAnimDelay > 0.01f) {
                yield return new WaitForSeconds(startAnimDelay);
            }

            if (animatorControl) {
                animatorControl.speed = 1;
            }

            if (impactHitDelay > 0.01f) {
                yield return new WaitForSeconds(impactHitDelay);
            }
            foreach (var obj in impactObjects) {
                obj.SetActive(true);
            }

            parentActor.onDoAttack(this, _target, (int)config.damageClass, 0, config.fatalityFX);

            if (_target) {
                _target.DoBounceY();
            }

            // Without doFinishTurn this coroutine never moves the attacker back; with it, the move
            // happens after finishTurnDelay and only if the attacker is alive.
            if (doFinishTurn) {
                yield return new WaitForSeconds(finishTurnDelay);
                if (!parentActor.IsDead()) {
                    parentActor.actor.MoveToOrigin();
                }
            }

            if (shadow) {
                shadow.doDissapear();
            }
            Destroy(gameObject, config.autoDestroyTimeOut);
        }
    }
}
