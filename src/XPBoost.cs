using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// Menu indicator of an active XP booster (battle, gym or fuse).
/// </summary>
public class XPBoost : MonoBehaviour
{
    static readonly string[] types = { "battle", "gym", "fuse" };

    public Image icon;

    /// <summary>
    /// Shows the first active booster's icon, or hides the indicator when none is active.
    /// </summary>
    public void UpdateInfo()
    {
        if (App.getSaveGame() != null)
        {
            foreach (string type in types)
            {
                if (App.getSaveGame().isXPBoosterActive(type))
                {
                    if (icon != null)
                    {
                        icon.sprite = Util.getXPBoostSprite(type);
                    }
                    gameObject.SetActive(true);
                    return;
                }
            }
        }
        gameObject.SetActive(false);
    }
}
