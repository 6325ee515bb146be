/*
 * Each time it is enabled, shows the tutorial manager's defeat tip in its text, or hides the
 * tutorial when the tip is null or empty.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class SetDefeatTip : MonoBehaviour
{
    public Text tip;

    public void OnEnable()
    {
        string defeatTip = App.getTutorialManager().getDefeatTip();
        if (string.IsNullOrEmpty(defeatTip))
        {
            App.getTutorialManager().hideTutorial();
        }
        else
        {
            tip.text = defeatTip;
        }
    }
}
