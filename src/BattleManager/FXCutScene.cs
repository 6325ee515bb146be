/*
 * Plays a combat cutscene by switching to a dedicated camera for a set time, then places an impact
 * effect and deals the damage to the target. Spawn clones this node and runs iProcess on the
 * clone, passing the prefab as originData. iProcess runs in a fixed order. The intro turns the
 * camera on, re-layers and rescales the attacker, and hides the listed nodes and the 2D canvas.
 * After a wait of fxCameraTime, the outro undoes each of those changes, and then the impact, the
 * damage and the optional turn end follow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BattleManager
{
    /// 
    /// Este nodo ajusta la camara en ángulo offset para modificar el encuadre del
    /// la pelea. Permite evitar cortes de cámara y genera una impresión de "cortar" a una cinemática de combate
    /// Dependerá del pluginController asociado.
    ///  
    [AddComponentMenu("[ PeltaVex ]/FX Node/FX-CutScene")]
    [DisallowMultipleComponent]
    public class FXCutScene : FXNode
    {
        [Header("Camera Change")]
        public Camera fxCamera = null;
        public GameObject fxCameraBackground = null;
        /// <summary>
        /// Each listed transform is deactivated for the cutscene and reactivated in the outro; the
        /// list must not be null, because both loops iterate it without a check.
        /// </summary>
        public List<Transform> hideNodes;
        [Range(0.01f, 4f)]
        [Tooltip("Tiempo de duración del CutScene")]
        public float fxCameraTime;

        [Range(0.01f, 2f)]
        [Tooltip("Tiempo de espera antes de realizar el daño")]
        public float damageDelay;

        [Tooltip("FX-Node que aparece en el target (no realiza el daño)")]
        public FXNode impactFX;

        [Header("Finish Turn")]
        [Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn = false;
        [Range(0f, 20f)]
        public float finishTurnDelay = 1f;

        /// <summary>
        /// Disables the camera and hides the impact node at load, so neither shows before a
        /// cutscene runs; later the impact node is cloned with SpawnAtPoint and each clone is
        /// activated explicitly.
        /// </summary>
        public void Awake()
        {
            if (fxCamera)
            {
                fxCamera.enabled = false;
            }

            if (impactFX)
                impactFX.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns null when the base spawn fails; otherwise the coroutine runs on the spawned
        /// copy's own component, so its fields and its Destroy act on the copy and not on this
        /// prefab.
        /// </summary>
        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            var itemNode = base.Spawn(mode, _parent, _target);
            if (itemNode == null)
            {
                return null;
            }
            var fxCutScene = itemNode.GetComponent<FXCutScene>();
            fxCutScene.StartCoroutine(fxCutScene.iProcess(_target, _parent, this));
            return itemNode;
        }

        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXCutScene originData)
        {
            // A node without an FXPluginBase on the same object removes itself at once, so no
            // camera change and no damage happen.
            if (GetComponent<FXPluginBase>() == null)
            {
                Debug.LogWarningFormat("<b>Actor {0}: {1}</b>\nFXAllyEffect requiere un FXPluginEffect", _parent.name, this.name);
                Destroy(gameObject);
                yield break;
            }

            #region Intro - Camera
            // The scale is saved before the intro forces it to one, so the outro can put it back.
            Vector3 actorScale = _parent.transform.localScale;
            global::BattleManager.UI.LevelCanvas canvas = _parent.getLevelCanvas();

            if (fxCamera)
            {
                fxCamera.enabled = true;
                if (_parent && _parent.actor)
                {
                    _parent.actor.cTint = Core.Constants.TINT_DEFAULT;
                    // The attacker is moved to layer 15 for the cutscene; SetTeamRenderLayer in
                    // the outro puts it back on its team layer.
                    _parent.actor.SetRendererLayer(15);
                    _parent.transform.localScale = Vector3.one;
                }
            }

            foreach (var hideNode in hideNodes)
            {
                hideNode.gameObject.SetActive(false);
            }

            // The 2D canvas is hidden only when a cutscene camera exists, but the outro shows it
            // again in either case.
            if (fxCamera)
            {
                canvas.ShowCanvas2D(false);
            }

            #endregion

            #region Jugando la animación

            yield return new WaitForSeconds(fxCameraTime);

            #endregion

            #region Outro - Camera
            foreach (var hideNode in hideNodes)
            {
                hideNode.gameObject.SetActive(true);
            }

            // Scale is restored under the same condition it was changed, so a node without
            // fxCamera never alters the actor scale.
            if (fxCamera)
            {
                _parent.transform.localScale = actorScale;
                fxCamera.enabled = false;
            }
            if (fxCameraBackground)
            {
                fxCameraBackground.SetActive(false);
            }

            canvas.ShowCanvas2D(true);
            _parent.SetTeamRenderLayer();
            #endregion

            #region Impact point
            // impactFX is optional; a cutscene without an impact node skips this and the damage
            // below still runs.
            if (impactFX)
            {
                // The impact clone sits at the target's position and is passed to FlipFix together
                // with the attacker before being activated.
                var impactInstance = impactFX.SpawnAtPoint(_target.transform.position);
                FXNode.FlipFix(_parent, impactInstance);
                impactInstance.SetActive(true);
            }
            #endregion

            // Damage lands damageDelay seconds after the outro; the hit index passed is always 0,
            // since this node deals a single hit.
            yield return new WaitForSeconds(damageDelay);
            _parent.onDoAttack(this, _target, (int)config.damageClass, 0, config.fatalityFX);
            // With doFinishTurn off, the turn has to be closed elsewhere, as the tooltip notes;
            // with it on, the attacker returns to origin after finishTurnDelay unless it died
            // meanwhile.
            if( doFinishTurn )
            {
                yield return new WaitForSeconds(finishTurnDelay);
                if( !parentActor.IsDead() )
                {
                    parentActor.actor.MoveToOrigin();
                }
            }

            // The copy removes itself config.autoDestroyTimeOut seconds after the sequence ends.
            Destroy(gameObject, config.autoDestroyTimeOut);
        }
    }
}
