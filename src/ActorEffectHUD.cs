/*
 * Shows one status-effect marker: an icon, a number and a localized tooltip. Setup fills the
 * marker and turns it on. ShowToolTip and HideToolTip switch the parent of the shared ToolTip text
 * on and off. Disabling the marker always hides that tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Heroes;

public class ActorEffectHUD : MonoBehaviour
{
    public Image Icon;
    public Text Text;

    // Tooltip
    public Text ToolTip;
    public string tooltipInfo;

    private void Awake()
    {
        if (!Icon || !Text)
        {
            Debug.LogWarning("ActorEffectHUD\nNo se han definido todas las referencias.");
            return;
        }

        // This is skipped when a reference is missing, so in that case the inspector text stays as
        // typed.
        tooltipInfo = App.T(tooltipInfo);
    }

    public void Setup(Sprite i, int value, HeroEffectID id)
    {
        gameObject.SetActive(true);
        if (Icon)
        {
            Icon.sprite = i;
        }

        if(Text)
        {
            Text.text = value.ToString();
        }
        // Loc ToolTip
        tooltipInfo = App.T(id.ToString());

    }

    // Tool Tip:
    public void ShowToolTip()
    {
        if(ToolTip != null)
        {
            ToolTip.text = tooltipInfo;
            // The parent object is switched on and off, not the Text itself.
            ToolTip.transform.parent.gameObject.SetActive(true);
        }
    }

    public void HideToolTip()
    {
        if (ToolTip != null)
        {
            ToolTip.transform.parent.gameObject.SetActive(false);
        }
    }

    public void OnDisable()
    {
        HideToolTip();
    }
}
