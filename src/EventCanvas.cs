/*
 * Builds the event and offer screen from App.getEvents. Open stores its parameters in the static
 * s_openParams before instantiating the canvas prefab, and Start reads them to filter the list,
 * create one tab per showable event and select a tab a frame later. SelectTab has eventView
 * generate the selected scene and records its close question. Close asks for confirmation when
 * that question is set; FinalClose sends cancel analytics for the selected tab, notifies the
 * network runner and destroys the canvas. An offer whose store product is not ready closes the
 * screen with an error panel.
 */
using Core;
using Core.Class.Heroes;
using Core.Class.Shop;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using SmartLocalization.Settings;
using SmartLocalization;
public class EventCanvas : MonoBehaviour
{
    [Header("Templates")]
    public GameObject eventTabGroup;
    public EventCanvasTab eventTab;
    public UI_Builder eventView;
    public GameObject eventMain;

    [Header("DEBUG")]
    public bool autoreloadActive = false;
    [Range(1, 60)]
    public float autoreloadTime = 1;

    [Header("Globales")]
    public static int tabSelectedID = 0;
    /// <summary>
    /// Close question of the scene currently shown. Close asks it while it is non-empty, and
    /// FinalClose clears it.
    /// </summary>
    public static string s_askConfirmClose;
    /// <summary>
    /// Tabs in creation order. tabID comes from a running counter, so a tab's index here equals its
    /// tabID.
    /// </summary>
    private List<EventCanvasTab> _tabInstances;

    //Parametros de apertura
    public static string[] s_openParams = null;

    /// <summary>
    /// Hides the tab template so only its clones appear. If the template or the view is missing, it
    /// only logs an error and returns.
    /// </summary>
    void Awake()
    {
        if (!eventTab || !eventView)
        {
            Debug.LogError("EventCanvas - " + this.name + "\nfaltan referencias. Asignar en el editor");
            return;
        }

        eventTab.gameObject.SetActive(false);
    }

    public void Start()
    {
        if (eventMain != null)
            eventMain.SetActive(false);

        // Running counter that becomes each new tab's tabID.
        int cuenta = 0;
        //Filtrar eventos para mostrar dependiendo de los parametros de la apertura

        EventList vEvents = App.getEvents();
        _tabInstances = new List<EventCanvasTab>();

        bool bOfferMode = false;
        bool bPackMode = false;

        if (s_openParams != null)
        {
            // gamePacks mode keeps only events whose name appears anywhere in the parameters, the
            // mode word included. For example, parameters gamePacks, packA, packB keep the events
            // named packA and packB.
            if (s_openParams.TryGetValue(0) == "gamePacks")
            {
                bPackMode = true;
                List<string> filter = new List<string>(s_openParams);
                tabSelectedID = 0;
                //1.- Filtrar la lista de eventos preparando la lista de eventos a mostrar
                EventList filterEvents = new EventList();
                for (int i = 0; i < vEvents.Count(); ++i)
                {
                    EventList.Item evento = vEvents.Get(i);
                    if (filter.Contains(evento.name))
                        filterEvents.Add(evento);
                }

                vEvents = filterEvents;

                if (vEvents.Count() == 1) //Si solo hay un evento no mostrar la barra con los tabs
                {
                    if (eventTabGroup != null) eventTabGroup.SetActive(false);
                }
            }

            // A filter:events entry in any position keeps only events whose showIcon is events or
            // event. It runs after the gamePacks filter, so both can narrow the same list.
            bool bFilterEvents = false;
            for (int i = 0; i < s_openParams.Length; ++i)
            {
                if (s_openParams.TryGetValue(i) == "filter:events")
                {
                    bFilterEvents = true;
                    break;
                }
            }

            if (bFilterEvents)
            {
                List<string> filter = new List<string>(s_openParams);
                tabSelectedID = 0;
                //1.- Filtrar la lista de eventos preparando la lista de eventos a mostrar
                EventList filterEvents = new EventList();

                for (int i = 0; i < vEvents.Count(); ++i)
                {
                    EventList.Item evento = vEvents.Get(i);
                    if (evento.showIcon == "events" || evento.showIcon == "event")
                        filterEvents.Add(evento);
                }

                vEvents = filterEvents;
            }

            // Offer modes replace the list with a single scene and hide the tab bar. offer loads
            // the scene from the second parameter; temporalOffer picks the existing event with
            // that name and closes the screen when none matches.
            if (s_openParams.TryGetValue(0) == "offer")
            {
                bOfferMode = true;
                tabSelectedID = 0;
                if (eventTabGroup != null) eventTabGroup.SetActive(false); //Si solo hay un evento no mostrar la barra con los tabs

                vEvents = new EventList();
                vEvents.Load(s_openParams.TryGetValue(1));
            }
            else if (s_openParams.TryGetValue(0) == "temporalOffer")
            {
                bOfferMode = true;
                tabSelectedID = 0;
                if (eventTabGroup != null) eventTabGroup.SetActive(false); //Si solo hay un evento no mostrar la barra con los tabs

                //Buscar el evento por su nombre
                bool found = false;
                string temporalOffer = s_openParams.TryGetValue(1);
                for (int i = 0; i < vEvents.Count(); ++i)
                {
                    var evt = vEvents.Get(i);
                    if (evt.name == temporalOffer)
                    {
                        vEvents = new EventList();
                        vEvents.LoadSingle(evt);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    Debug.LogWarning("Not found Offer. Closing...");
                    FinalClose();
                    return;
                }
            }
        }

        // Sorting happens before any tab is created, so tab IDs follow the sorted order.
        vEvents.Sort();

        int errorCount = 0;

        // The first pass creates tabs for events that are still running and unlocked for the
        // player's level. An event that sells a pack also needs both a store product and a shop
        // item. Missing store data closes the screen in offer modes; otherwise it only counts an
        // error and skips the event.
        for (int i = 0; i < vEvents.Count(); ++i)
        {
            string skuText = null;
            EventList.Item eventItem = vEvents.Get(i);

            long timeOut;
            // An event whose timeout is less than one second away is left for the second pass.
            if (eventItem.definition != null && eventItem.definition.TryGetTimeOut(out timeOut))
            {
                int seconds = App.getTime().SecondsTo(timeOut);

                if (seconds < 1)
                {
                    continue;
                }
            }

            // A hiddenUntilLevel of 0 or 1 never hides an event. A value of 5, for example, hides
            // it until the player reaches level 5.
            if (eventItem.definition != null && eventItem.definition.hiddenUntilLevel > 1)
            {
                int levelNeeded = eventItem.definition.hiddenUntilLevel;
                int playerLevel = App.getSaveGame().getPlayerLevel();

                if (playerLevel < levelNeeded)
                {
                    continue;
                }
            }

            string avsku = getAssociatedIAP_UID(eventItem);
            Shop.ShopItem shopItem = null;

            if (avsku != null)
            {
                Product p = App.getNetworkManager().getIAP().GetProduct(avsku);
                if (p == null)
                {
                    Debug.Log("NOT YET READY IAP-PRODUCT:" + avsku);
                    if (bOfferMode)
                    {
                        App.ShowModalPanel(
                            "Error",
                            App.T("iap_not_ready"),
                            ModalPanelManager.Avatar.COLONEL,
                            string.Empty
                            );
                        FinalClose();
                        return;
                    }

                    errorCount++;
                    continue;
                }

                shopItem = App.getShopDef().getIAPItem(avsku);
                if (shopItem == null)
                {
                    Debug.Log("NOT FOUND SHOP-PRODUCT:" + avsku);
                    if (bOfferMode)
                    {
                        App.ShowModalPanel(
                            "Error",
                            App.T("iap_not_ready"),
                            ModalPanelManager.Avatar.COLONEL,
                            string.Empty
                            );
                        FinalClose();
                        return;
                    }

                    errorCount++;
                    continue;
                }

                // A limited item gets a text stating its purchase limit per period. The tab label
                // later also shows the purchases made against that limit.
                if (shopItem.limits != null)
                {
                    int buyed = App.getSaveGame().getPurchaseList(avsku);
                    skuText = string.Format("Max.{0} {1} {2} {3}",
                        shopItem.limits.count, App.T("every"), shopItem.limits.time, App.T("days"),
                        buyed);
                }
            }

            // An inactive temporal offer, or a hidden or disabled event, is skipped only when the
            // list has more than one event, so a single requested scene always gets its tab.
            if (eventItem.isTemporalOffer && !App.getSaveGame().isTemporalOfferActive(eventItem.name))
            {
                if (vEvents.Count() > 1)
                {
                    continue;
                }
            }

            if (vEvents.Count() > 1 && (eventItem.hidden || !eventItem.enabled)) continue;

            Transform parent = eventTab.transform.parent;
            EventCanvasTab tab = Instantiate(eventTab);
            tab.gameObject.name = eventItem.name;
            tab.label.text = eventItem.header == null ? "!!MISSING LABEL\n" + eventItem.name : eventItem.header.getLanguage();
            if (skuText != null)
            {
                if (shopItem != null && shopItem.limits != null)
                {
                    int buyed = App.getSaveGame().getPurchaseList(avsku);
                    // Non-breaking spaces keep the count, for example 2 / 5, on one line inside
                    // the smaller text.
                    tab.label.text += string.Format(" <size=18>{0}\u00A0/\u00A0{1}</size>", buyed, shopItem.limits.count);
                }
                tab.limits.text = skuText;
                tab.limits.gameObject.SetActive(true);
            }
            tab.selected.SetActive(false);
            // Passing false keeps the template's local layout values instead of its world
            // position, so the clone lays out like the template under the same parent.
            tab.transform.SetParent(parent, false);
            tab.gameObject.SetActive(true);
            tab.tabID = cuenta++;
            tab.widgetScene = eventItem;
            _tabInstances.Add(tab);
        }

        // Closes only when every event in the list failed its store checks. With 3 events, 3
        // errors close the screen, while 2 errors leave the remaining tab.
        if (errorCount > 0 && errorCount == vEvents.Count())
        {
            App.ShowModalPanel(
                "Error",
                App.T("iap_not_ready"),
                ModalPanelManager.Avatar.COLONEL,
                string.Empty
                );
            FinalClose();
            return;
        }

        // The second pass appends tabs for events whose timeout has passed, unless the player's
        // level still hides them, so they come after all running events in tab order.
        for (int i = 0; i < vEvents.Count(); ++i)
        {
            string skuText = string.Empty;
            EventList.Item eventItem = vEvents.Get(i);

            long timeOut;

            bool addTab = false;
            if (eventItem.definition != null && eventItem.definition.TryGetTimeOut(out timeOut))
            {
                int seconds = App.getTime().SecondsTo(timeOut);

                if (seconds < 1)
                {
                    addTab = true;
                }
            }

            if (eventItem.definition != null && eventItem.definition.hiddenUntilLevel > 1)
            {
                int levelNeeded = eventItem.definition.hiddenUntilLevel;
                int playerLevel = App.getSaveGame().getPlayerLevel();

                if (playerLevel < levelNeeded)
                {
                    addTab = false;
                }
            }

            if (addTab)
            {
                Transform parent = eventTab.transform.parent;
                EventCanvasTab tab = Instantiate(eventTab);
                tab.gameObject.name = eventItem.name;
                tab.label.text = eventItem.header == null ? "!!MISSING LABEL\n" + eventItem.name : eventItem.header.getLanguage();
                if (skuText != null)
                {
                    tab.limits.text = skuText;
                    tab.limits.gameObject.SetActive(true);
                }
                tab.selected.SetActive(false);
                tab.transform.SetParent(parent, false);
                tab.gameObject.SetActive(true);
                tab.tabID = cuenta++;
                tab.widgetScene = eventItem;
                _tabInstances.Add(tab);
            }
        }


        // A tab parameter selects the tab whose object name, taken from the event name, equals the
        // second parameter. With no match, the previous selection stays.
        if (s_openParams != null && s_openParams.TryGetValue(0) == "tab")
        {
            String page = s_openParams.TryGetValue(1);
            for (int i = 0; i < _tabInstances.Count; ++i)
            {
                if (_tabInstances[i] != null)
                {
                    if (_tabInstances[i].name == page)
                    {
                        tabSelectedID = _tabInstances[i].tabID;
                        break;
                    }
                }
            }
        }

        if (eventMain != null) eventMain.SetActive(true);

        // Falls back to the first tab when the remembered ID is beyond the tabs created this time.
        if (tabSelectedID >= _tabInstances.Count) tabSelectedID = 0;

        StartCoroutine(iSelectTab(tabSelectedID, true));
    }

    /// <summary>
    /// Selects the tab one frame after Start and always forces the scene to generate, even when the
    /// ID matches the remembered one.
    /// </summary>
    IEnumerator iSelectTab(int tabSelectedID, bool v)
    {
        yield return null;
        SelectTab(tabSelectedID, true);
        yield break;
    }

    /// <summary>
    /// Tab click handler. It plays the select sound and switches without forcing, so clicking the
    /// already selected tab does nothing.
    /// </summary>
    public void SelectTab(EventCanvasTab aTab)
    {
        if (aTab == null)
            return;

        App.PlayUI(AudioCommon.ui_select_card);
        this.SelectTab(aTab.tabID, false);
    }

    /// <summary>
    /// Looks up the tab by index, then marks the one with that tabID and clears every other
    /// selection. If eventView cannot generate the scene, that tab is hidden and the loop stops.
    /// Analytics are sent only for user-driven switches, not forced ones.
    /// </summary>
    public void SelectTab(int id, bool forceUpdate)
    {
        if (id < 0 || id >= App.getEvents().Count())
            id = 0;

        if (!forceUpdate && id == tabSelectedID)
            return;

        EventCanvasTab tab = Util.TryGetValue(_tabInstances, id);
        if (tab == null)
            return;

        for (int i = 0; i < _tabInstances.Count; ++i)
        {
            EventCanvasTab t = _tabInstances[i];
            if (t == null)
                continue;

            if (t.tabID == id)
            {
                tabSelectedID = id;
                t.selected.SetActive(true);

                if (!eventView.Generate(t.widgetScene, true))
                {
                    t.gameObject.SetActive(false);
                    return;
                }

                s_askConfirmClose = t.widgetScene == null ? null : t.widgetScene.closeQuestion;

                if (!forceUpdate)
                    Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, t.widgetScene.name);
            }
            else
            {
                t.selected.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With a close question set, closing waits for the user: ok runs FinalClose, and no leaves the
    /// screen open.
    /// </summary>
    public void Close()
    {
        if (!string.IsNullOrEmpty(s_askConfirmClose))
        {
            App.ShowModalPanel(
                App.T("market"),
                App.T(s_askConfirmClose),
                App.T("ok"),
                delegate (){
                    FinalClose();
                },
                App.T("no"),
                null,
                ModalPanelManager.Avatar.COLONELERROR,
                "promoSkip",
                "cancel"
                );
            return;
        }

        FinalClose();
    }

    /// <summary>
    /// Cancel analytics go first, while the selected tab still exists. The static question is
    /// cleared so the next canvas opened does not inherit it.
    /// </summary>
    void FinalClose()
    {
        SendDeltaDNACancel();
        s_askConfirmClose = null;

        this.gameObject.SetActive(false);
        var runner = App.getNetworkManager().GetRunner();
        if (runner)
        {
            runner.OnAction("closeEvents");
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Reports a cancel for each tab whose selected marker is active. Any exception is swallowed,
    /// so closing always proceeds.
    /// </summary>
    void SendDeltaDNACancel()
    {
        try
        {
            if (_tabInstances != null)
                for (int i = 0; i < _tabInstances.Count; ++i)
                {
                    EventCanvasTab tab = _tabInstances[i];
                    if (tab.selected.activeInHierarchy)
                    {
                        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, tab.name);
                    }
                }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only one canvas exists at a time: an existing one is destroyed. The parameters are stored
    /// statically before instantiation so Start of the new canvas can read them.
    /// </summary>
    internal static void Open(string[] openParams = null)
    {
        GameObject o = EventCanvas.Find();
        if ((bool)o)
        {
            Destroy(o);
        }

        s_openParams = openParams;
        // INSTANT
        GameObject n = Instantiate(VResources.Load<GameObject>("UI/Canvas/EventCanvas"));
        n.name = "Runtime - EventCanvas";

        // Draws the canvas in front on the Modal sorting layer, two units from the main camera.
        var canvas = n.GetComponent<Canvas>();
        if ((bool)canvas)
        {
            canvas.worldCamera = Camera.main;
            canvas.planeDistance = 2f;
            canvas.sortingOrder = 100;
            canvas.sortingLayerName = "Modal";
        }

        n.SetActive(true);

        // gamePacks and temporalOffer report the second parameter as shown; temporalOffer reports
        // it as an automatic show.
        if (openParams != null && openParams.Length > 0)
        {
            if (openParams[0].CompareTo("gamePacks") == 0)
            {
                if (!string.IsNullOrEmpty(openParams[1]))
                    Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show, openParams[1]);
            }
            else if (openParams[0].CompareTo("temporalOffer") == 0)
            {
                if (!string.IsNullOrEmpty(openParams[1]))
                    Analytics.Send_GuiInteraction(Analytics.paramGuiAction.show_auto, openParams[1]);
            }
        }
    }

    /// <summary>
    /// Closes whatever canvas is open without asking the close question, but still sends cancel
    /// analytics.
    /// </summary>
    internal static void FindAndClose()
    {
        var canvasObj = GameObject.Find("Runtime - EventCanvas");
        if ((bool)canvasObj)
        {
            var modal = canvasObj.GetComponent<EventCanvas>();
            if ((bool)modal)
            {
                modal.SendDeltaDNACancel();
            }
            canvasObj.SetActive(false);
            Destroy(canvasObj);
        }
    }

    /// <summary>
    /// Finds the canvas by the runtime name that Open assigns, so every lookup depends on that
    /// name.
    /// </summary>
    internal static GameObject Find()
    {
        return GameObject.Find("Runtime - EventCanvas");
    }

    internal static EventCanvas FindEventCanvas()
    {
        var obj = EventCanvas.Find();
        if (obj != null)
            return obj.GetComponent<EventCanvas>();

        return null;
    }


    /// <summary>
    /// Returns the product ID of the first widget whose click list starts with buyPack and has a
    /// second entry. For example, click buyPack, gems_small returns gems_small. Returns null when
    /// no widget sells a pack.
    /// </summary>
    public static string getAssociatedIAP_UID(EventList.Item uiScene)
    {
        if (uiScene == null) return null;

        for (int i = 0; i < uiScene.widgets.Count; ++i)
        {
            UI_Widget w = uiScene.widgets[i];
            if (w != null && w.click != null && w.click.Count > 1)
            {
                string action = Util.TryGetValue(w.click, 0);
                string prod = Util.TryGetValue(w.click, 1);

                if (action == "buyPack")
                {
                    return prod;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns false only while the store has no products and the scene has a buyPack widget.
    /// Scenes that sell nothing are always ready.
    /// </summary>
    public bool isReadyToShow(EventList.Item uiScene)
    {
        if (App.getNetworkManager().getIAP().getProducts().Length < 1)
        {
            for (int i = 0; i < uiScene.widgets.Count; ++i)
            {
                UI_Widget w = uiScene.widgets[i];
                if (w != null && w.click != null && w.click.Count > 1)
                {
                    string action = Util.TryGetValue(w.click, 0);
                    string prod = Util.TryGetValue(w.click, 1);

                    if (action == "buyPack")
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }
}
