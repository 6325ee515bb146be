/*
 * Shows three arena badge counts: every label and icon is first reset to "0" in a translucent
 * white, then, when info holds at least three badges, the first three are written and lit in full
 * white unless their count is below 1.
 */
using Core;
using static Core.Class.ArenaPlayer;
using Core.Class.SaveGame;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BadgeBar : MonoBehaviour
{
    public List<Text> Divs;
    public List<Image> Icons;

    public void SetValues(ArenaPlayerInfo info)
    {
        // Labels and icons are paired by index, so mismatched lists leave the bar unchanged.
        if(Divs.Count != Icons.Count){
            return;
        }

        Color32 disabledColor = new Color32(255, 255, 255, 96);

        foreach (var div in Divs)
        {
            div.text = "0";
            div.color = disabledColor;
        }
        foreach (var icon in Icons)
        {
            icon.color = disabledColor;
        }

        if (info != null && info.badges != null && info.badges.Count > 2)
        {
            for(int i=0; i< 3; ++i)
            {
                Divs[i].text = info.badges[i].ToString();
                if(info.badges[i] < 1)
                {
                    Divs[i].color = disabledColor;
                    Icons[i].color = disabledColor;
                }else{
                    Divs[i].color = Color.white;
                    Icons[i].color = Color.white;
                }
            }
        }
    }
}
