/*
 * Shows the player's inbox as a scrolling list and drives the claiming of its items. The first
 * Init builds one UI entry, keyed by uid, per inbox item still in date. Later Inits only hide
 * claimed entries, until OnEnable finds the inbox dirty and Reset clears everything for a rebuild.
 * A click passes tutorial and slot checks and may ask for confirmation on XP boosts. It then opens
 * the card-opening scene for packs or sends a claimInbox network event, and ClaimInbox removes the
 * entry by uid. Gift and chest counts kept in PlayerPrefs decide when analytics events are sent.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.Inbox;
using Core.Class.Level;
using GameSparks.Core;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InboxManager : MonoBehaviour
{
    public Core.Class.Inbox.Inbox Inbox;
	public MenuManager MenuManager;

    public ScrollRect scrollEx;
    public Transform Content;
    public Text ExpirationMessage;
    public GameObject Template;
    public GameObject InboxItems;
    public GameObject NoElementsObject;
    private bool noElements = false;


    /// <summary>
    /// uids whose claim has started, mapped to their entry; OnClickItem refuses a second claim for
    /// any uid found here.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, InboxItemScript> inProgressInboxRewards;
    /// <summary>
    /// Every displayed entry by inbox uid; claimed or expired items leave the list by being removed
    /// from here.
    /// </summary>
    private Dictionary<string, InboxItemScript> mInboxItemDictionary;
    private List<GameObject> scrollItems;

    private bool isInitialized = false;

    /// <summary>
    /// The setter swaps between the list and the empty-state object, so exactly one of the two is
    /// shown.
    /// </summary>
    public bool NoElements
    {
        get
        {
            return noElements;
        }
        set
        {
            noElements = value;
            InboxItems.SetActive(!noElements);
            NoElementsObject.SetActive(noElements);
        }
    }

    public void OnEnable()
    {
        // A dirty inbox means the built list is stale: Reset destroys it and clears isInitialized,
        // so Init rebuilds from scratch.
        if (App.getInbox().isDirty())
        {
            Reset();
        }

        Init();
        scrollEx.vertical = true;
        App.getTutorialManager().showMsg();
    }

    public void Init()
    {
        bool isEmpty = true;
        int numGifts = 0;
        int numChests = 0;

        // The build runs once per Reset; the else branch only refreshes visibility and counts.
        if (!isInitialized)
        {
            scrollItems = new List<GameObject>();
            

            // Populate the inbox depending of the items criteria
            Core.Class.GameConfig.Data GCD = App.getGameConfigData();

            Template.SetActive(false);
            this.inProgressInboxRewards = new Dictionary<string, InboxItemScript>();
            mInboxItemDictionary = new Dictionary<string, InboxItemScript>();

            Inbox = App.getInbox();

            ExpirationMessage.text = App.T("inboxExpiration").Replace("{expiration}", GCD.inbox.expiration.ToString());

            foreach (InboxItem item in this.Inbox.getData().list)
            {
                // An expireTS of -1 lets an item through whatever SecondsTo returns; any other
                // item is listed only if at least one second remains, so 0 seconds left means it
                // is skipped.
                bool hasExpired = item.expireTS == -1;
                string expString = string.Empty;
                long expireSecs = App.getTime().SecondsTo(item.expireTS, ref expString, true);

                if (expireSecs >= 1 || hasExpired)
                {
                    var spawn = (GameObject)GameObject.Instantiate(Template);
                    InboxItemScript inboxItem = spawn.GetComponent<InboxItemScript>();
                    inboxItem.transform.SetParent(Content, false);
                    inboxItem.Init(item);

                    // inboxItem is declared inside the loop, so each listener captures its own
                    // entry.
                    inboxItem.button.onClick.AddListener(delegate
                    {
                        OnClickItem(inboxItem);
                    });

                    // Dictionary.Add throws on a repeated uid, so the inbox data must hold unique
                    // uids.
                    mInboxItemDictionary.Add(item.uid, inboxItem);
                    isEmpty = false;
                    scrollItems.Add(inboxItem.panel);

                    if (inboxItem.Gift)
                    {
                        numGifts++;
                    }
                    if (item.key.CompareTo("chest") == 0)
                    {
                        numChests++;
                    }
                }
            }
            isInitialized = true;
        }
        else
        {
            // Entries persist across enables; claimed ones are hidden and left out of the counts.
            foreach(InboxItemScript item in mInboxItemDictionary.Values)
            {
                item.gameObject.SetActive(!item.Claimed);

                if (!item.Claimed)
                {
                    isEmpty = false;
                    if (item.Gift)
                    {
                        numGifts++;
                    }
                    if (item.GetInboxInfo().key.CompareTo("chest") == 0)
                    {
                        numChests++;
                    }
                }
            }
        }
        
        NoElements = isEmpty;

        // Analytics
        if (hasNewInboxGiftItems(numGifts))
        {
            // Events fire only when a count grew beyond the stored one, as traced in
            // hasNewInboxGiftItems.
            SendGiftEvents();
        }

        if(hasNewInboxChestItems(numChests))
        {
            SendChestEvents();
        }
    }

    /// <summary>
    /// Compares the current gift count with the count stored in PlayerPrefs, which is 0 when
    /// absent; only a higher count is stored and reported. Example: with 2 stored, 3 gifts gives
    /// true and stores 3, while 1 gift gives false and keeps 2.
    /// </summary>
    public bool hasNewInboxGiftItems(int elements)
    {
        int playerPrefsValue = 0;
        if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_INBOXGIFT))
        {
            playerPrefsValue = PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_INBOXGIFT);
        }

        if(playerPrefsValue < elements)
        {
            PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_INBOXGIFT, elements);
            PlayerPrefs.Save();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rule as the gift check, on its own PlayerPrefs key for chests.
    /// </summary>
    public bool hasNewInboxChestItems(int elements)
    {
        int playerPrefsValue = 0;
        if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_INBOXCHEST))
        {
            playerPrefsValue = PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_INBOXCHEST);
        }

        if (playerPrefsValue < elements)
        {
            PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_INBOXCHEST, elements);
            PlayerPrefs.Save();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reports every unclaimed gift, not just the new ones, naming each by item name plus uid.
    /// </summary>
    public void SendGiftEvents()
    {
        foreach (InboxItemScript item in mInboxItemDictionary.Values)
        {
            if (!item.Claimed && item.Gift)
            {
                string itemName = Analytics.getItemName(item.GetInboxInfo()) + "_" + item.GetInboxInfo().uid;
                Analytics.Send_UndefinedEvent("inboxGiftReceived", item.GetInboxInfo().quantity, itemName);
                
            }
        }
    }

    public void SendChestEvents()
    {
        foreach (InboxItemScript item in mInboxItemDictionary.Values)
        {
            if (!item.Claimed && item.GetInboxInfo().key.CompareTo("chest") == 0)
            {
                Analytics.Send_ChestReceived(item.GetInboxInfo().quantity, item.GetInboxInfo().uid);
            }
        }
    }

    /// <summary>
    /// Drops an expired entry from the list, the inbox data and the scene. An unknown uid changes
    /// none of these, but the empty-state check and badge refresh still run.
    /// </summary>
    public void ItemExpired(string uid)
    {
        InboxItemScript itemToRemove;
        this.mInboxItemDictionary.TryGetValue(uid, out itemToRemove);
        if (itemToRemove != null)
        {
            this.mInboxItemDictionary.Remove(uid);
            this.Inbox.RemoveItem(uid);
            Destroy(itemToRemove.gameObject);
        }
        if(mInboxItemDictionary.Count == 0)
        {
            InboxItems.SetActive(false);
            NoElementsObject.SetActive(true);
        }

		// The badge refresh is skipped when no MenuManager is assigned.
		if(MenuManager) this.MenuManager.inboxMark.Show = App.getInbox().getBadgeStatus();
    }
    
    public void OnClickItem(InboxItemScript item)
    {
        // While the tutorial expects a specific inbox click, any other click is ignored.
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.InboxItem, item.gameObject))
        {
            return;
        }

        if (!item.Claimed)
        {
            InboxItem info = item.GetInboxInfo();
            // Ignores repeat clicks while the claim for this uid is pending.
            if (!inProgressInboxRewards.ContainsKey(info.uid))
            {
                // Heroes and runes need a free slot; without one the player sees the expand-slots
                // dialog or an error, and nothing is claimed.
                if (info.key.CompareTo("hero") == 0 && !App.getSaveGame().freeHeroSlots())
                {
                    App.ShowExpandSlots();
                }
                else if (info.key.CompareTo("rune") == 0 && !App.getSaveGame().freeRuneSlots())
                {
                    App.ShowModalPanel(App.T("error"), App.T("runeSlotsLimitReached"),
                        ModalPanelManager.Avatar.COLONELERROR);
                }
                else if (info.key.CompareTo("xpBoost") == 0)
                {
                    // When a boost of the same sub is already running, the dialog shows the old
                    // and new power and the remaining time. The claim proceeds only through
                    // QueryClaim on yes.
                    if (App.getSaveGame().isXPBoosterActive(info.sub))
                    {
                        Core.Class.SaveGame.XPBoostInfo oldInfo = App.getSaveGame().TryGetXPBoostInfo(info.sub);
                        string expString = string.Empty;
                        App.getTime().SecondsTo(Util.TryGetValue(oldInfo.tsInterval, 1), ref expString);
                        string uiExpirationString = App.getTime().SecondsToString(info.time);
                        // Power is shown as 1 plus quantity percent, so a quantity of 50 displays
                        // x1.5.
                        App.ShowModalPanel(App.T("inbox"),
                                            App.T("xpBoostActiveQuestion")
                                                .Replace("{power}", "x"+(1+ (oldInfo.xpAmount/100.0f)))
                                                .Replace("{time}", expString)
                                                .Replace("{newPower}", "x" + (1 + (info.quantity / 100.0f)))
                                                .Replace("{duration}", uiExpirationString),
                            App.T("yes"), new UnityAction(delegate { QueryClaim(item); }),
                            App.T("no"), null,
                            ModalPanelManager.Avatar.COLONEL);
                    }
                    else
                    {
                        string uiExpirationString = App.getTime().SecondsToString(info.time);
                        App.ShowModalPanel(App.T("inbox"),
                                            App.T("xpBoostQuestion")
                                                .Replace("{power}", "x" + (1 + (info.quantity / 100.0f)))
                                                .Replace("{time}", uiExpirationString),
                            App.T("yes"), new UnityAction(delegate { QueryClaim(item); }),
                            App.T("no"), null,
                            ModalPanelManager.Avatar.COLONEL);
                    }
                }
                else
                {
                    App.PlayUI(AudioCommon.ui_spend_click);
                    // Marked pending before the request, so further clicks are blocked.
                    inProgressInboxRewards.Add(info.uid, item);
					
					Debug.Log("Inbox: Claiming inbox - " + info.uid  + "del tipo: " + info.key);
					if (info.key.CompareTo("pack") == 0)
					{
						// Packs are claimed by the card-opening scene, which gets the uid through
						// CardsManager.inboxUID; the load is skipped while another scene is
						// loading.
						CardsManager.inboxUID = info.uid;
						if (!App.loadingScene)
						{
                            MenuManager.LoadSceneAsync("OpenCards", true);
						}
					}
					else
					{
						// The tutorial flag goes into the payload as 1 or 0, and the uid is passed
						// again as the third argument to queryEvent.
						int tuto = App.getTutorialManager().isActive() ? 1 : 0;
						var data = new Dictionary<string, object>();
						data.Add("uid", info.uid);
						data.Add("tutorial", tuto);
						App.getNetworkManager().queryEvent("claimInbox", data, info.uid);
					}
                }
            }
        }
    }

    /// <summary>
    /// Confirmation path for XP boosts, mirroring the non-pack claim in OnClickItem; Dictionary.Add
    /// throws if the uid is already pending.
    /// </summary>
    public void QueryClaim(InboxItemScript item)
    {
        App.PlayUI(AudioCommon.ui_spend_click);

        InboxItem info = item.GetInboxInfo(); ;
        inProgressInboxRewards.Add(info.uid, item);
                
        Debug.Log("Inbox: Claiming inbox - " + info.uid + "del tipo: " + info.key);
        int tuto = App.getTutorialManager().isActive() ? 1 : 0;
        var data = new Dictionary<string, object>();
        data.Add("uid", info.uid);
        data.Add("tutorial", tuto);
        App.getNetworkManager().queryEvent("claimInbox", data, info.uid);
    }

	// Returns Claimed inbox reward key, sub and quantity
	public string ClaimInbox(string uid)
	{
        string returnop = null;
        InboxItemScript itemToRemove;
        mInboxItemDictionary.TryGetValue(uid, out itemToRemove);
        if (itemToRemove != null)
        {
            InboxItem boxInfo = itemToRemove.GetInboxInfo();
            if (boxInfo != null)
            {
                // The result is key-sub-quantity, so key rune, sub a and quantity 2 give
                // "rune-a-2". It stays null for an unknown uid or missing info.
                returnop = boxInfo.key + "-" + boxInfo.sub + "-" + boxInfo.quantity;
            }
            // Flagged as claimed before removal from the inbox data, dictionary and scroll list.
            itemToRemove.Claimed = true;

            Inbox.RemoveItem(itemToRemove.GetInboxInfo());
            mInboxItemDictionary.Remove(uid);
            scrollItems.Remove(itemToRemove.panel);

            // Errors from the analytics and PlayerPrefs updates are swallowed, so Destroy and the
            // empty-state check below still run.
            try
            {
                if (itemToRemove.Gift)
                {
                    // ANALYTICS
                    string itemName = Analytics.getItemName(itemToRemove.GetInboxInfo()) + "_" + itemToRemove.GetInboxInfo().uid;
                    Analytics.Send_UndefinedEvent("inboxGiftClaimed", itemToRemove.GetInboxInfo().quantity, itemName);


                    // Update in-game notifications
                    if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_INBOXGIFT))
                    {
                        // Lowers the stored gift count by one, floored at 0, keeping it in step
                        // with the unclaimed gifts. Example: with 3 stored, a claim leaves 2, and
                        // 3 gifts at the next Init count as new.
                        int value = PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_INBOXGIFT);
                        value--;
                        value = (value >= 0 ? value : 0);
                        PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_INBOXGIFT, value);
                        PlayerPrefs.Save();
                    }
                }
                else
                {
                    // Chests keep their own stored count, lowered the same way.
                    if(boxInfo.key.CompareTo("chest") == 0)
                    {
                        if (PlayerPrefs.HasKey(Constants.PLAYER_PREFS_SEEN_INBOXCHEST))
                        {
                            int value = PlayerPrefs.GetInt(Constants.PLAYER_PREFS_SEEN_INBOXCHEST);
                            value--;
                            value = (value >= 0 ? value : 0);
                            PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_INBOXCHEST, value);
                            PlayerPrefs.Save();
                        }
                    }
                    
                }
            }
            catch (System.Exception e)
            {

            }

            Destroy(itemToRemove.gameObject);
        }

        if (mInboxItemDictionary.Count == 0)
        {
            InboxItems.SetActive(false);
            NoElementsObject.SetActive(true);
        }

        return returnop;
	}

    /// <summary>
    /// Returns the inbox data for a displayed uid, or null when none is shown.
    /// </summary>
    public InboxItem GetInboxItem(string uid)
    {
        InboxItemScript itemInfo = null;
        mInboxItemDictionary.TryGetValue(uid, out itemInfo);
        return itemInfo != null ? itemInfo.GetInboxInfo() : null;
    }

    public void Reset()
    {
        if (mInboxItemDictionary != null)
        {
            foreach (InboxItemScript item in mInboxItemDictionary.Values)
                Destroy(item.gameObject);
            // Empties the dictionary after destroying the entries; scrollItems gets a new list on
            // the next Init.
            mInboxItemDictionary.Clear();
        }
        isInitialized = false;
        App.getInbox().UpToDate();
    }

    // Close this panel when a button is clicked
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
