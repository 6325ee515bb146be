/*
 * Shows a skill tooltip next to a battle button. Show(BattleButton) resets the close mode and
 * passes the button's stats, attack id and rect to Show(HeroStats, ...). That overload positions
 * the panel and fills it through GetSkillDescription. Update hides the panel according to
 * closeMode.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Class.Heroes;
using BattleManager.UI;
using Core;

namespace UI
{
    [AddComponentMenu("[ PeltaVex ]/UI/Tooltip")]
    public class Tooltip : MonoBehaviour
    {
        public Text headerText;
        public Text infoText;

        public string tagInfo = string.Empty;

        /// <summary>
        /// Mode 1 closes on any key press; every other value closes as soon as the left mouse
        /// button is not held.
        /// </summary>
        public int closeMode = 0;  // 0 -> with mouse

        public void SetHeaderAndInfo(string _header, string _info)
        {
            headerText.text = _header;
            infoText.text = _info;
        }

        public void Show(BattleButton bt, string _tagInfo)
        {
            if (bt == null)
            {
                // A null button also clears tagInfo before hiding.
                tagInfo = string.Empty;
                this.gameObject.SetActive(false);
                return;
            }

            closeMode = 0;
            tagInfo = _tagInfo;

            Show(bt.getStats(), (int)bt.AttackID, bt.GetComponent<RectTransform>());

            App.PlayUI(AudioCommon.sfx_shw_ui_general_click);
        }

        void Update()
        {
            if (closeMode == 1) //con click
            {
                // In a frame where Escape is pressed, the tooltip stays open.
                if (Input.GetKeyDown(KeyCode.Escape))
                    return;

                if (Input.anyKeyDown)
                {
                    closeMode = 0;
                    gameObject.SetActive(false);
                }
            }
            else
            {
                // In mouse mode the tooltip stays open only while the left button is held down.
                if (gameObject.activeInHierarchy && !Input.GetMouseButton(0))
                {
                    closeMode = 0;
                    gameObject.SetActive(false);
                }
            }
        }

        public void Show(HeroStats stats, int skillID, RectTransform rc)
        {
            HeroSkill skill;
            skill = stats.TryGetSkill(skillID);

            if (skill == null)
            {
                this.gameObject.SetActive(false);
                return;
            }

            // The panel goes 1.5 button widths left and half a height up. For a 100x80 button at
            // (300,0) that is (150,40,0).
            gameObject.transform.localPosition = rc.localPosition + new Vector3(-(rc.rect.width * 1.5f), rc.rect.height * 0.5f, 0);

            string header, info;
            // The bool result is not checked, so the texts receive whatever the description call
            // wrote.
            GetSkillDescription(stats, skillID, out header, out info);

            headerText.text = header;
            infoText.text = info;
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Retorna descripción de la habilidad seleccionada.
        /// </summary>
        public static bool GetSkillDescription(HeroStats stats, int skillID, out string header, out string info)
        {
            // When the skill is missing, both outputs stay null and the method returns false.
            header = null;
            info = null;

            HeroSkill skill = stats.TryGetSkill((int)skillID);

            if (skill == null) return false;

            return skill.GetDescription(out header, out info, true);
        }
    }
}
