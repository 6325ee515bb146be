/*
 * Controls one cinematic camera object that CinematicActivator switches on with StartActivation
 * and off with FinishActivation. While it is on, events on its animation clip call ShakeCamera,
 * which forwards to the scene's LevelCamera, and MoveEnemiesOnFinish, which only stores an action.
 * FinishActivation runs that stored action through OnFinishCallback and then hides the object.
 * With forceSpeed1x, the time scale is held at 1 for the cinematic and restored from settings
 * afterwards. StartActivation also switches the panoramic view, plays the activation sound and
 * hides the runtime HUD and option buttons.
 */
using UnityEngine;
using Core;
using BattleManager.UI;

namespace BattleManager
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Cinematic/Cinematic")]
    public class Cinematic : MonoBehaviour
    {
        public bool panoramic; //requires panoramic camera
        public bool forceSpeed1x;

        public Camera cam;
        public AudioClip soundActivation;
        [Range(0.0f, 15f)]
        public float soundDelay;
        public bool isSoundUI;

        /// <summary>
        /// Holds a deferred event handler and the AnimationEvent data it will receive.
        /// </summary>
        delegate void animEvent(AnimationEvent e);

        animEvent onFinishEvent = null;
        AnimationEvent onFinishData = null;
        LevelCamera nodeLevelCamera;
        public float timeOut = 5f;

        #region ANIMATIONEVENT METHODS

        //-------------------------------------
        //-- CORE

        void Start()
        {
            onFinishEvent = null;
            onFinishData = null;
            if (cam == null)
            {
                cam = GetComponentInChildren<Camera>();
            }
            // Tags this object MainCamera. LevelCamera.iShake moves Camera.main, which is looked
            // up among enabled cameras on objects with that tag.
            tag = "MainCamera";
        }

        //-------------------------------------
        //-- METHODS

        bool cache()
        {
            // The LevelCamera reference is fetched lazily from the scene's BattleManager. It is
            // kept once found and looked up again on each call while it is still null.
            if (nodeLevelCamera != null) { return true; }
            nodeLevelCamera = BattleManager.getSceneInstance().nodeCamera;
            return (nodeLevelCamera != null);
        }

        //-------------------------------------
        //-- EVENTS

        public void ShakeCamera(AnimationEvent e)
        {
            if (!cache()) { return; }

            // The event's float gives the shake duration in seconds, and its int gives the
            // magnitude in thousandths: an int of 200 shakes by up to 0.2 units.
            nodeLevelCamera.Shake(e.floatParameter, e.intParameter * 0.001f);
        }

        public void MoveEnemiesOnFinish(AnimationEvent e)
        {
            // Only one deferred action is kept. A later MoveEnemiesOnFinish event in the same clip
            // replaces the earlier one and its data.
            onFinishEvent = MoveEnemiesNow;
            onFinishData = e;
        }

        private void MoveEnemiesNow(AnimationEvent e)
        {
            BattleManager instance = BattleManager.getSceneInstance();

            foreach (ActorInstance ei in instance.iEnemies)
            {
                if (ei == null || ei.IsDead()) continue;

                // Translate uses local space by default, so each living enemy moves along its own
                // x axis by the event's float value. Null and dead entries are skipped.
                ei.transform.Translate(e.floatParameter, 0, 0);
            }
        }

        #endregion

        #region ANIMATION CALLBACK

        /// <summary>
        /// Does nothing unless an animation event has queued an action.
        /// </summary>
        public void OnFinishCallback()
        {
            if (onFinishEvent != null)
            {
                onFinishEvent(onFinishData);
            }
        }

        #endregion

        #region ACTIVATION METHODS

        public void StartActivation(LevelCanvas nodeCanvas)
        {
            //force game time scale to 1, for cinematic
            if (forceSpeed1x) { App.SetTimeScale(1f); }

            gameObject.SetActive(true);
            nodeCanvas.ShowPanoramic(panoramic);
            if (isSoundUI)
            {
                App.PlayUI(soundActivation, soundDelay);
            }
            else
            {
                App.PlaySound(soundActivation, soundDelay);
            }
            nodeCanvas.runtimeHUD.gameObject.SetActive(false);
            nodeCanvas.optionButtons.gameObject.SetActive(false);
        }

        public void FinishActivation()
        {
            //restore game time scale from ruler settings 
            if (forceSpeed1x) { App.getSettings().ApplySpeed(); }

            // The queued action runs before the object is deactivated.
            OnFinishCallback();
            gameObject.SetActive(false);
        }

        #endregion
    }
}
