/*
 * Plays a skill that affects the caster's own team, with an optional close-up camera first. Spawn
 * creates the node and starts iProcess on the spawned object's own FXAllyEffect, so every later
 * field read comes from that instance. iProcess needs an FXPluginBase on the same object and
 * destroys itself without one. It runs in a fixed order: close-up camera, restore the view, wait,
 * apply hits to allies, then optionally end the caster's turn and self-destruct.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;

namespace BattleManager {

	[AddComponentMenu("[ PeltaVex ]/FX Node/FX-AllyEffect")]
    [DisallowMultipleComponent]
    public class FXAllyEffect : FXNode
    {
        [Header("FX AllyEffect")]
        public bool applyOnlyToAllySelected;
        public GameObject markTemplate;

        [Header("Camera Change")]
        public Camera fxCamera;
        public GameObject fxCameraBackground;
        [Range(0.01f, 5)]
        public float fxCameraTime;
        [Range(0.01f, 2)]
        [Tooltip("Tiempo de espera antes de aplicar el efecto")]
        public float fxDelay;

        [Header("Finish Turn")]
        [Tooltip("Si está marcado, este nodo fuerza terminar el turno del jugador utilizando el valor establecido en finishTurnTime. En caso contrario se debe marcar en la linea de tiempo del Actor con MoveToOrigin")]
        public bool doFinishTurn;
        [Range(0,20)]
        public float finishTurnDelay = 1;

        /// <summary>
        /// Keeps the camera and the mark template off until they are needed; the template stays
        /// inactive and only its spawned copies are turned on.
        /// </summary>
        public void Awake()
        {
            if (fxCamera)
            {
                fxCamera.enabled = false;
            }
            if (markTemplate)
            {
                markTemplate.SetActive(false);
            }
        }

        public override GameObject Spawn(SpawnMode mode, ActorInstance _parent, ActorInstance _target)
        {
            GameObject m = base.Spawn(mode, _parent, _target);
            if (m == null)
            {
                return null;
            }
            FXAllyEffect p = m.GetComponent<FXAllyEffect>();
            p.StartCoroutine(p.iProcess(_target, _parent, this));
            return m;
        }

        IEnumerator iProcess(ActorInstance _target, ActorInstance _parent, FXAllyEffect originData)
        {
            FXPluginBase plugin = GetComponent<FXPluginBase>();
            if (plugin == null)
            {
                Debug.LogWarningFormat("<b>Actor {0}: {1}</b>\nFXAllyEffect requiere un FXPluginEffect", _parent.name, name);
                Destroy(gameObject);
                yield break;
            }

            // The caster's scale is saved here because the close-up forces it to one and it must
            // be put back after fxCameraTime.
            Vector3 actorScale = _parent.transform.localScale;            
            UI.LevelCanvas canvas = _parent.getLevelCanvas();
            if (fxCamera)
            {
                fxCamera.enabled = true;
                if (_parent && _parent.actor)
                {
                    _parent.actor.cTint = Constants.TINT_DEFAULT;
                    _parent.actor.SetRendererLayer(15);
                    _parent.transform.localScale = Vector3.one;
                }
            }
            if (fxCamera)
            {
                // The 2D canvas is hidden only for the close-up, but it is shown again below in
                // either case.
                canvas.ShowCanvas2D(false);
            }
            // This wait runs even when there is no fxCamera, so fxCameraTime always delays the
            // effect.
            yield return new WaitForSeconds(fxCameraTime);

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
            yield return new WaitForSeconds(fxDelay);

            List<ActorInstance> targetList = _parent.GetTeamList(true);
            // Each teammate gets its own HeroHit with the caster as attacker. With
            // applyOnlyToAllySelected, every ally except _target is skipped.
            foreach (ActorInstance t in targetList)
            {
                if(applyOnlyToAllySelected && t != _target)
                {
                    continue;
                }
                if (markTemplate != null)
                {
                    Transform markObj = t.SpawnGFX(markTemplate, null);
                    markObj.position = t.transform.position;
                    markObj.gameObject.SetActive(true);
                }
                HeroHit hit = new HeroHit(_parent, t, parentSkill);
                applyPluginsPostAttack(hit);
            }
            if (doFinishTurn)
            {
                // Ending the turn is skipped if the caster died during the waits above.
                yield return new WaitForSeconds(finishTurnDelay);
                if (!parentActor.IsDead())
                {
                    parentActor.actor.MoveToOrigin(0);
                }
            }
            Destroy(gameObject, config.autoDestroyTimeOut);
        }

    }
}
