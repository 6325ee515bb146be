/*
 * On each enable, asks the tutorial manager for a season message key and shows its translation in
 * this object's Text, or hides the tutorial when the key is null or empty.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class SetSeasonMsg : MonoBehaviour {
    public void OnEnable()
    {
        string key = App.getTutorialManager().getSeasonMsg();
        if (string.IsNullOrEmpty(key))
        {
            App.getTutorialManager().hideTutorial();
        }
        else
        {
            Text txt = this.GetComponent<Text>();
            if (txt)
            {
                txt.text = App.T(key);
            }
        }
    }
}
