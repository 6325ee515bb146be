/*
 * Holds the battle scene's 2D interface references and switches them on and off as the battle
 * proceeds. Start finds the battle manager, checks that every required reference is set, shows the
 * splash and enables the panoramic layer, then schedules preload 0.1 s later. preload binds the
 * "FX Canvas" to the battle camera and hides the battle HUDs, and during an active tutorial it
 * also hides the "Config" and "SustanceHelpInGame" objects. The public Show methods forward to the
 * progress bar, battle buttons, counters, panoramic animator and config window. preload reads
 * battleManager.nodeCamera, so it relies on Start having passed its reference check.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Heroes;
using Core.UI.Windows.victory;
using Core.GFX;
using UI;

namespace BattleManager.UI
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Canvas/LevelCanvas")]
    [DisallowMultipleComponent]
    public class LevelCanvas : MonoBehaviour
    {
        [Header("Interface 2D")]
        [Tooltip("HUD que se activa cuando hay Historia en una mision")]
        public StoryScript story;
        [Tooltip("HUD que se activa al iniciar un combate")]
        public BattleButtonGroup battleButtons;
        [Tooltip("HUD que se activa al iniciar un combate")]
        public GameObject optionButtons;
        [Tooltip("Tooltip de bloqueo")]
        public Tooltip TooltipUnlock;
        [Tooltip("Este nodo indica el progreso del nivel")]
        public LevelProgressBar progressBar;
        [Tooltip("Nodo que oculta la pantalla mientras se prepara la escena")]
        public GameObject loading;
        [Tooltip("Nodo que muestra el efecto panorámico en las cut-scenes")]
        public GameObject panoramic;

        [Header("Canvas")]
        [Tooltip("Nodo que contiene la ventana de victoria")]
        public VictoryWindow nodeVictory;
        [Tooltip("Nodo que contiene la ventana de configuración")]
        public ConfigWindow nodeConfig;

        [Header("Enlaces Runtime & Lógica")]
        [Tooltip("En este nodo se colocarán los HUD de los actores en Runtime")]
        public GameObject runtimeHUD;
        [Tooltip("En este nodo se colocarán el interfaz 2D")]
        public Canvas canvas2D;
        [HideInInspector]
        public BattleManager battleManager;

        [Header("HUD")]
        [Tooltip("Nodo que contiene el contador de oro")]
        public HUDCoinCounter goldCounter;
        public HUDCoinCounter gemCounter;
        public HUDCoinCounter energyCounter;

        [Tooltip("Nodo que contiene el objeto BossFight. Se activa manualmente con un 'Generic Activator")]
        public GameObject bossFight;

        public AutoPlayButton autoPlayButton;

        void Start()
        {

            // battleManager is hidden in the inspector, so it normally comes from the scene
            // lookup; a value assigned from code before Start is kept.
            if (this.battleManager == null)
                this.battleManager = BattleManager.getSceneInstance();

            // If any required reference is missing, the method logs and returns before preload is
            // scheduled, so the HUDs keep their authored state.
            if (this.battleManager == null || this.battleButtons == null || this.progressBar == null || this.runtimeHUD == null || loading == null || panoramic == null || nodeVictory == null || nodeConfig == null)
            {
                Debug.LogError("<b>Script LevelCanvas en '" + name + "'.</b>\nNo se han definido todos los Canvas del nivel.");
                return;
            }

            App.ShowSplash(-1);

            panoramic.SetActive(true);
            // The tooltip is switched on here and off again in preload, so it is active only for
            // the first 0.1 s.
            battleButtons.toolTip.gameObject.SetActive(true);
            nodeConfig.gameObject.SetActive(false);

            if (bossFight)
            {
                bossFight.SetActive(false);
            }

            //Sobre el preload. Ocultamos los HUDs de la batalla durante 1 frame. Esto previene que los LedSlider que se instancian sean visibles de bala
            Invoke("preload", 0.1f);
        }

        /// <summary>
        /// This is called by name through Invoke in Start, so renaming it silently breaks the call.
        /// </summary>
        void preload()
        {
            // GetComponentsInChildren without arguments skips inactive objects, so an FX Canvas
            // that is inactive at this moment is not rebound.
            var canvasArray = GetComponentsInChildren<Canvas>();
            foreach (var canvas in canvasArray)
            {
                // Only a canvas named exactly "FX Canvas" is switched to ScreenSpaceCamera and
                // attached to the battle camera; every other child canvas keeps its render mode.
                if (canvas.name.CompareTo("FX Canvas") == 0)
                {
                    Camera cam = battleManager.nodeCamera.GetComponent<Camera>();

                    canvas.renderMode = RenderMode.ScreenSpaceCamera;
                    canvas.worldCamera = cam;
                }
            }

            battleButtons.toolTip.gameObject.SetActive(false);
            battleButtons.gameObject.SetActive(false);
            progressBar.gameObject.SetActive(false);
            runtimeHUD.SetActive(false);

            // GameObject.Find returns only active objects by global name, so objects that are
            // already hidden are skipped, as are objects with any other name.
            if (App.getTutorialManager().isActive())
            {
                var conf = GameObject.Find("Config");
                if (conf)
                {
                    conf.SetActive(false);
                }

                var substance = GameObject.Find("SustanceHelpInGame");
                if (substance)
                {
                    substance.SetActive(false);
                }
            }

        }

        /// <summary>
        /// Permite ocultar o mostrar el interfaz de 'informacion de actor en pantalla'
        /// Esto permite activar o desactivar botones de acción o informacion.
        /// </summary>
        /// <param name="instance"></param>
        public void ShowBattleUI(ActorInstance instance)
        {
            // A null actor only resets the buttons and leaves the progress bar and animation as
            // they are.
            if (instance == null)
            {
                battleButtons.Setup(null);
                return;
            }

            // Showing an actor's buttons hides the level progress bar, so the two are not shown
            // together.
            progressBar.gameObject.SetActive(false);
            battleButtons.Setup(instance);

            // "BattleIn" plays each time a non-null actor is set, including a repeat of the same
            // actor.
            Util.TryPlayAnimation(battleButtons.gameObject, "BattleIn");
        }

        /// <summary>
        /// Activa o desactiva el canvas de elementos 2D (como son barras de vida o score)
        /// </summary> />
        public void ShowCanvas2D(bool mode)
        {
            // Only the Canvas component is toggled, so its children keep their active state and
            // their scripts keep running.
            this.canvas2D.enabled = mode;
        }


        /// <summary>
        /// Mostramos el progreso del Nivel
        /// </summary>
        /// <param name="mode"></param>
        public void ShowProgress(bool mode, int nextSlot = 0, int totalSlots = 0)
        {
            // The zero defaults allow hiding with just ShowProgress(false).
            progressBar.ShowProgress(mode, nextSlot, totalSlots);
        }

        public void ShowProgressIncludeLastOne(bool mode, int nextSlot, int totalSlots)
        {
            progressBar.ShowProgressIncludeLastOne(mode, nextSlot, totalSlots);
        }


        public void ShowCounters(bool mode)
        {
            // One flag drives all three counters; there is no way to toggle them one at a time
            // here.
            goldCounter.gameObject.SetActive(mode);
            gemCounter.gameObject.SetActive(mode);
            energyCounter.gameObject.SetActive(mode);
        }


        /// <summary>
        /// Permite activar o desactivar la capa de panoramica. Algo que popula el juego.
        /// </summary> />
        public void ShowPanoramic(bool mode)
        {
            // Without an Animator the call logs a warning and changes nothing, not even
            // optionButtons.
            Animator ani = panoramic.GetComponent<Animator>();
            if (ani == null)
            {
                Debug.LogWarningFormat("<b>ShowPanoramicCanvas</b>\nNo se ha encontrado animador");
                return;
            }

            // Showing activates the object before setting "switch", so the animator runs when the
            // parameter changes. Hiding only sets "switch" false and leaves the panoramic object
            // active and optionButtons hidden.
            if (mode)
            {
                panoramic.SetActive(true);
                ani.SetBool("switch", true);
                optionButtons.SetActive(false);                
            }
            else
            {
                ani.SetBool("switch", false);
            }
        }

        /// <summary>
        /// Permite abrir la ventana de la configuración
        /// </summary> />
        public void ShowConfigCanvas(bool state)
        {
            // The window opens whatever value is passed in state.
            nodeConfig.Open();
        }
    }
}
