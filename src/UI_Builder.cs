/*
 * Builds a UI scene at runtime from a scene description, given either as a JSON string or as an
 * already deserialized EventList.Item. It creates one panel prefab under rootPanel, then walks the
 * scene's widgets in order. For each widget it instantiates a prefab chosen by type, fills in a
 * default size when the widget has none, and does type-specific setup such as loading a 3D hero or
 * filling a reward list. Each created item then goes through shared setup: Init, image, debug
 * mode, click, text and alignment. The build returns false when the scene is null or a text cannot
 * be set, and true otherwise.
 */
using Core;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_Builder : MonoBehaviour
{
    /// <summary>
    /// Parent for generated panels; each build attaches its new panel under this renderer's
    /// transform.
    /// </summary>
    public CanvasRenderer rootPanel;
    /// <summary>
    /// Holds the scene last parsed by the JSON overload; the overload that takes an item does not
    /// write this field.
    /// </summary>
    public EventList.Item uiScene;

    public bool Generate(string json, bool cleanBuild)
    {
        // If deserializing yields null, the overload below logs a warning and returns false.
        uiScene = Util.JSON_Deserialize<EventList.Item>(json);
        return Generate(uiScene, cleanBuild);
    }

    /// <summary>
    /// The parameter hides the uiScene field, so every uiScene reference in this method means the
    /// argument.
    /// </summary>
    public bool Generate(EventList.Item uiScene, bool cleanBuild)
    {
        // Clearing happens before the null check, so a clean build with a null scene still removes
        // the existing children.
        if (cleanBuild)
            Util.DeleteChilds(transform);

        if (uiScene == null)
        {
            Debug.LogWarning("Unable to generate UI Scene");
            return false;
        }

        // Looks for a child of this object that has the scene's name and destroys it. Unity's
        // Destroy takes effect at the end of the frame, so the old object still exists while the
        // new one is built.
        Transform t = transform.Find(uiScene.name);
        if (t)
        {
            GameObject.Destroy(t.gameObject);
        }

        GameObject panel = (GameObject)GameObject.Instantiate(Resources.Load("UI/Builder/Panel"));
        panel.name = uiScene.name;
        // Passing false keeps the prefab's local layout instead of preserving its world position
        // under the new parent.
        panel.transform.SetParent(rootPanel.transform, false);

        // Each widget gets a prefab by type; a type without a case leaves item null, and that
        // widget is skipped below.
        for (int i = 0; i < uiScene.widgets.Count; i++)
        {
            UI_Widget widget = uiScene.widgets[i];
            UI_BuilderItem item = null;

            switch (widget.type)
            {
                case UI_WidgetType.image:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/Image"));
                    // Default sizes are written back into the widget object itself, so the scene
                    // data keeps them after the build.
                    if (widget.size == null) { widget.size = new UI_Size(-1, 0, 626, 520); }
                    break;
                case UI_WidgetType.label:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/Label"));
                    if (widget.size == null) { widget.size = new UI_Size(-294, -250, 556, 500); }
                    break;
                case UI_WidgetType.labelClosed:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/LabelClosed"));
                    if (widget.size == null) { widget.size = new UI_Size(0, 210, 600, 80); }
                    break;
                case UI_WidgetType.labelHeader:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/LabelHeader"));
                    if (widget.size == null) { widget.size = new UI_Size(-294, -250, 556, 500); }
                    break;

                case UI_WidgetType.labelHeader2:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/LabelHeader2"));
                    if (widget.size == null) { widget.size = new UI_Size(-294, -250, 556, 500); }
                    break;

                case UI_WidgetType.labelHeader3:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/LabelHeader3"));
                    if (widget.size == null) { widget.size = new UI_Size(-294, -250, 556, 500); }
                    break;

                case UI_WidgetType.button:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/Button"));
                    if (widget.size == null) { widget.size = new UI_Size(-40, 250, 80, 60); }
                    break;
                case UI_WidgetType.buttonOffer:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/ButtonOffer"));
                    if (widget.size == null) { widget.size = new UI_Size(-40, 250, 80, 60); }
                    break;
                case UI_WidgetType.buttonLockedIAP:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/ButtonLockedIAP"));
                    if (widget.size == null) { widget.size = new UI_Size(-120, 256, 280, 76); }
                    break;
                case UI_WidgetType.timeLabel:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/TimeLabel"));
                    if (widget.size == null) { widget.size = new UI_Size(-260, 190, 300, 160); }
                    break;
                case UI_WidgetType.dayProgress:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/DayProgress"));
                    if (widget.size == null) { widget.size = new UI_Size(-300, -86, 380, 60); }
                    break;
                case UI_WidgetType.showcaseEvent:
                    // This is the only type given no default size, so a missing size reaches Init
                    // as null.
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/showcaseEvent"));
                    break;
                case UI_WidgetType.labelRibbon:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/LabelRibbon"));
                    if (widget.size == null) { widget.size = new UI_Size(190, -176, 220, 55); }
                    break;
                case UI_WidgetType.panel9s:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/Panel9S"));
                    if (widget.size == null) { widget.size = new UI_Size(16, 16, 220, 100); }
                    break;

                case UI_WidgetType.labelIcon:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/LabelIcon"));
                    if (widget.size == null) { widget.size = new UI_Size(-294, -250, 556, 500); }
                    break;

                case UI_WidgetType.characterOffer:
                    try
                    {
                        item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/characterOffer"));
                        if (widget.size == null) { widget.size = new UI_Size(0, 0, 512, 512); }

                        CharacterOfferInfo col = item.GetComponent<CharacterOfferInfo>();
                        // A hero offer needs a first reward keyed "hero"; otherwise the item is
                        // destroyed and the widget is skipped.
                        if (col != null && widget.rewards != null && widget.rewards[0].key == "hero")
                        {
                            RewardItem reward = widget.rewards[0];
                            col.Init(reward);

                            Vector3 posO = Vector3.zero;
                            Vector3 rolO = Vector3.zero;
                            Vector3 sclO = Vector3.one;

                            // Exactly seven values are read as position x,y,z, rotation x,y,z and
                            // one uniform scale. For example, [0,1,2,0,90,0,1.5] gives position
                            // (0,1,2), rotation (0,90,0) and scale (1.5,1.5,1.5). Any other count
                            // keeps the identity defaults.
                            if (widget.xform != null && widget.xform.Count == 7)
                            {
                                posO = new Vector3(widget.xform[0], widget.xform[1], widget.xform[2]);
                                rolO = new Vector3(widget.xform[3], widget.xform[4], widget.xform[5]);
                                sclO = new Vector3(widget.xform[6], widget.xform[6], widget.xform[6]);
                            }

                            item.LoadHero3D(posO, rolO, sclO, reward);
                        }
                        else
                        {
                            // The continue skips the shared setup below for this widget.
                            GameObject.Destroy(item);

                            Debug.LogWarning("INVALID CHARACTER-OFFER HERO (check rewards)");
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        // The exception is swallowed, so if the item was already created before
                        // the throw, it still goes through the shared setup.
                        Debug.LogError("INVALID HERO OFFER:" + widget.name);
                    }
                    break;

                case UI_WidgetType.rewardList:
                    item = (UI_BuilderItem)GameObject.Instantiate(VResources.Load<UI_BuilderItem>("UI/Builder/RewardList"));
                    // The template stays hidden and serves only as the source for clones placed
                    // beside it under the same parent.
                    item.myListTemplate.SetActive(false);
                    Transform listParent = item.myListTemplate.transform.parent;
                    if (widget.rewards != null)
                    {
                        for (int r = 0; r < widget.rewards.Count; r++)
                        {
                            RewardItem reward = widget.rewards[r];

                            GameObject rI = (GameObject)GameObject.Instantiate(item.myListTemplate);
                            rI.transform.SetParent(listParent, false);
                            rI.SetActive(true);

                            OfferRewardItem rItem = rI.GetComponent<OfferRewardItem>();
                            rItem.SetReward(reward);
                            // Only even rows show a background, which alternates the shading: rows
                            // 0 and 2 are shaded and row 1 is plain.
                            rItem.background.enabled = (r & 1) == 0;
                        }
                    }

                    break;
            }

            if (item == null) { continue; }

            // Init receives the panel as parent, plus the scene name and definition. A false
            // result destroys the item and skips the widget without failing the build.
            if (!item.Init(widget.type, widget.name, panel.transform, widget.size, uiScene.name, uiScene.definition))
            {
                GameObject.Destroy(item);
                continue;
            }

            item.LoadImage(widget.file, widget.iconSize);
            item.SetDebugMode(uiScene.debug);

            //LOCKED IAP -- hide me while the item is still purchasable
            if (widget.type == UI_WidgetType.buttonLockedIAP)
            {
                // Only a scene with an associated IAP, and a shop item that has limits, can hide
                // the button. With limits.count 1, zero purchases hide it and one purchase shows
                // it.
                string iapUID = EventCanvas.getAssociatedIAP_UID(uiScene);
                if (iapUID != null)
                {
                    Core.Class.Shop.Shop.ShopItem shopDef = App.getShopDef().getIAPItem(iapUID);
                    if (shopDef != null && shopDef.limits != null)
                    {
                        int purchCount = App.getSaveGame().getPurchaseList(iapUID);
                        if (purchCount < shopDef.limits.count)
                        {
                            // The continue leaves click, text and alignment unset for the hidden
                            // button.
                            item.gameObject.SetActive(false); continue;
                        }
                    }
                }
            }

            item.SetClick(widget.click);


            // When a level-gated text exists, the scene definition's requireLevel picks the text:
            // requireLevel 5 with player level 3 shows textRequire, while player level 5 shows
            // text. The SetText result is not checked on this path.
            if (widget.textRequire != null)
            {
                int playerLevel = App.getSaveGame().getPlayerLevel();
                if (uiScene.definition.requireLevel > playerLevel)
                {
                    item.SetText(widget.textRequire);
                }
                else
                {
                    item.SetText(widget.text);
                }
            }
            else
            {
                bool result = false;
                // While the item reports it has not started, textBeforeStart is shown if present;
                // otherwise the text is blanked.
                bool waitingResult = item.isWaitingToStart();

                if (widget.textBeforeStart != null && waitingResult != false)
                {
                    result = item.SetText(widget.textBeforeStart);
                }
                else if (waitingResult != false)
                {
                    result = item.SetText(string.Empty);
                }
                else
                {
                    result = item.SetText(widget.text);
                }

                if (!result)
                {
                    // A failed SetText clears this object's children and stops the build, so
                    // widgets after this one are never created.
                    Util.DeleteChilds(transform);
                    return false;
                }
            }

            item.SetAlign(widget.align);
        }

        // Force the canvases to update so the new arrangement is laid out
        Canvas.ForceUpdateCanvases();
        // Reaching here means each widget was either built or skipped without a text failure.
        return true;
    }
}
