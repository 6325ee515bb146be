/*
 * Draws a combatant's overhead HUD: health and turn sliders, level text, a category color box, a
 * selection arrow, an overlay and a row of status-effect markers. Setters store clamped target
 * values, and LateUpdate eases the sliders toward them each frame. It also pins the HUD to the
 * target's screen position through the main camera. Start builds the effect markers from
 * EffectTemplate, and UpdateEffects maps a list of battle effects onto them slot by slot. When
 * docked, UpdateDock moves the overlay to the top centre and hides the battle canvas's gold, gem
 * and energy counters.
 */
using Core;
using Core.Class.Heroes;

using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/BattleManager/HUD/ActorHUD")]
    public class ActorHUD : MonoBehaviour
    {
        public Transform target;
        /// <summary>
        /// Pixels subtracted from the screen height when docked; the default of -24 places the
        /// overlay at Screen.height + 24.
        /// </summary>
        public float dockedDistance = -24f;
        public bool docked = false;

        [Header("Referencia a nodos hijos")]
        public Slider HealthSlider = null;
        public Slider TurnSlider = null;
        public Text LevelText = null;
        public GameObject Overlay = null;
        public GameObject Arrow = null;
        public Image ColorBox = null; // Propiedad existente para mostrar la Categoria (Color).

        [Header("Effects")]
        public ActorEffectHUD EffectTemplate;
        public float separator = 50.0f;
        public float leftMarkPosition = 0.0f;

        [Header("Runtime (Debug)")]
        [Range(0, 1000)]
        public float health = 100f;
        [Range(0, 1000)]
        public float maxHealth = 100f;
        [Range(0, 100)]
        public float nextTurn = 100f;
        [Range(0,99)] public int level = 0;
        

        private Canvas mCanvas;
        private List<ActorEffectHUD> mEffectsInstances;

        public void Awake()
        {
            
            // Targets start at zero, so the sliders ease toward 0 until SetHealth and SetTurn
            // supply real values.
            health = 0f;
            nextTurn = 0f;
        }

        public void Start()
        {
            ShowArrow(false, Constants.SELECTION_NEUTRAL);
            
            mEffectsInstances = new List<ActorEffectHUD>();
            // One marker per effect slot, spread along x: with separator 50 and leftMarkPosition
            // 0, Effect#2 sits at 100.
            for(int i=0;i<Constants.MAX_HERO_EFFECTS;i++)
            {
                GameObject copy = GameObject.Instantiate(EffectTemplate.gameObject, new Vector3(leftMarkPosition + separator * (float)i, 0, 0), Quaternion.identity);
                // With worldPositionStays false, the instantiation position becomes the copy's
                // local offset under the template's parent.
                copy.transform.SetParent(EffectTemplate.transform.parent, false);
                copy.name = "Effect#" + i;
                copy.SetActive(false);

                var hudEffect = copy.GetComponent<ActorEffectHUD>();
                if (hudEffect) mEffectsInstances.Add(hudEffect);
            }
            // Only the copies are used; the template itself stays hidden.
            EffectTemplate.gameObject.SetActive(false);
        }

        public void ShowOverlay(bool mode)
        {
            if (Overlay)
            {
                Overlay.gameObject.SetActive(mode);
            }
        }

        public void ShowArrow(bool mode, Color newColor)
        {
            if (Arrow)
            {
                var img = Arrow.GetComponent<Image>();
                if (img)
                    img.color = newColor;

                Arrow.SetActive(mode);
            }
        }

        public void UpdateEffects(List<BattleManager.ActorEffect> list)
        {
            // Before Start has run there are no markers, so the call does nothing.
            if (mEffectsInstances == null)
                return;

            // Only as many entries as there are markers are shown. A null list counts as empty and
            // hides every marker.
            int count = System.Math.Min(list == null ? 0 : list.Count, mEffectsInstances.Count);
            HeroEffectsList effectsList = App.getEffectsList();

            for (int i = 0; i < count; i++)
            {
                BattleManager.ActorEffect effect = list[i];
                if (effect == null)
                {
                    continue;
                }
                // An empty slot has its turn count zeroed and its marker hidden.
                if (effect.id == HeroEffectID.none)
                {
                    // This writes back into the caller's effect object.
                    effect.turns = 0;
                    mEffectsInstances[i].gameObject.SetActive(false);
                }
                else
                {
                    HeroEffectDef definition = effectsList[effect.id];
                    if (definition == null)
                    {
                        Debug.LogWarningFormat("<b>ActorHUD: UpdateEffects</b>\nEfecto no encontrado {0} en el actorHUD {1}", effect.id, name);
                        // An unknown effect is skipped, leaving that marker as it was after the
                        // previous update.
                        continue;
                    }
                    // Setup also activates the marker and localizes its tooltip from the
                    // definition's ID.
                    mEffectsInstances[i].Setup(definition.spriteRef, effect.turns,definition.GetID());
                }
            }

            // Deactivate the rest
            for (int i = count; i < mEffectsInstances.Count; i++)
            {
                mEffectsInstances[i].gameObject.SetActive(false);
            }
        }

        public void SetMaxHealth(float _maxHealth)
        {
            maxHealth = _maxHealth;
            if (HealthSlider)
            {
                HealthSlider.maxValue = maxHealth;
            }
            // Lowering the maximum pulls the stored health down with it.
            if (health>maxHealth)
            {
                health = maxHealth;
            }
        }

        public void SetHealth(float _newHealth)
        {
            // For example, 120 with a maximum of 100 is stored as 100, and -5 as 0.
            health = Mathf.Clamp(_newHealth, 0, maxHealth);
        }

        public void SetTurn(float _nextTurn)
        {
            nextTurn = Mathf.Clamp(_nextTurn, 0, 100);
        }


        public void SetLevelText(int newLevel)
        {
            LevelText.text = newLevel.ToString();
        }

        public void SetVisible(bool mode)
        {
            HealthSlider.gameObject.SetActive(mode);
            LevelText.gameObject.SetActive(mode);
        }

        public void SetColor(HeroSustance category)
        {
            // Cambiar la categoria del PJ.
            Color newColor = Color.black;

            if (ColorBox == null)
                return;

            // Any category without its own case gives black.
            switch (category)
            {
                case HeroSustance.blue:
                    {
                        newColor = Constants.HUDBOX_BLUE;
                        break;
                    }
                case HeroSustance.red:
                    {
                        newColor = Constants.HUDBOX_RED;
                        break;
                    }
                case HeroSustance.green:
                    {
                        newColor = Constants.HUDBOX_GREEN;
                        break;
                    }
                case HeroSustance.light:
                    {
                        newColor = Constants.HUDBOX_LIGHT;
                        break;
                    }
                case HeroSustance.dark:
                    {
                        newColor = Constants.HUDBOX_DARK;
                        break;
                    }
                default:
                    {
                        newColor = Color.black;
                        break;
                    }
            }

            ColorBox.color = newColor;
        }

        void LateUpdate()
        {
            // Without a target the HUD keeps its position, and only docking is applied.
            if (target == null)
            {
                this.UpdateDock();
                return;
            }


            if (HealthSlider && !Mathf.Approximately(HealthSlider.value, health))
            {
                // Each frame closes a quarter of the gap: a slider at 80 heading for 40 shows 70,
                // then 62.5.
                HealthSlider.value = Mathf.LerpUnclamped(HealthSlider.value, health, 0.25f);
            }

            if (TurnSlider && !Mathf.Approximately(TurnSlider.value, nextTurn))
            {
                // The turn slider moves faster, halving the gap each frame.
                TurnSlider.value = Mathf.LerpUnclamped(TurnSlider.value, nextTurn, 0.5f);
            }

            Camera camera = Camera.main;
            // Positioning and docking wait until a main camera exists.
            if (camera == null) return;
            Vector3 refPos = camera.WorldToScreenPoint(target.position);
            transform.position = refPos;
            this.UpdateDock();

        }

        void UpdateDock()
        {
            if (docked)
            {
                // The parent canvas is looked up once and cached.
                if (mCanvas == null)
                    mCanvas = gameObject.GetComponentInParent<Canvas>();

                if (mCanvas)
                {
                    // Posicionamos en la parte de arriba de la screen:
                    Vector3 refPos = new Vector3(Screen.width * 0.5f, Screen.height - this.dockedDistance, 0f);
                    Overlay.transform.position = refPos;

                    BattleManager.BattleManager battleManager = BattleManager.BattleManager.getSceneInstance();
                    if (battleManager)
                    {
                        // These counters are set inactive again on every frame that the HUD stays
                        // docked.
                        battleManager.nodeCanvas.goldCounter.gameObject.SetActive(false);
                        battleManager.nodeCanvas.gemCounter.gameObject.SetActive(false);
                        battleManager.nodeCanvas.energyCounter.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
