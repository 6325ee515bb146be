/*
 * Fills one row of a chest's reward list from a key and its point values. The title is the
 * translated key, or key + "Name" for "cosmus" and "cthulhu". The amount is a single value or a
 * range, the background alternates by par, and the icon comes from getSprite or is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Core;

public class ChestInfoReward : MonoBehaviour
{
    [HideInInspector]
    public string key;
    public Image icon;
    public Text title;
    public Text amount;
    public Image background;
    public ButtonEx btn;

    public void Init(string key, List<int> points, bool par)
    {
        this.key = key;
        if (key.CompareTo("cosmus") == 0
        || key.CompareTo("cthulhu") == 0)
        {
            title.text = App.T(key + "Name");
        }
        else {
            title.text = App.T(key);
        }


        // One value shows as is and two show as a range, so [2, 5] gives "2-5"; any other count,
        // including none, shows "1".
        if (points.Count == 1)
        {
            amount.text = Util.TryGetValue(points, 0).ToString();
        }
        else if (points.Count == 2)
        {
            amount.text = Util.TryGetValue(points, 0) + "-" + Util.TryGetValue(points, 1);
        }
        else {
            amount.text = "1";
        }

        // par picks a light or a dark tint, both at alpha 50, for striped rows.
        if (par)
        {
            background.color = new Color32(255, 255, 255, 50);
        }
        else
        {
            background.color = new Color32(16, 16, 16, 50);
        }

        Sprite s = getSprite(key);
        if (s)
        {
            icon.sprite = s;
        }
        else {
            // Nothing here turns the icon back on if the row is later reused with a known key.
            icon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns null for a null key or for any key not listed.
    /// </summary>
    public Sprite getSprite(string key)
    {
        if (key != null)
        {
            switch (key)
            {
                case "history_0":
                    return VResources.Load<Sprite>("UI/Windows/Map/Data/Dificultad-Easy");
                case "history_1":
                    return VResources.Load<Sprite>("UI/Windows/Map/Data/Dificultad-Medium");
                case "history_2":
                    return VResources.Load<Sprite>("UI/Windows/Map/Data/Dificultad-Hard");
                case "arena":
                    return VResources.Load<Sprite>("Icons/icoOnline");
                case "arena_npc":
                    return VResources.Load<Sprite>("Icons/Iconic_Duel");
                case "tower":
                    return VResources.Load<Sprite>("UI/Windows/Quest/Data/13");
                case "cosmus":
                    return VResources.Load<Sprite>("UI/Windows/Quest/Data/07");
                case "cthulhu":
                    return VResources.Load<Sprite>("UI/Windows/Quest/Data/08");
                default:
                    break;
            }
        }
        return null;
    }
}
