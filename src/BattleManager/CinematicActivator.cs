/*
 * A trigger volume that plays a chain of cinematic cameras once, when an object tagged
 * GameController enters it. After delayStart, it turns off the battle camera and hides the HUD. It
 * then runs each Cinematic in list order for that cinematic's timeOut seconds, not for the length
 * of its animation. Finally, it snaps and re-enables the battle camera, turns off the panoramic
 * view and restores the HUD. For boss cameras, it also hides the counters.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Simulation;
using BattleManager.UI;

namespace BattleManager
{

    [DisallowMultipleComponent]
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Cinematic/CinematicActivator")]
    public class CinematicActivator : MonoBehaviour
    {
        [Header("Lista de camaras")]
        public Cinematic[] cinematicList; //lista de camaras a reproducir

        [Range(0.0f, 10.0f)]
        public float delayStart = 0f; //delay de inicio

        [Tooltip("Si es una camara boss o miniboss, oculta los marcadores superiores.")]
        public bool isBossCamera;

        //-------------------------------------
        //-- VARIABLES IN/OUT

        BattleManager mBattleManager;
        //-------------------------------------
        //-- CORE

        //setup cinematics
        private void Awake()
        {
            // Cinematics are hidden in both Awake and Start, so they stay off from the first frame
            // until the trigger fires. Null entries are skipped.
            foreach (Cinematic cinematic in cinematicList)
            {
                if (cinematic == null) continue;
                cinematic.gameObject.SetActive(false);
            }
        }

        //setup cinematics
        private void Start()
        {
            foreach (Cinematic cinematic in cinematicList)
            {
                if (cinematic == null) continue;
                cinematic.gameObject.SetActive(false);
            }
            // The BattleManager is cached here, and iProcess later reads its camera and canvas
            // from it.
            mBattleManager = BattleManager.getSceneInstance();
        }


        void OnTriggerEnter(Collider other)
        {
            if (other.tag != "GameController") return;

            Debug.LogFormat("<b>CinematicActivator: </b>{0}\nActivado por {1}", Util.GetPath(gameObject), other.name);

            Collider c = GetComponent<Collider>();
            c.enabled = false; //force single execution

            // If the first entry is empty, the collider is still disabled, so this volume never
            // plays anything.
            if (cinematicList.Length > 0 && cinematicList[0] != null)
            {
                StartCoroutine(iProcess(delayStart));
            }
        }



        IEnumerator iProcess(float delayStart)
        {
            yield return new WaitForSeconds(delayStart);
            LevelCamera nodeCamera = mBattleManager.nodeCamera;
            LevelCanvas nodeCanvas = mBattleManager.nodeCanvas;

            //get hud reference 
            GameObject runtimeHUD = nodeCanvas.runtimeHUD;
            // Whether the HUD was visible is remembered so that it is only turned back on if it
            // was showing, or if something re-enabled it during the cinematics.
            bool reactivateHUD = runtimeHUD.activeSelf;
            nodeCamera.SetActive(false);

            //play all cinematic cams
            for (int i = 0; i < cinematicList.Length; i++)
            {
                //get cam reference
                Cinematic newCam = cinematicList[i];
                // A null entry ends the sequence there; the battle camera, HUD and panoramic
                // view are still restored below.
                if (newCam == null) break;

                //enable cam
                newCam.StartActivation(nodeCanvas);

                //wait to cinematic finish
                float t = 0f;
                // The wait uses scaled deltaTime, so a time scale other than 1 changes the real
                // duration. A cinematic with forceSpeed1x keeps it at 1. Each frame, the HUD is
                // hidden again if another script has shown it, and it is marked for restoring.
                while (t < newCam.timeOut)
                {
                    if (runtimeHUD.activeSelf)
                    {
                        reactivateHUD = true;
                        runtimeHUD.SetActive(false);
                    }
                    t += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                //disable cam
                newCam.FinishActivation();
            }

            //fade to battle cams
            nodeCamera.FinishTransition();
            // FinishTransition has already snapped the battle camera to its active slot, so it
            // comes back in place rather than easing in from where the cinematic left it.
            nodeCamera.SetActive(true);
            nodeCanvas.ShowPanoramic(false);

            //restore hud
            if (reactivateHUD)
            {
                runtimeHUD.SetActive(true);
            }

            if (isBossCamera)
            {
                // Runs after the HUD is restored, so for boss camera triggers the counters stay
                // hidden even when the HUD returns.
                nodeCanvas.ShowCounters(false);
            }
        }
    }
}
