/*
 * Shows the cost of expanding hero slots and sends the purchase as a network event. Start fills
 * the slot counts and gold and gem prices from the save game and game config; each buy button
 * checks the local balance first, offering the matching shop on a shortfall, and otherwise queries
 * expandHeroSlots with the chosen currency. Every exit path ends in Close, which destroys the
 * dialog's parent object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Core;

public class ExpandSlotsDialog : MonoBehaviour
{
    public Text label;
    public Text currentText;
    public Text separator;
    public Text maxText;
    public Text mainMsg;
    public Text goldText;
    public Text gemsText;
    public GameObject mainInfo;
    public GameObject limitReached;

    int current;
    int max;
    int gold;
    int gems;

    public int Current
    {
        get { return current; }
        set
        {
            current = value;
            currentText.text = current.ToString();

            // At or above the current maximum the count turns red; below it only the label text
            // changes and colors set earlier stay.
            if (current >= max)
            {
                label.text = App.T("slotsMax");
                label.color = Color.red;
                currentText.color = Color.red;
                separator.color = Color.red;
                maxText.color = Color.red;
            }
            else
            {
                label.text = App.T("slotsNum");
            }
        }
    }

    public int Max
    {
        get { return max; }
        set
        {
            max = value;
            maxText.text = max.ToString();

            // Once slots reach the configured ceiling, the buy options are swapped for the
            // limit-reached panel.
            bool slotLimitReached = max >= App.getGameConfigData().heroSlots.maxSlots;
            maxText.color = slotLimitReached ? Color.red : Color.white;
            mainInfo.SetActive(!slotLimitReached);
            limitReached.SetActive(slotLimitReached);
        }
    }

    public int Gold
    {
        get { return gold; }
        set
        {
            gold = value;
            goldText.text = gold.ToString("N0", App.getCultureInfo());
        }
    }

    public int Gems
    {
        get { return gems; }
        set
        {
            gems = value;
            gemsText.text = gems.ToString("N0", App.getCultureInfo());
        }
    }

    // Use this for initialization
    public void Start()
    {
        App.PlayUI(AudioCommon.ui_appear_panel);

        // Max must be set before Current, because Current's setter compares against max to pick
        // the label and colors.
        Max = App.getSaveGame().getHeroSlots();
        Current = App.getSaveGame().getHeroesCount();

        // Replaces the {slots} placeholder with the configured number of slots one purchase adds.
        mainMsg.text = App.T("expandSlotsMsg").Replace("{slots}", App.getGameConfig().getData().heroSlots.slotsIncrease.ToString());
        Gold = App.getGameConfig().getData().heroSlots.getGoldCost();
        Gems = App.getGameConfig().getData().heroSlots.getGemsCost();

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, "heroSlots");
    }

    public void BuyWithGold()
    {
        App.PlayUI(AudioCommon.ui_spend_click);

        // Only the local balance is checked here; if it is short, the player is offered the gold
        // shop and the dialog closes without sending anything.
        if (App.getSaveGame().getGold() < Gold)
        {
            App.ShowModalPanel(App.T("error"),
                App.T("rechargeGold"),
                App.T("ok"), delegate() { ShopManager.Open("gold_recharge", true); },
                App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR,
                "gold");
            Close();
            return;
        }

        Dictionary<string, object> p = new Dictionary<string, object>();
        p.Add("currency", "gold");
        // The expansion itself is requested from the network manager; the dialog closes right away
        // without waiting for a result.
        App.getNetworkManager().queryEvent("expandHeroSlots", p);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "heroSlotsGold");
        Close();
    }

    public void BuyWithGems()
    {
        App.PlayUI(AudioCommon.ui_spend_click);

        if (App.getSaveGame().getGems() < Gems)
        {
            App.ShowModalPanel(App.T("error"),
                App.T("rechargeGems"),
                App.T("ok"), delegate() { ShopManager.Open("gems_recharge", true); },
                App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR,
                "gems");
            Close();
            return;
        }

        Dictionary<string, object> p = new Dictionary<string, object>();
        p.Add("currency", "gems");
        App.getNetworkManager().queryEvent("expandHeroSlots", p);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "heroSlotsGems");
        Close();
    }

    public void NotNow()
    {
        App.PlayUI(AudioCommon.ui_back_click);

        // The runner hears about the refusal only when the network manager has one.
        Runner runner = App.getNetworkManager().GetRunner();
        if (runner)
            runner.OnAction("expandNotNow", gameObject);
        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "heroSlots");
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
        // Destroying the parent also removes this dialog, so it must sit under its own container
        // object.
        Destroy(transform.parent.gameObject);
    }
}
