/*
 * Runs the in-game store screen. A single instance is created by the static Open or reused through
 * the network manager. It builds item rows from the shop definition, the market and the tower
 * shop, shows one tab at a time by toggling those rows, and routes clicks to currency checks,
 * confirmation modals and server or IAP purchase requests. Purchases waiting for a server reply
 * are tracked by UID, and OnNetworkResponse clears them, marks bought rows and resyncs the HUD
 * counters. One-second coroutines count down to the next market or tower shop refresh and to the
 * next free card.
 */
using Core.Class.Market;
using Core.Class.Quests;
using Core.Class.SaveGame;
using Core.Class.Shop;
using Core.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Core.Class.Tower;

/// <summary>
/// Screen controller. Open creates or reuses it, iFillShop fills it once, SelectTab and FilterShop
/// switch the visible rows, and Back closes and destroys it.
/// </summary>
public class ShopManager : MonoBehaviour
{
    public Canvas mainCanvas;

    public Canvas fxCanvas;

    [Header("HUD Counters")]
    public HUDCoinCounter goldCounter;
    public HUDCoinCounter gemCounter;
    public HUDCoinCounter keyCounter;
    public HUDCoinCounter towerCounter;
    public EnergyPanel energyPanel;
    public ArenaTicketPanel arenaTicketPanel;
	public NanobotInfo nanobotInfoModal;
	public Transform content;

    public ButtonEx refreshBtn;
    public Text infoLabel;
    public GameObject timerPanel;
    public Text timeLeft;

    public GameObject refresh;
    public Text refreshCost;

    [Header("Tabs")]
    public ButtonEx essentials;
    public ButtonEx gems;
    public ButtonEx market;
    public ButtonEx tower;
    public ButtonEx gamePacks;
    [Header ("Notifications Tabs")]
    public GameObject notification_gamePacks;
    public GameObject notification_market;
    [Header("Selections")]
    public GameObject gemsSelected;
    public GameObject cashSelected;
    public GameObject marketSelected;
    public GameObject towerSelected;
    public GameObject gamePackSelected;

    public GameObject template;
    /// <summary>
    /// Every item row currently built, across all tabs. Tabs never own separate containers:
    /// FilterShop shows or hides these rows by their Type, and the market and tower cleaners remove
    /// rows of their own Type from this list.
    /// </summary>
    private List<ShopItemScript> _list;
    /// <summary>
    /// Items whose purchase request has been sent and not yet answered, keyed by UID. OnClickItem
    /// ignores clicks on keys found here, and OnNetworkResponse removes them. Dictionary.Add throws
    /// if the same UID is added twice.
    /// </summary>
    private Dictionary<String, ShopItemScript> inProgressPurchase;
    /// <summary>
    /// Every path passed to Open on this instance, joined with underscores, e.g. opening "gold" and
    /// then "gems" gives "gold_gems". It is sent with the close overlay event in Back and compared
    /// with item keys in FocusItem.
    /// </summary>
    private String _path;
    /// <summary>
    /// Shared by both countdown coroutines. It is set while either one runs, so a server refresh
    /// only starts a new timer when none is running. OnDisable resets it because Unity stops
    /// coroutines when the object is deactivated.
    /// </summary>
    private bool timerActive = false;
    /// <summary>
    /// First segment of the last path passed to Open. FocusItem reads it once to choose the scroll
    /// position and then clears it, so later tab switches use the default position.
    /// </summary>
    private String itemFocused = String.Empty;
    public ShopTab selectedTab = ShopTab.Gems;
    /// <summary>
    /// Server timestamps of the next market and tower shop refresh, read by the countdown
    /// coroutines through the time service.
    /// </summary>
    private int marketSeconds = 0;
    private int towerShopSeconds = 0;
    /// <summary>
    /// Set once the definition-based rows exist, so reopening the already active shop only switches
    /// the tab.
    /// </summary>
    private bool shopFilled = false;

    /// <summary>
    /// The tab each row belongs to. ToString().ToLower() of a value is sent as the "type" of
    /// buyItem requests, e.g. "gems" for Gems.
    /// </summary>
    public enum ShopTab
    {
        Gems = 0,
        Cash = 1,
        Market = 2,
        Arena = 3,
        Tower = 4,
        GamePacks = 5
    }

    /// <summary>
    /// Looks up the scene object by its runtime name. Unity returns null when no active object has
    /// that name.
    /// </summary>
    public static GameObject Find()
    {
        return GameObject.Find("Runtime - EventCanvas");
    }

    /// <summary>
    /// Entry point for every route into the store. The path may carry a suffix after an underscore:
    /// "gems_recharge" is reported to analytics as "gemsrecharge" and then reduced to "gems" for
    /// tab selection and focus. Recharge prompts inside the shop call this with sendNavigationEvent
    /// false, so only outside navigation is tracked.
    /// </summary>
    public static void Open (string path, bool sendNavigationEvent = true)
    {
        Input.ResetInputAxes();
        ShopManager mCode;
        String screenPath = string.Empty;

        // Only the first two segments count. "a_b_c" is reported as "ab" and continues as "a".
        if (!String.IsNullOrEmpty (path))
        {
	        String[] tmp = path.Split (new char[] { '_' });
	        if (tmp.Length > 1)
	        {
		        screenPath = tmp[0] + tmp[1];
	        }
	        else
	        {
		        screenPath = tmp[0];
	        }

            if (sendNavigationEvent)
            {
                Analytics.Send_Navigation(Analytics.paramScreen.store, screenPath);
            }

            path = tmp[0];
        }
        else
        {
            Analytics.Send_Navigation(Analytics.paramScreen.store, string.Empty);
        }

        // Creating the prefab runs Awake, which registers the new instance with the network
        // manager. Later calls while the shop is active reuse that instance instead of creating a
        // second one.
        if (!Core.App.getNetworkManager().isShopActive())
        {
            GameObject prefab = Instantiate(VResources.Load<GameObject>("UI/Windows/Shop/ShopManager"));
            mCode = prefab.GetComponent<ShopManager>();
            prefab.name = "Runtime - ShopManager";

            Core.Runner runner = Core.App.getNetworkManager().GetRunner();
            if (runner != null)
            {
               runner.OnOverlayEvent("open_" + path, "shop");
            }
        }
        else
        {
            mCode = Core.App.getNetworkManager().GetShop();
        }

        // Accumulates rather than replaces, so the close event in Back carries the whole chain of
        // paths opened while the shop was up.
        mCode._path += !String.IsNullOrEmpty(mCode._path) ? "_" + path : path;
        mCode.itemFocused = path;
        Input.ResetInputAxes();
        // Filling runs as a coroutine on the instance, since building rows spreads over several
        // frames.
        mCode.StartCoroutine(mCode.iFillShop(path));
    }

    /// <summary>
    /// Registers this instance before anything else so Open can find the live shop. It then wires
    /// the tab buttons and hides the row template.
    /// </summary>
    public void Awake()
    {
        Core.App.getNetworkManager().SetShop(this);

        mainCanvas.worldCamera = Camera.main;
        fxCanvas.worldCamera = Camera.main;

        _list = new List<ShopItemScript>();
        inProgressPurchase = new Dictionary<String, ShopItemScript>();

        // The button fields and the enum values do not share names: essentials selects Gems and
        // gems selects Cash. Passing true marks these as user clicks, which plays the click sound,
        // applies the tutorial gate and sends analytics.
        essentials.onClick.AddListener(delegate { SelectTab(ShopTab.Gems, true); });
        gems.onClick.AddListener(delegate { SelectTab(ShopTab.Cash, true); });
        market.onClick.AddListener(delegate { SelectTab(ShopTab.Market, true); });
        tower.onClick.AddListener(delegate { SelectTab(ShopTab.Tower, true); });
        gamePacks.onClick.AddListener(delegate { SelectTab(ShopTab.GamePacks, true); });

        // Clones of an inactive template start inactive. A new row only appears once FilterShop
        // activates it for the selected tab.
        template.SetActive(false);
    }

    /// <summary>
    /// The Escape key, which is also the Android back button, goes through the same checks as the
    /// on-screen back action.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Back();
        }
    }

    /// <summary>
    /// Builds the IAP and gems rows once per instance, then always selects the tab for the path and
    /// hides the loading overlay. The loading overlay is only shown when rows are actually built.
    /// </summary>
    IEnumerator iFillShop (String path)
    {
        if (!shopFilled)
        {
            Core.App.getNetworkManager().ShowLoading(true, true);
            Core.Class.Shop.Shop.Data shopDef = Core.App.getShopDef().getData();
            // IAP entries become Cash rows, or GamePacks rows when flagged as a pack. Entries that
            // are uninitialized or hidden are skipped, but the loop still waits one frame for each
            // of them.
            if (shopDef.IAP != null)
            {
                foreach (Core.Class.Shop.Shop.ShopItem item in shopDef.IAP)
                {
                    if (item.initialized && !item.hidden)
                    {
                        GameObject prefab = Instantiate(template);
                        ShopItemScript script = prefab.GetComponent<ShopItemScript>();
                        if (item.pack)
                        {
                            script.Init(item, ShopTab.GamePacks);
                        }
                        else
                        {
                            script.Init(item, ShopTab.Cash);
                        }

                        script.button.onClick.AddListener(delegate { OnClickItem(script); });
                        script.transform.SetParent(content, false);
                        _list.Add(script);
                    }
                    yield return 0;
                }
            }

            // Added here, inside the once-only block, so the refresh button gets a single listener
            // however often the shop is reopened.
            refreshBtn.onClick.AddListener(delegate { RefreshSelectMarket(true); });
            if (shopDef.gems != null)
            {
                foreach (Core.Class.Shop.Shop.ShopItem item in shopDef.gems)
                {
                    yield return 0;
                    GameObject prefab = Instantiate(template);
                    ShopItemScript script = prefab.GetComponent<ShopItemScript>();
                    script.Init(item, ShopTab.Gems);
                    script.button.onClick.AddListener(delegate { OnClickItem(script); });
                    script.transform.SetParent(content, false);
                    _list.Add(script);
                    // Free card rows get their own countdown coroutine, which replaces the price
                    // with the time left or a free label.
                    if (item.currency == "freeCard")
                    {
                        StartCoroutine(iUpdateFreeCard(script, item));
                    }
                }
            }

            // Badges are set only after the rows exist, and shopFilled is set last so a reopen
            // during filling still builds everything.
            UpdateTabsMarks();
            shopFilled = true;
        }

        PrepareEnd(path, this);
        Core.App.getNetworkManager().ShowLoading(false, false);
    }

    /// <summary>
    /// Maps the reduced Open path to a starting tab. Note the cross mapping: "gems" opens the Cash
    /// tab, while "gold", "energy" and "arenaTickets" open the Gems tab. Any unknown or empty path
    /// also falls back to Gems.
    /// </summary>
    private static void PrepareEnd(string path, ShopManager mCode)
    {
        Input.ResetInputAxes();

        switch (path)
        {
            case "gems":
                mCode.SelectTab(ShopTab.Cash);
                break;
            case "arenaTickets":
            case "energy":
            case "gold":
                mCode.SelectTab(ShopTab.Gems);
                break;
            case "market":
            case "token":
            case "xbasic":
            case "xpremium":
            case "quickKey":
                mCode.SelectTab(ShopTab.Market);
                break;
            case "arena":
                mCode.SelectTab(ShopTab.Arena);
                break;
            case "tower":
                mCode.SelectTab(ShopTab.Tower);
                break;
            default:
                mCode.SelectTab(ShopTab.Gems);
                break;
        }

        // Gives the tutorial a chance to show its next message once the shop screen is ready.
        Core.App.getTutorialManager().showMsg();
    }

    /// <summary>
    /// The game packs tab badge follows the "freeCard" badge and the market tab badge follows
    /// "marketRefresh". Both are recomputed from the save game each time, so calling this
    /// repeatedly is harmless.
    /// </summary>
    private void UpdateTabsMarks()
    {
        notification_market.SetActive(false);
        bool show = false;
        if (Core.App.getSaveGame().getBadgeStatus("freeCard"))
        {
            show = true;
        }
        notification_gamePacks.SetActive(show);
        show = false;
        if (Core.App.getSaveGame().getBadgeStatus("marketRefresh"))
        {
            show = true;
        }
        notification_market.SetActive(show);
    }

    /// <summary>
    /// Switches the visible tab. initialized is true only for button clicks: those play a sound,
    /// can be refused by the tutorial, and are reported to analytics. Programmatic selections from
    /// PrepareEnd skip all three.
    /// </summary>
    void SelectTab (ShopTab tab, bool initialized = false)
    {
        if (initialized)
        {
            Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_general_click);
            // When the tutorial is waiting for a different event, the click is ignored entirely
            // and the current tab stays selected.
            if (!ExpectedTutorialEvent(tab))
                return;
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.swapMenu, tab.ToString());
        }



        // All highlights and the refresh control are cleared first, so exactly the chosen tab ends
        // up highlighted. ShopTab.Arena has no case below and therefore ends up with no highlight.
        gemsSelected.SetActive(false);
        cashSelected.SetActive(false);
        marketSelected.SetActive(false);
        towerSelected.SetActive(false);
        gamePackSelected.SetActive(false);
        refresh.SetActive(false);

        switch (tab)
        {
            case ShopTab.Gems:
                gemsSelected.SetActive(true);
                infoLabel.text = Core.App.T("essentialsInfo");
                infoLabel.gameObject.SetActive(true);
                timerPanel.SetActive(false);
                break;
            case ShopTab.Cash:
                // The tower coin counter is switched on for the Cash and Tower tabs. This method
                // never switches it off.
                towerCounter.gameObject.SetActive(true);
                cashSelected.SetActive(true);
                infoLabel.text = Core.App.T("cashInfo");
                infoLabel.gameObject.SetActive(true);
                timerPanel.SetActive(false);
                break;
            case ShopTab.Market:
                marketSelected.SetActive(true);
                infoLabel.gameObject.SetActive(false);
                // The refresh button shows the gem price for forcing a market renewal. The timer
                // panel replaces the info label.
                refreshCost.text = Core.App.getGameConfigData().gameData.renewMarketCostGems.ToString();
                refresh.SetActive(true);
                timerPanel.SetActive(true);
                // Rebuilds rows from cached market data when it is still valid. The timer is
                // stopped and restarted by name, so only one countdown started by this method runs
                // at a time.
                CheckMarket();
                // StopCoroutine with a string only stops coroutines that were started with the
                // same string, which is why StartCoroutine is also given the name here.
                StopCoroutine("iUpdateTimerMarket");
                StartCoroutine("iUpdateTimerMarket");
                break;
            case ShopTab.Tower:
                towerCounter.gameObject.SetActive(true);
                towerSelected.SetActive(true);
                infoLabel.gameObject.SetActive(false);
                // Mirrors the Market case, using the tower shop renewal price, cache and
                // countdown.
                refreshCost.text = Core.App.getGameConfigData().gameData.renewTowerShopCostGems.ToString();
                refresh.SetActive(true);
                timerPanel.SetActive(true);
                CheckTowerShop();
                StopCoroutine("iUpdateTimerTowerShop");
                StartCoroutine("iUpdateTimerTowerShop");
                break;
            case ShopTab.GamePacks:
                gamePackSelected.SetActive(true);
                infoLabel.text = Core.App.T("gamePacksInfo");
                infoLabel.gameObject.SetActive(true);
                timerPanel.SetActive(false);
                break;
        }

        // FilterShop sets selectedTab, which the countdowns read to decide whether to draw into
        // timeLeft. FocusItem then positions the scroll content one frame later.
        FilterShop(tab);
        StartCoroutine("FocusItem");
    }

    /// <summary>
    /// Rebuilds market rows from the cached market only when its refresh time is more than one
    /// second away and it has items. An expired or empty market is left to the countdown, which
    /// requests fresh data from the server.
    /// </summary>
    void CheckMarket ()
    {
        MarketManager marketMgr = Core.App.getMarketManager();
        if (marketMgr == null)
            return;
        MarketManager.Market market = marketMgr.getMarket();
        if (market == null)
            return;

        if (market.list != null)
        {
	        string tmp = String.Empty;
	        int ts = market.nextUpdateTS;
	        // SecondsTo returns the seconds remaining until ts and writes a formatted time into
	        // tmp. Only the number is used here.
	        long expiredTime = Core.App.getTime().SecondsTo(ts, ref tmp, true);

            if (expiredTime > 1 && market.list.Count > 0)
            {
                FillMarket();
            }
        }
    }

    /// <summary>
    /// Same rule as CheckMarket, applied to the tower shop cache.
    /// </summary>
    void CheckTowerShop()
    {
        if (Core.App.getTowerShopManager() != null && Core.App.getTowerShopManager().getTowerShop() != null && Core.App.getTowerShopManager().getTowerShop().list != null)
        {
	        string tmp = String.Empty;
	        int ts = Core.App.getTowerShopManager().getTowerShop().nextUpdateTS;
	        long expiredTime = Core.App.getTime().SecondsTo(ts, ref tmp, true);

            if (expiredTime > 1 && Core.App.getTowerShopManager().getTowerShop().list.Count > 0)
            {
                FillTowerShop();
            }
        }
    }

    /// <summary>
    /// Stores the tab and shows only the rows whose Type matches it. Rows of every other tab stay
    /// in _list but are hidden.
    /// </summary>
    public void FilterShop(ShopTab tab)
    {
        selectedTab = tab;
        foreach (ShopItemScript item in _list)
        {
            item.gameObject.SetActive(item.Type == tab);
        }
    }

    /// <summary>
    /// Waits one frame so layout has placed the rows. It then scrolls the content according to
    /// itemFocused.
    /// </summary>
    public IEnumerator FocusItem()
    {
        yield return null;

        RectTransform contentRect = null;
        if (content)
        {
            contentRect = content.GetComponent<RectTransform>();
            // When content exists but has no RectTransform, nothing is scrolled and itemFocused is
            // left unchanged.
            if (!contentRect)
            {
                yield break;
            }
        }

        switch (itemFocused)
        {
            case "gold":
                foreach (var item in _list)
                {
                    // The key is compared with the whole accumulated _path, so a match only
                    // happens while the shop has been opened once with exactly that path. Without
                    // a match the content keeps its current position.
                    if (!string.IsNullOrEmpty(item.shopInfo.key) && item.shopInfo.key.CompareTo(_path) == 0)
                    {
                        var itemRect = item.GetComponent<RectTransform>();
                        float width = 0f;
                        if (itemRect)
                        {
                            width = itemRect.rect.width;
                        }                       
                        // Shifts the content left by the item's local x and adds back half its
                        // width. Example: an item at x 900 with width 300 gives an anchored x of
                        // -750.
                        contentRect.anchoredPosition = new Vector3(-item.transform.localPosition.x + (width/2), 0);
                        break;
                    }
                }

                break;

            default:
                // Every other focus value, including the empty one, resets the scroll to x 400.
                contentRect.anchoredPosition = new Vector3(400,0, 0);
                break;
        }

        itemFocused = String.Empty;
    }

    /// <summary>
    /// Counts down to the next market refresh, updating the label once a second while the Market
    /// tab is selected. When time runs out it asks the server for the current market, whose
    /// response rebuilds the rows and may start a new countdown.
    /// </summary>
    public IEnumerator iUpdateTimerMarket ()
    {
	    timerActive = true;
	    string tmp = String.Empty;

	    marketSeconds = 0;
        if (Core.App.getMarketManager() != null && Core.App.getMarketManager().getMarket() != null)
        {
            marketSeconds = Core.App.getMarketManager().getMarket().nextUpdateTS;
        }

        // A market without a list is treated as already expired, so the refresh below runs at
        // once.
        if (Core.App.getMarketManager() != null && Core.App.getMarketManager().getMarket() != null && Core.App.getMarketManager().getMarket().list == null)
        {
            marketSeconds = 0;
        }

	    bool active = true;

	    long expiredTime = Core.App.getTime().SecondsTo(marketSeconds, ref tmp, true);
	    // Already expired: the label shows zero and the loop is skipped, so the refresh request
	    // goes out immediately.
	    if (expiredTime < 1)
	    {
		    active = false;
            if (selectedTab == ShopTab.Market)
            {
                timeLeft.text = "00:00:00";
            }
		    
	    }

	    while (active)
	    {
		    expiredTime = Core.App.getTime().SecondsTo(marketSeconds, ref tmp, true);
		    // After reaching zero, the loop still draws the label and waits one more second, so
		    // the refresh request follows about a second after expiry.
		    if (expiredTime < 1)
		    {
			    active = false;
		    }

            if (selectedTab == ShopTab.Market)
            {
                // Keeps only the last eight characters of the formatted time, the same width as
                // "00:00:00". The formatted value must be at least that long.
                timeLeft.text = tmp.Substring(tmp.Length - 8);
            }

            yield return new WaitForSeconds(1f);
	    }

	    // false sends the free "get" command rather than a paid renewal.
	    RefreshMarket(false);
	    timerActive = false;
    }

    /// <summary>
    /// Tower shop counterpart of iUpdateTimerMarket. It differs only in not treating a missing list
    /// as expired, and it ends with a free "getShop" request.
    /// </summary>
    public IEnumerator iUpdateTimerTowerShop()
    {
        timerActive = true;
        string tmp = String.Empty;
       
        towerShopSeconds = 0;
        if (Core.App.getTowerShopManager() != null && Core.App.getTowerShopManager().getTowerShop() != null)
        {
            towerShopSeconds = Core.App.getTowerShopManager().getTowerShop().nextUpdateTS;
        }

        bool active = true;

        long expiredTime = Core.App.getTime().SecondsTo(towerShopSeconds, ref tmp, true);
        if (expiredTime < 1)
        {
            active = false;
            if (selectedTab == ShopTab.Tower)
            {
                timeLeft.text = "00:00:00";
            }

        }

        while (active)
        {
            expiredTime = Core.App.getTime().SecondsTo(towerShopSeconds, ref tmp, true);
            if (expiredTime < 1)
            {
                active = false;
            }

            if (selectedTab == ShopTab.Tower)
            {
                timeLeft.text = tmp.Substring(tmp.Length - 8);
            }

            yield return new WaitForSeconds(1f);
        }

        RefreshTowerShop(false);
        timerActive = false;
    }

    /// <summary>
    /// Target of the refresh button. The active highlight decides which shop is renewed, with the
    /// tower shop checked first. On any other tab the click does nothing.
    /// </summary>
    public void RefreshSelectMarket(bool forceRefresh)
    {
        if(towerSelected.activeInHierarchy)
        {
            RefreshTowerShop(forceRefresh);
        }
        else if (marketSelected.activeInHierarchy)
        {
            RefreshMarket(forceRefresh);
        }
    }

	/// <summary>
	/// A forced renewal costs gems. When the player cannot afford it, a modal offers to switch to
	/// the gems recharge path instead and no request is sent. Otherwise "renewShop" or "getShop"
	/// goes to the tower manager, and the reply arrives in OnNetworkResponse under the query
	/// "TowerManager".
	/// </summary>
	public void RefreshTowerShop(bool forceRefresh)
	{
		if (forceRefresh && Core.App.getGameConfigData().gameData.renewTowerShopCostGems > Core.App.getSaveGame().getGems())
		{
			Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGems"), Core.App.T("ok"), delegate
			{
				// The recharge prompt opens the shop on "gems_recharge" without a navigation
				// event. When the shop is already up, this appends "gems" to _path and switches to
				// the Cash tab.
				Open("gems_recharge", false);
			}, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gems");
			return;
		}

		Dictionary<String, System.Object> data = new Dictionary<String, System.Object>
		{
		    {"command", forceRefresh ? "renewShop" : "getShop" }
	    };

		// The "getShop" tag contains no '-', so the response handler finds no second part to treat
		// as a purchased UID.
		Core.App.getNetworkManager().queryEvent("TowerManager", data, "getShop");
    }

	/// <summary>
	/// Same affordability rule as RefreshTowerShop, but with the market renewal price and the
	/// "renew" or "get" commands. The empty tag tells OnNetworkResponse that no purchase is
	/// involved.
	/// </summary>
	public void RefreshMarket (bool forceRefresh)
    {
	    if (forceRefresh && Core.App.getGameConfigData().gameData.renewMarketCostGems > Core.App.getSaveGame().getGems())
	    {
		    Core.App.ShowModalPanel (Core.App.T ("error"), Core.App.T ("rechargeGems"), Core.App.T ("ok"), delegate
		    {
			    Open ("gems_recharge", false);
		    }, Core.App.T ("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gems");
		    return;
	    }

        Dictionary<String, System.Object> data = new Dictionary<String, System.Object>
        {
            {"command", forceRefresh ? "renew" : "get" }
        };

        Core.App.getNetworkManager().queryEvent("marketManager", data, string.Empty);
    }

    /// <summary>
    /// Click handler for every row. Rows with open events bypass purchasing entirely. Duplicate and
    /// already purchased clicks are ignored. Non-Cash rows pass slot, currency and balance checks
    /// before a confirmation or special flow. Cash rows go straight to DoPurchase for an in-app
    /// purchase.
    /// </summary>
    private void OnClickItem(ShopItemScript item)
    {
        // Game Packs
        if (item != null && item.shopInfo != null && item.shopInfo.openEvents != null)
        {
            Core.App.PlayUI(Core.AudioCommon.ui_generic_click);
            var eventsToOpen = new List<string>();
            eventsToOpen.Add( "gamePacks" );
            eventsToOpen.AddRange( item.shopInfo.openEvents );
            EventCanvas.Open( eventsToOpen.ToArray() );
            return;
        }

        // Blocks a second request for an item whose first request is still awaiting a reply.
        if (inProgressPurchase.ContainsKey(item.UID))
            return;

        Core.App.PlayUI(Core.AudioCommon.ui_generic_click);

        // A visible purchased overlay means the item was already bought. The click sound plays but
        // nothing else happens.
        if (item.purchased.activeInHierarchy)
        {
            return;
        }

        if (item.Type != ShopTab.Cash)
        {
            // Market slot UIDs carry a position after a '-'. Only the next slot in order can be
            // unlocked: with 3 slots owned, "marketSlot-3" proceeds while "marketSlot-4" shows an
            // error. A missing or non-numeric position skips this check.
            if (item.UID.StartsWith("marketSlot"))
            {
                string[] split = item.UID.Split('-');
                string cell = Core.Util.TryGetValue(split, 1);
                int cellPosition;
                if (!string.IsNullOrEmpty(cell) && int.TryParse(cell, out cellPosition))
                {
                    if (cellPosition != Core.App.getSaveGame().getMarketSlots())
                    {
                        Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("marketWrongSlotUnlock"), Core.App.T("ok"), Core.ModalPanelManager.Avatar.COLONEL);
                        return;
                    }
                }
            }

            // Free card rows never buy directly. If the free card badge is off the player is told
            // to wait; otherwise a rewarded ad is played, and OnEventAD places the request when
            // the ad completes.
            if (item.shopInfo.currency.CompareTo("freeCard") == 0)
            {
                if (!Core.App.getSaveGame().getBadgeStatus("freeCard"))
                {
                    Core.App.ShowModalPanel(Core.App.T("shop-mystery-1-title"), Core.App.T("waitForFreeCard"), Core.App.T("ok"), Core.ModalPanelManager.Avatar.COLONEL);
                    return;
                }

                Core.App.getAnalytics().PlayUnityAd("freeCard");
                Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, item.UID);
                return;
            }

            // Balance checks compare the save game against item.Cost before any modal or request.
            // Shortfalls offer the matching recharge path.
            if (item.shopInfo.currency.CompareTo("gems") == 0)
            {
                if (Core.App.getSaveGame().getGems() < item.Cost)
                {
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGems"), Core.App.T("ok"), delegate
                    {
                        Open("gems_recharge", false);
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gems");
                    return;
                }
            }

            // Rune rows skip the gold check here because their purchase goes through DoPurchase
            // with checkGold set, which checks gold at the moment of buying.
            if (item.shopInfo.currency.CompareTo("gold") == 0 && item.shopInfo.key.CompareTo("rune") != 0)
            {
                if (Core.App.getSaveGame().getGold() < item.Cost)
                {

                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGold"), Core.App.T("ok"), delegate
                    {
                            Open("gold_recharge", false);
                    }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gold");
                    return;
                }
            }
            if (item.shopInfo.currency.CompareTo("towerCoins") == 0)
            {
                if (Core.App.getSaveGame().getTowerCoins() < item.Cost)
                {
                    // Unlike gems and gold, a tower coin shortfall only shows an error, with no
                    // recharge option.
                    Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("noEnoughTowerCoins"), Core.ModalPanelManager.Avatar.COLONELERROR, "towerCoins");
                    return;
                }
            }

            // Keys starting with "EVENT_" open the offer canvas for the "starterpack_001" event
            // instead of buying the row itself.
            if (item.shopInfo.key.StartsWith("EVENT_"))
            {
                var items = new List<EventList.Item>();
                items.Add(Core.App.getEvents().GetByName("starterpack_001"));
                EventCanvas.Open(new string[] { "offer", Core.Util.JSON_Serialize(items) });
            }

            else if (item.shopInfo.key.CompareTo("rune") == 0) //Rune logic
            {
					// Rune rows open the info modal with the cost and a buy button. The listener
					// added here accumulates on each click; it is removed only when the modal is
					// closed by DoPurchase or Back.
					nanobotInfoModal.gameObject.SetActive(true);
                    nanobotInfoModal.Init(item.shopInfo.runeInfo);
                    nanobotInfoModal.shopCostText.text = item.Cost.ToString("N0", Core.App.getCultureInfo());

					nanobotInfoModal.shopBuy.onClick.AddListener(delegate {
                        DoPurchase(item,true);
                    });
            }

            else
            {
                // Ordinary rows ask for confirmation, inserting the row title into the localized
                // question. Declining only sends a cancel analytics event.
                Core.App.ShowModalPanel(Core.App.T("purchase"), string.Format(Core.App.T("askPurchase"), item.title.text), Core.App.T("yes"), delegate
                {
                    DoPurchase(item);
                }, Core.App.T("no"), delegate
                {
                    CancelPurchase(item);
                }, Core.ModalPanelManager.Avatar.COLONEL);
            }

            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, item.UID);
            return;
        }

        // Reached only by Cash rows.
        DoPurchase(item);
    }

    /// <summary>
    /// Ad result callback. An aborted video shows an error and returns false. A finished and
    /// rewarded "freecard" ad (the tag is compared ignoring case) sends a buyItem request for the
    /// free card row. Every other outcome returns true without doing anything.
    /// </summary>
    public bool OnEventAD(string key, string status, string tag)
    {
        Debug.Log("OnEventAD (ShopManager) = " + key + ", status= " + status + ",param = " + tag);

        if (Core.App.getAnalytics().isVideoAborted(status))
        {
            Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("videoNotAvailable"), Core.ModalPanelManager.Avatar.COLONELERROR);
            return false;
        }

        if (!string.IsNullOrEmpty(key) && key.CompareTo("Finished") == 0)
        {
            if (string.Compare(tag, "freecard", true) == 0 && Core.App.getAnalytics().isVideoRewarded(status))
            {
                // The first row whose currency key is "freeCard". If none exists, the reward is
                // not claimed here.
                var item = _list.Find(x => x.CurrencyKey == "freeCard");
                if (item)
                {
                    var data = new Dictionary<String, System.Object>();
                    // Registered as pending before the request, so a click on the row while
                    // waiting is ignored. Add throws if the UID is already pending.
                    inProgressPurchase.Add(item.UID, item);

                    data.Add("uid", item.UID);
                    // Always sent with type "gems", the lower-cased name of the Gems tab.
                    data.Add("type", ShopTab.Gems.ToString().ToLower());
                    Core.App.getNetworkManager().queryEvent("buyItem", data, item.UID);
                    Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, item.UID);
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Sends the purchase request for a row's tab. Gems rows go to buyItem, Market rows to the
    /// market manager, Tower rows to the tower manager, and Cash rows to the in-app purchase
    /// service. checkGold is set only by the rune buy button.
    /// </summary>
    private void DoPurchase(ShopItemScript item, bool checkGold = false)
    {
        if (item.Type == ShopTab.Gems)
        {
            var data = new Dictionary<String, System.Object>();

            // Pending registration comes before the request, so the UID is always present when the
            // response removes it.
            inProgressPurchase.Add (item.UID, item);

            data.Add ("uid", item.UID);
            data.Add ("type", item.Type.ToString ().ToLower ());
            Core.App.getNetworkManager ().queryEvent ("buyItem", data, item.UID);
            Analytics.Send_GuiInteraction (Analytics.paramGuiAction.buy, item.UID);
        }
        else if (item.Type == ShopTab.Market)
        {
            // The rune buy button re-checks gold at the moment of purchase. On failure it closes
            // the rune modal and removes its listeners as well as offering recharge.
            if (checkGold && Core.App.getSaveGame().getGold() < item.Cost)
            {
                
                Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGold"), Core.App.T("ok"), delegate
                {
                    Open("gold_recharge", false);
                }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gold");

                if (nanobotInfoModal.gameObject.activeInHierarchy)
                {
                    nanobotInfoModal.shopBuy.onClick.RemoveAllListeners();
                    nanobotInfoModal.gameObject.SetActive(false);
                }
                return;
            }

            if (nanobotInfoModal.gameObject.activeInHierarchy)
            {
				nanobotInfoModal.shopBuy.onClick.RemoveAllListeners();
                nanobotInfoModal.gameObject.SetActive(false);
            }

            // Buying a hero needs a free hero slot. Otherwise the slot expansion screen opens and
            // nothing is bought or registered.
            if (item.shopInfo.key.CompareTo("hero") == 0 && !Core.App.getSaveGame().freeHeroSlots())
            {
	            Core.App.ShowExpandSlots();
                return;
            }

            Dictionary<String, System.Object> data = new Dictionary<String, System.Object>
            {
                {"uid", item.UID },
                {"command", "buy" }
            };

            inProgressPurchase.Add(item.UID, item);

            // The UID itself is the tag, so the "marketManager" response knows which row to mark
            // purchased.
            Core.App.getNetworkManager().queryEvent ("marketManager", data, item.UID);
            Analytics.Send_GuiInteraction (Analytics.paramGuiAction.buy, item.UID);
        }
        else if (item.Type == ShopTab.Tower)
        {
            if (nanobotInfoModal.gameObject.activeInHierarchy)
            {
                nanobotInfoModal.shopBuy.onClick.RemoveAllListeners();
                nanobotInfoModal.gameObject.SetActive(false);
            }

            if (item.shopInfo.key.CompareTo("hero") == 0 && !Core.App.getSaveGame().freeHeroSlots())
            {
                Core.App.ShowExpandSlots();
                return;
            }

            Dictionary<String, System.Object> data = new Dictionary<String, System.Object>
            {
                {"uid", item.UID },
                {"command", "buy" }
            };

            inProgressPurchase.Add(item.UID, item);

            // Tagged "buy-" plus the UID, e.g. "buy-abc". The response splits on '-' and takes the
            // second part, "abc", to find the row.
            Core.App.getNetworkManager().queryEvent("TowerManager", data, "buy-" + item.UID);
            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, item.UID);
        }
        else if (item.Type == ShopTab.Cash)
        {
            IAP gmIAP = Core.App.getNetworkManager().getIAP();
            if (gmIAP == null)
                return;

            // Cash rows are not added to inProgressPurchase here. The outcome is expected back
            // through the "buyItemIAP" response.
            gmIAP.DoBuyConsumableAsync(item.UID);
        }
    }

    private void CancelPurchase(ShopItemScript item)
    {
        Analytics.Send_GuiInteraction (Analytics.paramGuiAction.cancel, item.UID);
    }

    /// <summary>
    /// Single handler for server replies. query selects the branch and uid is the tag given when
    /// the request was sent. Any error drops the pending entry and resyncs the HUD without touching
    /// rows.
    /// </summary>
    public void OnNetworkResponse (string query, Core.Network.NetworkManager.NetworkResponse response, string uid, Core.ServerRewards serverRewards = null)
    {
        if (!String.IsNullOrEmpty(response.Error))
        {
            inProgressPurchase.Remove(uid);
            SyncUI(serverRewards, true);
            return;
        }

        if (query == "buyItem")
        {
            inProgressPurchase.Remove(uid);

            // When the rewards open the mystery card screen, counters update without effects and
            // the purchase confirmation modal is skipped.
            if (!MysteryCardCanvas.ShouldOpen(serverRewards))
            {
                SyncUI(serverRewards, true);
                Core.App.ShowModalPanel (Core.App.T("purchase"), Core.App.T("purchaseConfirm"), Core.ModalPanelManager.Avatar.COLONEL);
            }
            else
            {
                SyncUI(serverRewards, false);
            }
        }
        else if (query == "buyItemIAP")
        {
            inProgressPurchase.Remove(uid);
            SyncUI(serverRewards, true);
            Core.App.ShowModalPanel(Core.App.T("purchase"), Core.App.T("purchaseConfirm"), Core.ModalPanelManager.Avatar.COLONEL);
            // In-app purchases can start from the event canvas, so after confirming, that canvas
            // is closed.
            EventCanvas.FindAndClose();
        }
        else if (query == "marketManager")
        {
            SyncUI(serverRewards, true);

            // A market payload replaces the cached market and rebuilds its rows. FillMarket also
            // switches the filter to the Market tab. A renewed market moves the content to x 2000,
            // and a countdown starts if no timer is running.
            if (serverRewards.market != null)
            {
                Core.App.loadMarket(serverRewards.market);

                FillMarket();

                // Rebuilding destroys many row objects, so memory is collected and unused assets
                // unloaded right afterwards.
                System.GC.Collect();
                Resources.UnloadUnusedAssets();

                RectTransform rt = content.GetComponent<RectTransform>();
                if(serverRewards.market.renewed)
                {
                    rt.anchoredPosition = new Vector3(2000, 0, 0);
                }

                UpdateTabsMarks();

                if (!timerActive)
                {
                    StartCoroutine(iUpdateTimerMarket());
                }
            }

            if (serverRewards.rewards != null)
            {
                foreach (Core.RewardItem reward in serverRewards.rewards)
                {
                    // A marketSlot reward sets the owned slot count from its sub value. A value
                    // that fails to parse sets it to 0.
                    if (reward != null && reward.key.CompareTo("marketSlot") == 0 )
                    {
                        int slots = 0;
                        int.TryParse(reward.sub, out slots);

                        Core.App.getSaveGame().setMarketSlots(slots);
                    }
                }
            }

            // A non-empty tag means this reply is for a purchase, so it counts toward the shop
            // consume quest. The pending entry is then cleared, and both the visible row and the
            // cached market entry are marked purchased.
            if (!String.IsNullOrEmpty(uid))
            {
                Core.App.getQuests().OnEvent("consume", "shop", 1);
                Core.App.getQuests().SaveProgress();

                inProgressPurchase.Remove(uid);
                foreach(ShopItemScript item in _list)
                {
                    if(item.UID.CompareTo(uid) == 0)
                    {
                        item.purchased.SetActive(true);
                        break;
                    }
                }

                MarketManager.Market market = Core.App.getMarketManager().getMarket();
                if(market != null)
                {
                    foreach (Core.Class.Shop.Shop.ShopItem item in market.list)
                    {
                        if(item.uid.CompareTo(uid) == 0)
                        {
                            item.purchased = true;
                            break;
                        }
                    }
                }
            }
        }
        else if (query == "TowerManager")
        {
            // Same handling as the market branch, except there is no badge update and no slot
            // rewards.
            SyncUI(serverRewards, true);

            if (serverRewards.towerShop != null)
            {
                Core.App.loadTowerShop(serverRewards.towerShop);

                FillTowerShop();

                System.GC.Collect();
                Resources.UnloadUnusedAssets();

                RectTransform rt = content.GetComponent<RectTransform>();
                if (serverRewards.towerShop.renewed)
                {
                    rt.anchoredPosition = new Vector3(2000, 0, 0);
                }

                if (!timerActive)
                {
                    StartCoroutine(iUpdateTimerTowerShop());
                }
            }

            // Recovers the UID from the "buy-" tag. Tags without a '-', such as "getShop", yield
            // no second part and skip the purchase marking below.
            string[] split = uid.Split('-');
            string uidDO = Core.Util.TryGetValue(split, 1);
            if (!string.IsNullOrEmpty(uidDO))
            {
                inProgressPurchase.Remove(uidDO);
                foreach (ShopItemScript item in _list)
                {
                    if (item.UID.CompareTo(uidDO) == 0)
                    {
                        item.purchased.SetActive(true);
                        break;
                    }
                }

                TowerShopManager.TowerShop shop = Core.App.getTowerShopManager().getTowerShop();
                if (shop != null)
                {
                    foreach (Core.Class.Shop.Shop.ShopItem item in shop.list)
                    {
                        if (item.uid.CompareTo(uidDO) == 0)
                        {
                            item.purchased = true;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces all Tower rows with fresh rows built from the cached tower shop, then shows the
    /// Tower tab. Nothing happens when there is no shop or list.
    /// </summary>
    private void FillTowerShop()
    {
        TowerShopManager.TowerShop manager = Core.App.getTowerShopManager().getTowerShop();
        if (manager == null)
            return;

        if (manager.list == null)
            return;

        towerShopSeconds = manager.nextUpdateTS;

        CleanTowerShop();
        foreach (Core.Class.Shop.Shop.ShopItem item in manager.list)
        {
            GameObject prefab = Instantiate(template);
            ShopItemScript script = prefab.GetComponent<ShopItemScript>();
            script.Init(item, ShopTab.Tower);
            script.button.onClick.AddListener(delegate { OnClickItem(script); });
            script.transform.SetParent(content, false);
            _list.Add(script);
        }

        FilterShop(ShopTab.Tower);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
    /// </summary>
    private void CleanTowerShop()
    {
        for (int i = _list.Count - 1; i >= 0; i--)
        {
            if (_list[i].Type == ShopTab.Tower)
            {
                Destroy(_list[i].gameObject);
                _list.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Replaces all Market rows with one row per cached market item, plus locked placeholder rows
    /// up to marketMaxSlots, then shows the Market tab.
    /// </summary>
    private void FillMarket()
    {
        MarketManager.Market market = Core.App.getMarketManager().getMarket();
        if (market == null)
            return;

        if (market.list == null)
            return;

        marketSeconds = market.nextUpdateTS;

        CleanMarket();
        foreach (Core.Class.Shop.Shop.ShopItem item in market.list)
        {
            GameObject prefab = Instantiate(template);
            ShopItemScript script = prefab.GetComponent<ShopItemScript>();
            script.Init (item, ShopTab.Market);
            script.button.onClick.AddListener (delegate { OnClickItem (script); });
            script.transform.SetParent (content, false);
            _list.Add (script);
        }

        // Placeholders fill the gap between the item count and the maximum slot count. With 4
        // items, a maximum of 8 and a base of 4, i runs from 4 to 7 and the lock indexes are 0 to
        // 3.
        for (int i = market.list.Count; i < Core.App.getGameConfigData().gameData.marketMaxSlots; i++)
        {
            var lockedItem = new Core.Class.Shop.Shop.ShopItem();
            lockedItem.SetLock(i -  Core.App.getGameConfigData().gameData.marketBaseSlots);
            GameObject prefab = Instantiate(template);
            ShopItemScript script = prefab.GetComponent<ShopItemScript>();
            script.Init(lockedItem, ShopTab.Market);
			script.button.onClick.AddListener(delegate { OnClickItem(script); });
            script.transform.SetParent(content, false);
            _list.Add(script);
        }

        FilterShop(ShopTab.Market);
    }

    /// <summary>
    /// Backwards removal for the same reason as CleanTowerShop.
    /// </summary>
    private void CleanMarket()
    {
        for (int i = _list.Count - 1; i >= 0; i--)
        {
            if (_list[i].Type == ShopTab.Market)
            {
                Destroy(_list[i].gameObject);
                _list.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Brings each HUD counter to the saved value by passing the difference from what it shows.
    /// Example: saved gold 1500 with the counter at 1200 passes +300. showFX controls whether the
    /// change is animated.
    /// </summary>
    public void SyncUI(Core.ServerRewards serverRewards, bool showFX = true)
    {
        SaveGame saveGame = Core.App.getSaveGame();
        goldCounter.onCoinReceived(Core.App.getNID(), saveGame.getGold() - goldCounter.value, showFX);
        gemCounter.onCoinReceived(Core.App.getNID(), saveGame.getGems() - gemCounter.value, showFX);
        keyCounter.onCoinReceived(Core.App.getNID(), saveGame.getQuickKeys() - keyCounter.value, showFX);
        towerCounter.onCoinReceived(Core.App.getNID(), saveGame.getTowerCoins() - towerCounter.value, showFX);
        energyPanel.onReceived(saveGame.getEnergy() - energyPanel.value, showFX);
        energyPanel.SyncData();
        // The arena ticket delta is only applied while its panel is visible, but SyncData runs in
        // either case.
        if (arenaTicketPanel.gameObject.activeInHierarchy)
        {
            arenaTicketPanel.onReceived(saveGame.getArenaTickets() - arenaTicketPanel.value, showFX);
        }
        arenaTicketPanel.SyncData();
        UpdateTabsMarks();
    }

    /// <summary>
    /// Maps a tab to its tutorial event. Tabs without an event, here only Arena, are always
    /// refused.
    /// </summary>
    private bool ExpectedTutorialEvent(ShopTab tab)
    {
        switch (tab)
        {
            case ShopTab.Gems:
                return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.GemsShop);
            case ShopTab.Cash:
                return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CashShop);
            case ShopTab.Market:
                return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.MarketShop);
            case ShopTab.GamePacks:
                return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.GamePacksShop);
            case ShopTab.Tower:
                return Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.TowerShop);
        }

        return false;
    }

    /// <summary>
    /// Closes the rune modal if it is open. Otherwise it closes the whole shop, reports the
    /// accumulated path and destroys the object shortly afterwards. It does nothing while the
    /// tutorial expects another event, a modal is active or a request is in flight.
    /// </summary>
    public void Back ()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_back_click);

        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.Back))
            return;

        if (Core.App.isActiveModal() || Core.App.getNetworkManager().isRequestActive())
        {
            return;
        }

        if (nanobotInfoModal.gameObject.activeInHierarchy)
        {
			nanobotInfoModal.shopBuy.onClick.RemoveAllListeners();
            nanobotInfoModal.gameObject.SetActive(false);
        }
        else
        {
            Core.Runner runner = Core.App.getNetworkManager().GetRunner();
            if (runner != null)
            {
                runner.OnOverlayEvent("close_" + _path, "shop");
            }
            // Deactivating first hides the shop at once and stops its coroutines. The 0.2 second
            // delay lets the destroy happen after the cleanup calls.
            gameObject.SetActive(false);
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
            Destroy(gameObject, 0.2f);
        }
    }

    public void OnDisable()
    {
        timerActive = false;
    }

    /// <summary>
    /// Clears the network manager's shop reference, so the next Open creates a new instance instead
    /// of reusing this one.
    /// </summary>
    private void OnDestroy()
    {
        Core.App.getNetworkManager().CleanShop();
    }

    /// <summary>
    /// Runs for the lifetime of the row, once a second. While the nextFreeCard timer is still
    /// counting down, it shows "free in" with the remaining time and hides the currency icon and
    /// badge. Once the timer has passed, it shows the free label and the badge, and shows the icon
    /// only if free card ads are active.
    /// </summary>
    IEnumerator iUpdateFreeCard (ShopItemScript item, Core.Class.Shop.Shop.ShopItem info)
    {
        item.currencyImage.gameObject.SetActive(false);
        item.amountText.gameObject.SetActive(false);

        while (true)
        {
	        string tmp = String.Empty;
            int nextTurn = Core.App.getSaveGame().getTimer("nextFreeCard", false);
	        long expiredTime = Core.App.getTime().SecondsTo(nextTurn, ref tmp, true);

            if (expiredTime > 0)
            {
                if (item.currencyImage.isActiveAndEnabled)
                {
                    item.currencyImage.gameObject.SetActive(false);
                }

                if (item.notificationMark)
                {
                    item.notificationMark.SetActive(false);
                }


                item.costText.text = string.Format("<size=24>{0}</size>\n<color=white>{1}</color>", Core.App.T ("freeIn"), tmp);

                item.textAnim.enabled = false;
            }
            else
            {
                if (!item.currencyImage.isActiveAndEnabled)
                {
                    // The icon is only re-shown when it is not already active, and only if ads for
                    // the free card are enabled.
                    item.currencyImage.gameObject.SetActive(Core.App.areAdsActive("freeCard"));
                }

                if (item.notificationMark)
                {
                    item.notificationMark.SetActive(true);
                }

                item.costText.text = string.Format( "<color=#00FF21FF>{0}</color>", Core.App.T( "free" ) );
                item.textAnim.enabled = false;
            }

            yield return new WaitForSeconds(1f);
        }
    }
}
