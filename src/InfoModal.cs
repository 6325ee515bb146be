/*
 * Modal that shows a translated title and description for a key. Keys starting with token_ are
 * split on underscores into hero and substance parts that fill the tokenSpecific texts, or use the
 * tokenSpecial texts when the hero part is special. Any other key uses its own translation and
 * that of the key plus Info.
 */
using Core;
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoModal : MonoBehaviour
{
    public Text title;
    public Text info;

    public void Show(string key)
    {
        gameObject.SetActive(true);


        if (key.StartsWith("token_"))
        {
            // Example: "token_x_y" gives hero "x" at index 1 and sub "y" at index 2.
            string[] token = key.Split('_');
            string hero = Util.TryGetValue(token, 1);
            title.text = App.T("tokenSpecific").Replace("{hero}", App.T(hero));
            info.text = App.T("tokenSpecificInfo").Replace("{hero}", App.T(hero));

            string sub = Util.TryGetValue(token, 2);
            // With no hero part, the {substance} placeholder is left in the text.
            if (!string.IsNullOrEmpty(hero))
            {
                string substance = App.T("sustance-" + sub);
                if (string.IsNullOrEmpty(sub))
                {
                    substance = string.Empty;
                }

                title.text = title.text.Replace("{substance}", substance);
                info.text = info.text.Replace("{substance}", substance);

                if (hero.CompareTo("special") == 0)
                {
                    title.text = App.T("tokenSpecial");
                    info.text = App.T("tokenSpecialInfo");
                }
            }
        }
        else
        {
            title.text = App.T(key);
            info.text = App.T(key + "Info");
        }
    }

    public void Close()
    {
        App.PlayUI(Core.AudioCommon.ui_back_click);
        gameObject.SetActive(false);
    }
}
