using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Network;

/// <summary>
/// The OpenCards scene: claims the inbox pack that InboxManager left in inboxUID and shows the
/// cards it held, then goes back to the menu.
/// </summary>
public class CardsManager : Runner
{
    public static string inboxUID;

    public Transform content;
    public RewardItemScript template;
    public GameObject backButton;

    public override void Start()
    {
        if (!StartCheck())
            return;

        template.gameObject.SetActive(false);
        backButton.SetActive(false);

        if (string.IsNullOrEmpty(inboxUID))
        {
            Back();
            return;
        }

        int tuto = App.getTutorialManager().isActive() ? 1 : 0;
        var data = new Dictionary<string, object>();
        data.Add("uid", inboxUID);
        data.Add("tutorial", tuto);
        App.getNetworkManager().queryEvent("claimInbox", data, inboxUID);
    }

    /// <summary>
    /// The reply's rewards are already applied to the save game by the network manager.
    /// </summary>
    public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards serverReward)
    {
        if (query != "claimInbox")
            return base.OnNetworkResponse(query, response, uid, serverReward);

        inboxUID = null;
        backButton.SetActive(true);

        if (response.HasErrors)
        {
            string error = response.Error;
            App.ShowModalPanel(App.T("error"), App.T(string.IsNullOrEmpty(error) ? "unknown" : error), ModalPanelManager.Avatar.COLONELERROR);
            return true;
        }

        App.getInbox().RemoveItem(uid);

        if (serverReward != null && serverReward.rewards != null)
        {
            foreach (RewardItem item in serverReward.rewards)
            {
                if (item == null)
                    continue;
                RewardItemScript card = Instantiate(template);
                card.gameObject.SetActive(true);
                card.transform.SetParent(content, false);
                card.Init(item);
            }
        }
        return true;
    }

    public void Back()
    {
        App.PlayUI(AudioCommon.ui_back_click);
        LoadSceneAsync("Menu", true);
    }
}
