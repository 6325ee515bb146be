using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace BattleManager.UI
{
    /// <summary>
    /// Este el componente de cada grupo de botones de cada personaje.
    /// Estos grupos estarán dentro de LevelCanvas donde se toquen.
    /// </summary>
    [AddComponentMenu("[ PeltaVex ]/BattleManager/Canvas/BattleButtonGroup"), DisallowMultipleComponent]
    public class BattleButtonGroup : MonoBehaviour
    {
        public global::UI.Tooltip toolTip;
        public Image heroIcon;

        [Header("Runtime (Debug)")]
        [Tooltip("ActorInstance que actualmente usa este botón")]
        public List<BattleButton> buttonList;
        public List<GameObject> silenceList;

        void Start()
        {
        }

        /// <summary>
        /// A null instance hides the group and unlinks every button; enemy actors only hide it.
        /// </summary>
        public void Setup(ActorInstance instance)
        {
            if (instance == null)
            {
                gameObject.SetActive(false);
                for (int i = 0; i < buttonList.Count; i++)
                {
                    buttonList[i].Setup(i, null);
                }
                return;
            }

            //Si los botones no son de este jugador, ignoramos esta llamada y no los mostramos.
            if (instance.teamID == TeamEnum.enemies)
            {
                gameObject.SetActive(false);
                return;
            }

            if (heroIcon)
            {
                if (instance.actor && instance.actor.heroIcon)
                {
                    heroIcon.sprite = instance.actor.heroIcon;
                }
                else
                {
                    heroIcon.sprite = null;
                }
            }

            //Mostramos el botón
            gameObject.SetActive(true);

            //Establecemos los botones 
            for (int i = 0; i < buttonList.Count; i++)
            {
                buttonList[i].Setup(i, instance);
            }

            //Si hay silencio, deshabilitamos el botóm y aumentamos el fadeout para jugar un efecto visual
            for (int i = 0; i < silenceList.Count; i++)
            {
                if (!silenceList[i]) continue;

                var button = Util.TryGetValue(buttonList, i);
                var enable = false;
                // Silence covers all slots at once, but overlays stay off for inactive buttons,
                // e.g. ones hidden for lacking a skill.
                if (instance.HasEffect(HeroEffectID.nerf_silence) != null)
                {
                    enable = true;
                }

                if (button != null && !button.isActiveAndEnabled)
                {
                    enable = false;
                }

                silenceList[i].SetActive(enable);
            }

            //Marcamos la skill 0 por defecto para que se ilumine
            SetSelection(AttackEnum.Skill_0, false);

            //Avisamos del spawn de botones
            var bm = BattleManager.getSceneInstance();
            if (bm)
                bm.OnShowBattleButtons(buttonList);
        }

        /// <summary>
        /// Deseleccionamos el boton seleccionado y marcamos uno en base a una skillID.
        /// También mostrara u oculta el tooltip dependiendo del flag.
        /// </summary>
        public Core.AttackEnum SetSelection(AttackEnum attackID, bool showTooltip = true)
        {
            BattleButton previous = GetSelected();

            //Seleccionamos el botón con la skillID dada
            for (int i = 0; i < buttonList.Count; i++)
            {
                BattleButton b = buttonList[i];
                if (b == null) continue;

                //Validamos con battleManager si puede cambiar de skill
                if (b.AttackID == attackID)
                {
                    var bm = BattleManager.getSceneInstance();
                    // A refusal restores the old selection and returns early.
                    if (bm && !bm.OnSelectBattleButton(b.LinkedInstance, attackID))
                    {
                        if (previous != null) previous.selected = true;
                        return previous != null ? previous.AttackID : AttackEnum.Skill_0;
                    }
                }

                //Si es el mismo AttackID debe quedar seleccionado
                b.selected = (b.AttackID == attackID);
                if (b.selected)
                {
                    if (showTooltip)
                    {
                        toolTip.Show(b, b.name);
                        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "skill-" + attackID.ToString());
                    }
                }

            }
            //Si no se pide el tooltip, lo ocultamos
            if (!showTooltip)
                toolTip.Show((BattleButton)null, string.Empty);

            var current = GetSelected();
            // Reverts a selection landing on a button still on cooldown, when a previous
            // selection exists to fall back to.
            if (current && !current.isSelectionable && previous != null)
            {
                current.selected = false;
                previous.selected = true;
                return previous.AttackID;
            }
            // Assumes some button matched attackID; otherwise current is null.
            return current.AttackID;
        }

        /// <summary>
        /// Obtenemos el botón que está actualmente seleccionado en
        /// el grupo de botones si lo hay o null si no hay ninguno
        /// </summary>
        public BattleButton GetSelected()
        {
            for (int i = 0; i < buttonList.Count; i++)
            {
                BattleButton b = buttonList[i];
                if (b == null) continue;

                if (b.selected)
                    return b;
            }
            return null;
        }

        /// <summary>
        /// Botón correspondiente a una AttackID
        /// </summary>
        public BattleButton Find(AttackEnum attackID)
        {
            for (int i = 0; i < buttonList.Count; i++)
            {
                BattleButton b = buttonList[i];
                if (b == null) continue;

                if (b.AttackID == attackID)
                    return b;
            }
            return null;
        }
    }
}
