/*
 * Plays a click sound, then opens the native share dialog with a fixed store address and a
 * localized message; any exception only logs a warning.
 */
using UnityEngine;
using Core;

public class ShareIcon : MonoBehaviour {
    public void DoShare()
    {
        App.PlayUI(AudioCommon.sfx_shw_ui_light_click, 0f);

        try
        {
            string store_url = "http://share.example/game";
            // share via FMNativeUtils
            FMNativeUtils.Instance.OpenShareDialog(store_url, App.T("_shareWithFriend"));
        }
        catch (System.Exception)
        {
            UnityEngine.Debug.LogWarning("Unable to open Share Dialog");
        }
    }
}
