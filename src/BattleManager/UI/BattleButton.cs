using System;
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;

namespace BattleManager.UI
{
    /// <summary>
    /// Botón de batalla para atacar
    /// </summary>
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Canvas/BattleButton"), DisallowMultipleComponent]
    public class BattleButton : MonoBehaviour
    {

        // Atributos del Inspector

        [Tooltip("ID de ataque (0-5)")]
        public AttackEnum AttackID;

        [Header("Image Icons Refs")]
        public Image skillImage;
        public Image selectedImage;
        public Image background;

        /// <summary>
        /// The cooldown overlay doubles as the "not selectionable" state set by SetCooldownText.
        /// </summary>
        [Header("Cooldown Refs")]
        public GameObject cooldownObject;
        public Text cooldownText;

        [Header("Runtime - Debug")]
        [Range(0, 10)]
        public int DelayTurns; //Llevar los turnos de delay que no tengan cooldown

        [Tooltip("ActorInstance que actualmente usa este botón")]
        public ActorInstance LinkedInstance;

        [HideInInspector]
        public BattleManager battleManager;
        /// <summary>
        /// Also toggles selectedImage, which is optional.
        /// </summary>
        public bool selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;

                if (selectedImage == null)
                    return;
                selectedImage.enabled = _selected;
            }
        }
        bool _selected = false;
        public bool isSelectionable = true;

        void Start()
        {
            //Validation
            if (cooldownObject == null || cooldownText == null || selectedImage == null || background == null)
            {
                Debug.LogWarningFormat("<b>BattleButton {0}</b> mal configurado.\nFaltan referencias, revísalo en el editor", name);
            }

            //Inits
            cooldownObject.SetActive(false);
            // Resets to usable; Setup runs later and may mark it on cooldown again.
            isSelectionable = true;
            SetColor(Color.white);
        }

        // Color

        public void SetColor(Color c)
        {
            background.color = c;
            skillImage.color = c;
        }

        // Setup
        // Llamado por ActorInstance cuando se construye la lista de botones

        public void Setup(int id, ActorInstance instance)
        {
            //Link con esta instancia
            LinkedInstance = instance;

            //Esto es valido, puede ocurrir porque siempre se crean 4 y puede que se quiera reducir
            if (instance == null)
                return;

            // getSkill logs and returns null when unlinked, but the null instance return above
            // handles that first.
            HeroSkill h = getSkill();
            if (h == null)
            {
                gameObject.SetActive(false);
                return;
            }

            //Image
            if (skillImage)
            {
                var fixedSprite = false;

                //Si tenemos UI/icons
                if (instance.actor != null && instance.actor.skillsIcons != null)
                {
                    // Looks up the icon by the skill's idTemplate; without a match the sprite is
                    // cleared, not left from a previous hero.
                    var s = Util.TryGetValue(instance.actor.skillsIcons, h.idTemplate);
                    if (s != null && skillImage)
                    {
                        fixedSprite = true;
                        skillImage.sprite = s;
                    }
                }

                //Si no, dejamos la imagen sin sprite
                if (!fixedSprite)
                {
                    skillImage.sprite = null;
                }
            }

            //Mostramos el botón
            gameObject.SetActive(true);

            //Set del cooldown de la skill
            if (h.runtime.coolDown < 1)
            {
                isSelectionable = true;
                cooldownObject.SetActive(false);
                SetColor(Color.white);
            }
            else
            {
                SetCooldownText(h.runtime.coolDown.ToString());
            }
        }

        /// <summary>
        /// Al hacer click en esta skill
        /// </summary>
        public void onClick()
        {
            if (LinkedInstance == null)
            {
                Debug.LogWarningFormat("<b>BattleButton(onClick) {0}</b>\nNo está vinculado con ninguna instancia", name);
                return;
            }

            App.PlayUI(Core.AudioCommon.sfx_zmen_ui_power_click);
            LinkedInstance.onBattleButton(AttackID, this);
        }

        /// <summary>
        /// Cooldown text
        /// </summary>
        public void SetCooldownText(string n)
        {
            // Dark grey tint marks the button unusable; only Setup or Start bring back white.
            SetColor(new Color(0.25f, 0.25f, 0.25f));
            isSelectionable = false;
            cooldownText.text = n;
            cooldownObject.SetActive(true);
        }

        /// <summary>
        /// Obtenemos la skill asociada al botón
        /// </summary>
        public HeroSkill getSkill()
        {
            if (LinkedInstance == null)
            {
                Debug.LogWarningFormat("<b>BattleButton(getSkill) {0}</b>\nNo está vinculado con ninguna instancia", name);
                return null;
            }
            return LinkedInstance.stats.TryGetSkill((int)AttackID);
        }

        /// <summary>
        /// Obtenemos las stats de este botón
        /// </summary>
        public HeroStats getStats()
        {
            if (LinkedInstance == null)
            {
                Debug.LogWarningFormat("<b>BattleButton(getStats) {0}</b>\nNo está vinculado con ninguna instancia", name);
                return null;
            }
            return LinkedInstance.stats;
        }

        /// <summary>
        /// Ayuda a pasar la key util para trigger del batleChar
        /// </summary>
        public string getTriggerKey()
        {
            switch (AttackID)
            {
                case AttackEnum.Skill_0:
                    return "skill0";
                case AttackEnum.Skill_1:
                    return "skill1";
                case AttackEnum.Skill_2:
                    return "skill2";
                case AttackEnum.Skill_3:
                    return "skill3";
                default:
                    return null;
            }
        }
    }
}
