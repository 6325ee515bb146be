/*
 * Drives the battle view camera. In LateUpdate it follows the active CameraBattle slot, moving
 * toward the slot camera's position and turning to look at the target plus the slot's offset. A
 * fixed-step loop makes the easing independent of frame rate. SetFocus runs a coroutine that zooms
 * and turns toward an actor, then eases back to the pose stored by SetOrigin. While zoom.focus is
 * set, LateUpdate does nothing. The class also shakes Camera.main, and it walks the target's
 * NavMeshAgent to hero slot 0 before calling BattleManager.StartBattle. activeCameraIndex, the two
 * easing factors and acumDeltaTime are shared between the follow loop, NextCameraIndex and
 * FinishTransition.
 */
using UnityEngine;
using System;
using System.Collections;
using BattleManager.UI;
using Core;
using Core.Helpers;
using Core.Simulation;
using Core.Class;
using Core.Class.Heroes;

namespace BattleManager
{
    public class LevelCamera : GlobalLight
    {
        /// <summary>
        /// The FOV used outside focus zooms, chosen from the screen aspect by updateDefaultFOV.
        /// </summary>
        float sceneFOV = 25f; //by default 25

        //-------------------------------------
        //-- VARIABLES

        [Header("Transitions")]
        public Transform target; //cinematic target
        public CameraBattle[] battleCameras; //camera slots

        public LevelCameraZoom zoom;

        [Header("Runtime - Debug")]
        [Tooltip("Camara actual activa para el auto enfoque")]
        public int activeCameraIndex; //the index of the current camera in the array

        /// <summary>
        /// The pose recorded by SetOrigin, which the focus coroutine returns to after a zoom.
        /// </summary>
        Vector3 positionZero;
        Quaternion rotationZero;

        /// <summary>
        /// These start at 0 and ease toward the active slot's values, so each new slot begins with
        /// a gentle follow.
        /// </summary>
        float positionFactor; //positionFactor value used in the script
        float rotationFactor; //rotationFactor value used in the script

        /// <summary>
        /// Real time not yet spent in whole fixed steps by LateUpdate, carried over between frames.
        /// </summary>
        float acumDeltaTime = 0f;
        Camera mCamera;

        [Header("Camera FOV")]
        public float ratio43 = 29f;
        public float ratio169 = 26f;
        public float ratioDefault = 26f;

        //coroutine camera zoom
        IEnumerator mFocusCoroutine = null;

        #region CORE METHODS

        /// <summary>
        /// Picks the FOV by aspect ratio: 1024x768 gives 1.33, which is below 1.45, so ratio43 is
        /// used. 1920x1080 gives 1.78, which is above 1.6, so ratio169 is used. Anything from 1.45
        /// to 1.6, such as 1.5, keeps ratioDefault.
        /// </summary>
        public void updateDefaultFOV()
        {
            sceneFOV = ratioDefault;
            float r = (float)Screen.width / (float)Screen.height;
            
            if (r < 1.45f) sceneFOV = ratio43; //ratio 4:3
            if (r > 1.6f) sceneFOV = ratio169; // ratio 16:9
        }

        void Start()
        {
            mCamera = GetComponent<Camera>();
            // Starts with no slot selected. The first NextCameraIndex call moves the index to 0.
            activeCameraIndex = -1;
            positionFactor = 0.0f;
            rotationFactor = 0.0f;
            updateDefaultFOV();
            mCamera.fieldOfView = sceneFOV;

            // If the target has a NavMeshAgent, it is set to turn quickly and stop tightly, with
            // avoidance off, so the camera target follows its path closely.
            if (target)
            {
                UnityEngine.AI.NavMeshAgent targetAgent = target.GetComponent<UnityEngine.AI.NavMeshAgent>();
                if (targetAgent)
                {
                    targetAgent.angularSpeed = 360;
                    targetAgent.stoppingDistance = 0.1f;
                    targetAgent.radius = 0.1f;
                    targetAgent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.NoObstacleAvoidance;
                }
            }
            Init();
        }

        #endregion

        #region PLAY METHODS

        /// <summary>
        /// Advancing the slot resets both easing factors to 0, so the camera accelerates smoothly
        /// toward the new slot instead of jumping.
        /// </summary>
        public void NextCameraIndex()
        {
            activeCameraIndex++;
            positionFactor = 0.0f;
            rotationFactor = 0.0f;
        }

        public Camera getCamera()
        {
            return mCamera;
        }

        /// <summary>
        /// The FOV is recalculated first, so a changed screen size is picked up when the camera is
        /// switched. The AudioListener follows the camera's enabled state.
        /// </summary>
        public void SetActive(bool state)
        {
            updateDefaultFOV();
            mCamera.enabled = state;
            AudioListener al = GetComponent<AudioListener>();
            if (al != null)
            {
                al.enabled = state;
            }

        }

        /// <summary>
        /// Must be called before a focus zoom, because iFocus eases back to and snaps to this
        /// stored position and rotation.
        /// </summary>
        public void SetOrigin()
        {
            positionZero = MathUtil.NewVector3(transform.position);
            rotationZero = MathUtil.NewQuaternion(transform.rotation);
        }

        //update scene to inspector lighting settings
        void OnValidate()
        {
            SetSceneLight(sceneLight);
        }

        #endregion

        #region ENEMY FOCUS - EFFECTS

        /// <summary>
        /// Any running focus is stopped first. A null actor clears the focus and returns without
        /// zooming, which lets LateUpdate resume following.
        /// </summary>
        public void SetFocus(ActorInstance _newFocus, float _focusTime, float _waitTime, float _speedScale)
        {
            if (mFocusCoroutine != null) { StopCoroutine(mFocusCoroutine); }

            zoom.focus = _newFocus;
            if (_newFocus == null)
            {
                return;
            }
            zoom.time = _focusTime;
            mFocusCoroutine = iFocus(_waitTime, _speedScale);
            StartCoroutine(mFocusCoroutine);
        }

        /// <summary>
        /// The first phase turns toward the actor's ZoomCamera node and narrows the FOV for
        /// zoom.time seconds. The second phase waits waitSeconds and then eases FOV, rotation and
        /// position back toward sceneFOV and the stored origin.
        /// </summary>
        IEnumerator iFocus(float waitSeconds, float speedScale)
        {
            if (zoom.focus == null) yield break;
            updateDefaultFOV();
            float t = 0.0f;
            float inc = 0.0f;
            float deltaTime = 1;
            float zoomFOV = zoom.FOV;
            // The argument is replaced with 1, so the step growth below is fixed per frame.
            speedScale = 1f;

            // iter is the game time scale, but never less than 1, so faster game speeds make every
            // lerp step proportionally larger.
            float iter = App.gameTimeScale;
            if (iter < 1.0f) iter = 1.0f;
            CameraBattle activeBC = Util.TryGetValue(battleCameras, activeCameraIndex);
            if (activeBC)
            {
                // The active slot can shift the zoom FOV: a zoom FOV of 30 with an offsetZoomFOV
                // of -5 zooms to 25.
                zoomFOV += activeBC.offsetZoomFOV;
            }

            Camera cam = GetComponent<Camera>();
            Transform zoomCameraActor = zoom.focus.actor.getNode("ZoomCamera");

            while (zoom.focus != null && t < zoom.time)
            {
                t += Time.deltaTime;                      //accumulate time
                // The lerp weight grows by 0.075 each frame, capped at 1.25. The turn therefore
                // eases in: about 0.0075 of the remaining angle on the first frame, rising to
                // 0.125 per frame at 1x speed.
                inc += 0.075f * speedScale;
                if (inc > 1.25f) inc = 1.25f;

                zoom.timeLeft = zoom.time - t; //remain time

                //rotation focus
                Quaternion targetRotation = Quaternion.LookRotation(zoomCameraActor.position - cam.transform.position);
                cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, targetRotation, inc * 0.1f * deltaTime * iter);

                //position and fov focus
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, zoomFOV, inc * zoom.speed * iter);

                yield return null;
            }

            // Both the timer and the weight are reset so the return phase ramps up from zero.
            inc = t = 0.0f;

            // back to zero
            yield return new WaitForSeconds(waitSeconds);

            // The return is limited to 9 seconds of scaled time. It ends early once the rotation
            // is close to the origin (quaternion dot above 0.95) and the FOV is within 0.05 of
            // sceneFOV.
            while (t <= 9.0f)   //force 9 second maximum
            {
                t += Time.deltaTime;                      //accumulate time
                inc += 0.085f * speedScale;
                if (inc > 4f) inc = 4f;

                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, sceneFOV, inc * zoom.speed * iter);

                //rotation focus
                cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, rotationZero, inc * 0.1f * deltaTime * iter);
                cam.transform.position = Vector3.Lerp(cam.transform.position, positionZero, inc * 0.1f * deltaTime * iter);

                float qd = Quaternion.Dot(cam.transform.rotation, rotationZero);
                if (qd > 0.95f && Math.Abs(cam.fieldOfView - sceneFOV) < 0.05f)
                {
                    break;
                }

                yield return null;
            }

            acumDeltaTime = 0;
            // The final values are applied directly, so any remaining difference is removed.
            // Clearing zoom.focus hands control back to LateUpdate.
            cam.fieldOfView = sceneFOV;

            transform.rotation = rotationZero;
            mFocusCoroutine = null;
            rotationFactor = 0;
            zoom.focus = null;
            yield return null;
        }


        #endregion


        #region EFFECTS - SHAKE CAMERA

        /// <summary>
        /// Each call starts its own shake coroutine. Overlapping shakes each restore the position
        /// they saw when they started.
        /// </summary>
        public void Shake(float duration, float magnitude)
        {
            StartCoroutine(iShake(duration, magnitude));
        }

        IEnumerator iShake(float duration, float magnitude)
        {
            Transform tc = Camera.main.transform;

            // Elapsed time starts slightly above zero so that percentComplete is never exactly
            // zero.
            float elapsed = 0.001f;
            Vector3 posZero = tc.position;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;

                float percentComplete = elapsed / duration;
                // The damper stays at 1 for the first 75% of the duration, then drops linearly to
                // 0. At 87.5%, 4*0.875-3 = 0.5, so the offset is halved.
                float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

                // map value to [-1, 1]
                float x = 0;
                float y = UnityEngine.Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;

                tc.position = new Vector3(posZero.x + x, posZero.y + y, posZero.z);

                yield return null;
            }
            // The starting position is restored once the duration has passed.
            tc.position = posZero;
        }

        #endregion

        /// <summary>
        /// Snaps directly to the active slot's position and look-at, without easing.
        /// </summary>
        public void FinishTransition()
        {
            //get a reference to our current camera
            CameraBattle activeBC = Util.TryGetValue(battleCameras, activeCameraIndex);

            if (activeBC == null) return;

            //make sure it exists
            if (activeBC.cam == null)
            {
                Debug.LogWarningFormat("<b>LevelCamera</b>\nNo se ha encontrado la cámara con índice {0}", activeCameraIndex);
                return;
            }

            //the position we want to be at is defined by the position of our current camera (and its positionFactor value)
            transform.position = activeBC.cam.transform.position;

            //aaand we do the same thing again, but this time for the rotation
            transform.rotation = Quaternion.LookRotation((target.transform.position + activeBC.targetOffset) - transform.position);

            // Clearing the time backlog stops LateUpdate from running a burst of catch-up steps
            // right after the snap.
            acumDeltaTime = 0f;
        }

        void LateUpdate()
        {
            // While a focus zoom is running, the follow loop leaves the camera alone.
            if (zoom.focus != null) return;
            //if there is no set target we are not going to do anything
            if (target == null) return;

            //loop iterator
            float __fixedDeltaTime = 0.008333334f;
            // Real time is split into 1/120 s steps, with the remainder carried in acumDeltaTime.
            // At 60 fps a frame of 0.0167 s gives 2 steps, so the easing speed does not depend on
            // frame rate.
            int steps = 0;

            //accumulate real time
            acumDeltaTime += Time.deltaTime;
            //how many delta time we have to process since last update
            while (acumDeltaTime >= __fixedDeltaTime)
            {
                steps++;
                acumDeltaTime -= __fixedDeltaTime;
            }

            //get a reference to our current camera
            CameraBattle activeBC = Util.TryGetValue(battleCameras, activeCameraIndex);

            if (activeBC == null)
            {
                return;
            }

            //make sure it exists
            if (activeBC.cam == null)
            {
                Debug.LogWarningFormat("<b>LevelCamera</b>\nNo se ha encontrado la cámara con índice {0}", activeCameraIndex);
                return;
            }

            // In each step, the factors move toward the slot's values by smoothFactor. Position
            // and rotation then move toward their goals by half of each factor.
            for (int i = 0; i < steps; i++) {
                float iter = 1;

                //we smoothly interpolate between the current value of our positionFactor and the value we want it to be
                //(smoothFactor is used to calculate how large the difference between these two values has to be before we change it)
                positionFactor = Mathf.Lerp(positionFactor, activeBC.positionFactor, activeBC.smoothFactor);

                //do the exact same thing again, but this time for rotationFactor
                rotationFactor = Mathf.Lerp(rotationFactor, activeBC.rotationFactor, activeBC.smoothFactor);

                //newPosition is the position we want to be at right now
                Vector3 newPosition = activeBC.cam.transform.position; //just for clarity

                //apply position
                transform.position = Vector3.Lerp(transform.position, newPosition, positionFactor * iter * 0.5f);

                //calculate the difference between our current position and the position of the target, then add the offset from our target
                Quaternion newRotation = Quaternion.LookRotation((target.transform.position + activeBC.targetOffset) - transform.position);

                //apply rotation 
                transform.rotation = Quaternion.Slerp(transform.rotation, newRotation, rotationFactor * iter * 0.5f);
            }
        }

        /// <summary>
        /// The target is sent to hero slot 0. If the slot, target or agent is missing, an error is
        /// logged and false is returned, and the battle is not started from here.
        /// </summary>
        public bool NavigateToBattleArea(BattleSpawnNodes bsn)
        {
            if (bsn == null || bsn.getHeroSlot(0) == null)
            {
                Debug.LogError("<b>LevelCamera</b>\nNo se ha encontrado el slot de Heroe #0 para el cameraTarget");
                return false;
            }

            if (target == null)
            {
                Debug.LogError("<b>LevelCamera</b>\nNo se ha encontrado el enlace al cameraTarget");
                return false;
            }

            UnityEngine.AI.NavMeshAgent agent = target.gameObject.GetComponent<UnityEngine.AI.NavMeshAgent>();
            if (agent == null)
            {
                Debug.LogError("<b>LevelCamera</b>\nNo se ha encontrado el agente de navegacion del cameraTarget");
                return false;
            }

            StartCoroutine(iProcessTargetNavigation(agent, bsn.getHeroSlot(0).position));
            return true;
        }

        /// <summary>
        /// Plays the step sound if any living hero's class has walkSound "steps". It then sets up
        /// and enables the agent and waits until the path is finished. If 10 seconds pass first, it
        /// stops the agent and places the target at the destination. Afterwards it disables the
        /// agent, fades out the step sound and starts the battle.
        /// </summary>
        public IEnumerator iProcessTargetNavigation(UnityEngine.AI.NavMeshAgent agent, Vector3 p )
        {
            bool doPlaySteps = false;
            BattleManager bm = BattleManager.getSceneInstance();

            if (bm)
            {
                foreach (ActorInstance ai in bm.iHeroes)
                {
                    if (ai == null || ai.IsDead()) continue;

                    HeroDefinition a = App.getHeroList()[ai.heroClassKey];
                    if (a == null) continue;

                    if (a.walkSound == "steps")
                    {
                        doPlaySteps = true;
                    }
                }
            }

            if (doPlaySteps) { App.PlaySound(AudioCommon.sfx_shw_gp_hero_steps, 0, true); }
            agent.radius = 0.5f;
            agent.angularSpeed = 360;
            agent.stoppingDistance = 0.05f;
            agent.autoBraking = true; //if false > seek mode
            agent.autoRepath = false;
            agent.autoTraverseOffMeshLink = true;
            agent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.NoObstacleAvoidance;
            agent.enabled = true;
            agent.SetDestination(p);
            // Waiting one frame gives SetDestination time to set pathPending or hasPath before the
            // completion check.
            yield return null;

            //safe timer
            float t0 = Time.time;

            while (true)
            {
                float t1 = Time.time;
                //safe break for delay error
                if (Math.Abs(t0 - t1) > 10f) //force no hangup
                {
                    Debug.LogWarning("<b>LevelCamera - Target Navigation timeout.</b>\nContinue game");
                    agent.isStopped = true;
                    agent.ResetPath();
                    agent.gameObject.transform.position = p;
                    break;
                }

                yield return null;

                // The agent has arrived once it has no pending path and no current path.
                if (!agent.pathPending && !agent.hasPath)
                {
                    agent.ResetPath();
                    break;
                }
            }

            // The agent is turned off so it no longer moves the target, leaving the camera follow
            // loop in control.
            agent.enabled = false;

            AudioClip clip = App.getAudioCache().Get(AudioCommon.sfx_shw_gp_hero_steps);
            App.FadeOutSound(clip, 0.2f);
            bm = BattleManager.getSceneInstance();
            if (bm)
            {
                bm.StartBattle();
            }
            yield break;
        }
    }

    [Serializable]
    [DisallowMultipleComponent]
    [AddComponentMenu("[ PeltaVex ]/BattleManager/LevelCamera", 4)]
    public class LevelCameraZoom
    {
        /// <summary>
        /// A non-null focus makes LateUpdate skip following and keeps the iFocus loop running.
        /// </summary>
        [Tooltip("Actor enfocado")]
        public ActorInstance focus;
        [Tooltip("Durante el proceso de enfoque, tiempo que queda enfocando")]
        public float timeLeft;

        [Range(0.01f, 0.5f)]
        public float speed = 0.075f; //camera zoom effect, speed value

        [Range(15.0f, 75.0f)]
        public float FOV = 30f;

        [Tooltip("Tiempo del zoom, se establece en el JSON del actor enfocado")]
        public float time = 5f;
    }
}
