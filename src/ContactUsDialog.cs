/*
 * Contact form. OnSend packs the three text fields into an event context and sends a "contactUs"
 * event through the network manager, then closes and shows a confirmation modal. A message shorter
 * than three characters just closes the form. Close notifies the runner and destroys the dialog's
 * parent object, so the dialog is used only once.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ContactUsDialog : MonoBehaviour
{
    #region PUBLIC_VARS
    public InputField info;
    public InputField userName;
    public InputField eMail;
    #endregion

    #region UNITY_MONOBEHAVIOUR_METHODS
    public void Start()
    {
    }
    #endregion

    #region PUBLIC_METHODS
    public void OnSend()
    {
        Debug.Log ("Send Contact Dialog...");
        App.PlayUI (AudioCommon.sfx_shw_ui_light_click);

        //Send Mail Server
        Dictionary<string, object> eventContext = new Dictionary<string, object>();
        eventContext.Add("info", this.info.text);
        eventContext.Add("name", this.userName.text);
        eventContext.Add("email", this.eMail.text);

        // Example: info "ok" has 2 characters, so the form closes without sending the event, the
        // analytics call or the confirmation; the context built above is discarded.
        if (this.info.text == null || this.info.text.Length < 3)
        {
            this.Close();
            return;
        }

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.social, "contactUs");
        App.getNetworkManager().queryEvent("contactUs", eventContext, string.Empty, 0.2f);

        this.Close();

        // The confirmation opens after Close, so it appears even though this dialog is already
        // gone.
        App.ShowModalPanel (App.T ("ReceivedComment_Header"), App.T ("ReceivedComment_Body"), ModalPanelManager.Avatar.WORKER, string.Empty);
    }

    public void OnCancelSend()
    {
        Debug.Log ("Send Contact Dialog Canceled...");
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "contactUs");
        App.PlayUI (AudioCommon.sfx_shw_ui_close_click);
        this.Close ();
    }

    public void Close()
    {
        Runner runner = App.getNetworkManager().GetRunner();
        if (runner != null)
        {
            runner.OnOverlayEvent("close", "contactUs");
        }

        // Hides the dialog at once; Destroy only removes the parent later in the frame, taking
        // this dialog with it.
        gameObject.SetActive(false);
        Destroy (transform.parent.gameObject);
    }

    public void Update()
    {
        // Escape cancels only when no modal, network request or shop is active, so those keep the
        // key for themselves.
        if (Input.GetKeyDown(KeyCode.Escape) && !App.isActiveModal() 
            && !App.getNetworkManager().isRequestActive()
            && !App.getNetworkManager().isShopActive()) 
        {
            this.OnCancelSend();
        }
    }
    #endregion
}
