/*
 * Runs the nanobot (rune) screen for one hero at a time. InitSetup builds one inventory item per
 * saved rune, and UpdateInfo fills the hero header, the equipped slots, the set-bonus text and the
 * inventory filter. Clicking a slot runs CurrentNanobot and clicking an inventory item runs
 * SelectedNanobot; lastCurrent and lastSelected hold those two picks, and the equip, unequip, sell
 * and upgrade actions read them. Equip, unequip and sell send a network query and do not change
 * local state. SyncUI takes the server's reward list, adds or removes inventory items, and then
 * redraws through UpdateInfo.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuneManager : MonoBehaviour
{
    [Header("Sounds")]
    public AudioClip selectRuneClip;
    public AudioClip equipRuneClip;
    public Text currentNanobots;
    public Text maxNanobots;

    public Image heroIcon;
    public Text heroLvl;
    public GameObject heroStars;
    public Image heroSubstance;
    public GameObject heroMax;
    public Text setEffects;
    public GameObject leftArrow;
    public GameObject rightArrow;

    public NanobotItem[] nanobotsEquipped;
    public NanobotInfo currentNanobot;
    public NanobotInfo selectedNanobot;

    public Transform nanoContent;
    public GameObject template;

    public Image filterButtomImg;
    public Text filterButton;
    public GameObject noRunes;
    public GameObject runeScroll;

    public GameObject runePanel;
    public RuneUpgradeManager runeUpgrade;

    private GameObject _prefab;
    /// <summary>
    /// Number of completed set bonuses shown last time. -1 means there is no earlier count, so the
    /// first display of a hero never counts as a gain.
    /// </summary>
    private int setBonusEffects = -1;
    private Sprite _evolvedStar;
    private string heroUID;

    private System.Collections.Generic.Dictionary<string, Assets.Core.Class.SaveGame.SavedRuneInfo> savedRunes;
    /// <summary>
    /// Inventory items keyed by rune uid. It is filled by InitSetup and SyncUI, and emptied by
    /// CloseRunePanel.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, NanobotItem> mNanoDictionary;

    /// <summary>
    /// The focused equipped slot and the focused inventory item. Each one keeps its highlight and
    /// "Focused" animator flag until it is replaced or reset.
    /// </summary>
    private NanobotItem lastCurrent = null;
    private NanobotItem lastSelected = null;
    /// <summary>
    /// Sorted hero uids. MoveTo steps through this list and ArrowsHandler bounds it.
    /// </summary>
    private System.Collections.Generic.List<string> heroCollection;

    private int indexSelected;
    /// <summary>
    /// Current inventory filter. -1 shows all runes, and 0 to 5 show only runes whose p equals that
    /// value.
    /// </summary>
    private int filterPos;

    /// <summary>
    /// Loads the star prefab and the evolved-star sprite once. It then hides the template and the
    /// whole panel until UpdateInfo activates them.
    /// </summary>
    public void Awake()
    {
        string prefabStarPath = "UI/Windows/Characters/CharacterStar";
        this._prefab = VResources.Load<GameObject>(prefabStarPath);
        this._evolvedStar = VResources.Load<Sprite>("UI/EvolvedStar");

        mNanoDictionary = new System.Collections.Generic.Dictionary<string, NanobotItem>();
        heroCollection = new System.Collections.Generic.List<string>();

        template.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Must run before UpdateInfo, which depends on heroCollection and mNanoDictionary.
    /// Dictionary.Add throws on a uid already present, so a second call needs CloseRunePanel first.
    /// </summary>
    public void InitSetup()
    {
        heroCollection = Core.App.getSaveGame().getSortNanoHeroes();
        savedRunes = Core.App.getSaveGame().getSortedRunes();

        if (savedRunes != null)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, Assets.Core.Class.SaveGame.SavedRuneInfo> item in savedRunes)
            {
                Assets.Core.Class.SaveGame.SavedRuneInfo itemInfo = item.Value;
                // Stores the dictionary key on the info so that equip and sell requests can send
                // it as runeUID.
                itemInfo.uid = item.Key;

                GameObject runeGO = Instantiate(template) as GameObject;
                runeGO.SetActive(true);
                NanobotItem nanobot = runeGO.GetComponent<NanobotItem>();
                nanobot.transform.SetParent(nanoContent, false);
                nanobot.Init(itemInfo, true);
                // nanobot is a fresh local on each pass, so each listener selects its own item.
                nanobot.button.onClick.AddListener(delegate { SelectedNanobot(nanobot); });
                mNanoDictionary.Add(item.Key, nanobot);
            }
        }
        // Only the limit is set here. The current count is written by UpdateInfo.
        maxNanobots.text = Core.App.getGameConfigData().runes.maxRunes.ToString();
    }

    /// <summary>
    /// Redraws the panel for hero uid. runePos picks the equipped slot to focus, and -1 focuses
    /// none. When doFilter is false, the inventory shows all runes instead of the runePos type.
    /// </summary>
    public void UpdateInfo(string uid, int runePos = -1, bool doFilter = true)
    {
        gameObject.SetActive(true);
        heroUID = uid;
        Assets.Core.Class.SaveGame.SavedRuneInfo runeInfo = null;
        Core.Class.SaveGame.SavedHeroInfo sHeroInfo = Core.App.getSaveGame().getSavedHeroInfo(uid);
        Core.Class.Heroes.HeroBasicInfo heroInfo = new Core.Class.Heroes.HeroBasicInfo();

        // If the hero info cannot be built, the panel has already been activated but nothing in it
        // is refreshed.
        if (!heroInfo.Create(sHeroInfo))
        {
            return;
        }

        heroIcon.sprite = Core.Util.getHeroSprite(heroInfo);
        heroLvl.text = heroInfo.level.ToString();
        Core.Util.SetSubstancePanel(heroInfo.key, ref heroSubstance);
        SetTier(heroInfo.tier, heroInfo.evolve);

        if (heroInfo != null && heroMax != null)
        {
            heroMax.SetActive(heroInfo.isMaxLevel());
        }

        // Slot listeners are removed here before the loop adds new ones. Without this, each redraw
        // would stack another CurrentNanobot call on every slot.
        ResetNanobots();

        if (lastCurrent != null)
        {
            lastCurrent.highlight.SetActive(false);
            lastCurrent.animator.SetBool("Focused", false);
            lastCurrent = null;
        }
        if (lastSelected != null)
        {
            lastSelected.highlight.SetActive(false);
            lastSelected.animator.SetBool("Focused", false);
            lastSelected = null;
        }

        for (int p = 0; p < nanobotsEquipped.Length; p++)
        {
            NanobotItem nanoItem = nanobotsEquipped[p];
            nanoItem.pos = p;
            Assets.Core.Class.SaveGame.SavedRuneInfo rune = null;

            if (sHeroInfo.runes != null)
            {
                rune = Core.Util.TryGetValue(sHeroInfo.runes, p);
            }

            if (rune != null)
            {
                // Records the slot index on the rune. SelectedNanobot and EquipRune later use p as
                // an index into nanobotsEquipped.
                rune.p = p;
            }

            nanoItem.Init(rune);
            // Only the requested slot becomes lastCurrent. Its rune also fills the currentNanobot
            // detail view.
            if (p == runePos)
            {
                runeInfo = rune;
                nanoItem.highlight.SetActive(true);
                nanoItem.animator.SetBool("Focused", true);
                lastCurrent = nanoItem;
            }
            nanoItem.button.onClick.AddListener(delegate { CurrentNanobot(nanoItem); });
        }
        SetBonusEffects(sHeroInfo.runes);
        currentNanobot.Init(runeInfo);
        selectedNanobot.Init(null);

        indexSelected = heroCollection.IndexOf(heroUID);
        ArrowsHandler();
        // Passes -1 when doFilter is false. For example, SyncUI redraws with the full inventory
        // visible rather than the type of the focused slot.
        DoFilterRunes(doFilter ? runePos : -1);

        // Counts unequipped runes only, read from the savedRunes snapshot. SyncUI refreshes that
        // snapshot before it calls here.
        currentNanobots.text = savedRunes == null ? "0" : savedRunes.Count.ToString();

        // The tutorial message is not shown while the NanoChipConfirm step is in progress.
        if (!Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipConfirm))
        {
            Core.App.getTutorialManager().showMsg();
        }
    }

    /// <summary>
    /// Writes the set-bonus lines and counts the bonuses that are complete. A null array or empty
    /// slots are skipped. If no set is complete, a single "none" line is added.
    /// </summary>
    private void SetBonusEffects(Assets.Core.Class.SaveGame.SavedRuneInfo[] runes)
    {
        bool isNone = true;
        setEffects.text = Core.App.T("runeSetBonus");

        if (runes == null)
        {
            setEffects.text += "\n" + Core.App.T("runeNoneEffect");
            return;
        }

        System.Collections.Generic.Dictionary<string, int> dictSet = new System.Collections.Generic.Dictionary<string, int>();

        foreach (Assets.Core.Class.SaveGame.SavedRuneInfo info in runes)
        {
            if (info == null)
            {
                continue;
            }

            // Counts the equipped runes per set key s.
            if (dictSet.ContainsKey(info.s))
            {
                dictSet[info.s] = dictSet[info.s] + 1;
            }
            else
            {
                dictSet.Add(info.s, 1);
            }
        }

        Core.Class.GameConfig.Runes gConfigRunes = Core.App.getGameConfigData().runes;
        int count = 0;

        foreach (System.Collections.Generic.KeyValuePair<string, int> item in dictSet)
        {
            // A bonus applies once per full group of pieces. For example, 5 runes of a set needing
            // 2 pieces with a set effect of 8 give mult 5/2 = 2, so the line reads +16 %.
            int pieces = gConfigRunes.getSetPieces(item.Key);
            if (item.Value >= pieces)
            {
                isNone = false;
                int mult = item.Value / pieces;
                int effect = mult * gConfigRunes.getSetEffect(item.Key);

                string keyset = item.Key;

                // The short keys ctr and ctd become the names used for the translation lookup.
                // Those two stat lines are then drawn in a smaller font.
                if (keyset.CompareTo("ctr") == 0)
                {
                    keyset = "critRate";
                }
                if (keyset.CompareTo("ctd") == 0)
                {
                    keyset = "critDmg";
                }

                if (keyset.CompareTo("critRate") == 0 || keyset.CompareTo("critDmg") == 0)
                {
                    setEffects.text += string.Format("\n<size=13><color=#00dd00>+ {0} % {1}</color></size>", effect, Core.App.T(keyset + "Short"));
                }
                else
                {
                    setEffects.text += string.Format("\n<color=#00dd00>+ {0} % {1}</color>", effect, Core.App.T(keyset + "Short"));
                }

                count++;
            }
        }

        if (isNone)
        {
            setEffects.text += "\n" + Core.App.T("runeNoneEffect");
        }

        // The rune set quest event fires only when the bonus count grows for the hero already on
        // screen. This is because MoveTo and CloseRunePanel reset the count to -1.
        if (setBonusEffects != -1 && count > setBonusEffects)
        {
            Core.App.getQuests().OnEvent("rune", "set", 1);
        }

        setBonusEffects = count;
    }
    /// <summary>
    /// Focuses an equipped slot after the tutorial allows it. This also clears the inventory
    /// selection. When doFilter is false, the sound and the inventory filter are skipped, as
    /// happens when SelectedNanobot calls here.
    /// </summary>
    private void CurrentNanobot(NanobotItem item, bool doFilter = true)
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.CharacterRune, item.gameObject))
        {
            return;
        }
        if (doFilter)
        {
            Core.App.PlaySound(selectRuneClip);
        }

        // Clicking the slot that is already focused changes nothing.
        if (item != lastCurrent)
        {
            if (lastCurrent)
            {
                lastCurrent.highlight.SetActive(false);
                lastCurrent.animator.SetBool("Focused", false);
            }

            item.highlight.SetActive(true);
            item.animator.SetBool("Focused", true);
            currentNanobot.Init(item.runeInfo);
            selectedNanobot.Init(null);

            lastCurrent = item;

            // Filters the inventory to the rune type of this slot, so only runes that fit it stay
            // visible.
            if (item.pos != -1)
            {
                if (doFilter)
                {
                    DoFilterRunes(item.pos);
                }
            }

            if (lastSelected != null)
            {
                lastSelected.highlight.SetActive(false);
                lastSelected.animator.SetBool("Focused", false);
                lastSelected = null;
            }
        }
    }

    /// <summary>
    /// Focuses an inventory item. It first focuses the equipped slot of the same type, found
    /// through runeInfo.p, so the current and selected views show matching runes.
    /// </summary>
    private void SelectedNanobot(NanobotItem item)
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.SelectRune, item.gameObject))
        {
            return;
        }

        Core.App.PlaySound(selectRuneClip);

        if (item != lastSelected)
        {
            if (item.runeInfo != null)
            {
                // This must come before lastSelected is set. CurrentNanobot clears lastSelected
                // and the selected view, so the steps below then set them to the new item.
                CurrentNanobot(nanobotsEquipped[item.runeInfo.p], false);
            }

            if (lastSelected)
            {
                lastSelected.highlight.SetActive(false);
                lastSelected.animator.SetBool("Focused", false);
            }

            item.highlight.SetActive(true);
            item.animator.SetBool("Focused", true);
            selectedNanobot.Init(item.runeInfo);

            lastSelected = item;
        }
    }

    /// <summary>
    /// The filter button cycles -1, 0, 1 … 5 and then back to -1. For example, 5 becomes 6, which
    /// wraps to -1 and shows all runes.
    /// </summary>
    public void FilterRunes()
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.FilterRune, null))
        {
            return;
        }

        Core.App.PlayUI(Core.AudioCommon.ui_generic_click);
        filterPos++;
        if (filterPos > 5)
        {
            filterPos = -1;
        }

        DoFilterRunes(filterPos);
    }

    /// <summary>
    /// Shows only the inventory items whose p matches pos, or all of them for -1, and then updates
    /// the button label and icon to match. If nothing is visible, the no-runes panel replaces the
    /// scroll view.
    /// </summary>
    void DoFilterRunes(int pos)
    {
        bool empty = true;

        // With no runes, the filter falls back to "all". The loop does not run, so empty stays
        // true.
        if (mNanoDictionary.Count == 0)
        {
            pos = -1;
        }

        foreach (NanobotItem item in mNanoDictionary.Values)
        {
            if (pos == -1)
            {
                item.gameObject.SetActive(true);
                empty = false;
            }
            else
            {
                item.gameObject.SetActive(item.runeInfo.p == pos);
                if (item.runeInfo.p == pos)
                {
                    empty = false;
                }
            }
        }

        filterPos = pos;
        if (pos == -1)
        {
            filterButton.text = Core.App.T("all");
            filterButtomImg.sprite = VResources.Load<Sprite>("Items/rune/runeSet");
        }
        else
        {
            // Labels are shown one-based. For example, pos 2 reads "type 3" and loads icon
            // 2_NORMAL.
            filterButton.text = Core.App.T("type") + " " + (pos + 1).ToString();
            filterButtomImg.sprite = VResources.Load<Sprite>(string.Format("Items/rune/{0}_NORMAL", pos));
        }

        noRunes.SetActive(empty);
        runeScroll.SetActive(!empty);
    }

    /// <summary>
    /// Opens the upgrade panel for the focused slot ("current") or the focused inventory item
    /// ("selected"). The hero uid is passed only for an equipped rune, and is an empty string
    /// otherwise.
    /// </summary>
    public void UpgradeRune(string key)
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.RuneUpgrade, null))
        {
            return;
        }

        Assets.Core.Class.SaveGame.SavedRuneInfo runeInfo = null;
        string uid = string.Empty;

        if (key.CompareTo("current") == 0)
        {
            runeInfo = lastCurrent.runeInfo;
            uid = heroUID;
        }
        else if (key.CompareTo("selected") == 0)
        {
            runeInfo = lastSelected.runeInfo;
        }

        Core.Class.GameConfig.Runes runes = Core.App.getGameConfigData().runes;

        if (runes == null)
        {
            return;
        }

        // A rune at or above the configured max level gets an error dialog instead of the upgrade
        // panel.
        if (runeInfo != null && runeInfo.l >= runes.maxLevel)
        {
            Core.App.ShowModalPanel(Core.App.T("nanoBots"), Core.App.T("runeMaxLvlUpgrade"), Core.ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        Core.App.PlaySound(Core.AudioCommon.ui_appear_panel);
        runePanel.SetActive(false);
        runeUpgrade.gameObject.SetActive(true);
        runeUpgrade.UpdateInfo(runeInfo, uid);

        Analytics.Send_Navigation(Analytics.paramScreen.nanochips_empower, string.Empty);
    }

    /// <summary>
    /// Asks the server to equip lastSelected on the current hero. If the slot of that type is
    /// already filled, a confirmation dialog calls back with checkConditions false, which skips the
    /// tutorial gate and this check.
    /// </summary>
    public void EquipRune(bool checkConditions = true)
    {
        if (checkConditions)
        {
            if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.RuneEquip, null))
            {
                return;
            }

            if (nanobotsEquipped[lastSelected.runeInfo.p] != null && nanobotsEquipped[lastSelected.runeInfo.p].runeInfo != null)
            {
                Core.App.ShowModalPanel(Core.App.T("nanoBots"), Core.App.T("runeEquipped"), Core.App.T("ok"), delegate { EquipRune(false); }, Core.App.T("cancel"), null, Core.ModalPanelManager.Avatar.COLONEL);
                return;
            }

            Core.App.PlayUI(equipRuneClip);
        }
        else
        {
            Core.App.PlayUI(equipRuneClip);
        }

        // The tutorial flag is sent as 1 or 0.
        int tutorial = Core.App.getTutorialManager().isActive() ? 1 : 0;
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add("command", "equip");
        data.Add("tutorial", tutorial);

        if (lastSelected.runeInfo != null)
        {
            data.Add("runeUID", lastSelected.runeInfo.uid);
        }

        data.Add("heroUID", heroUID);

        Core.App.getNetworkManager().queryEvent("RuneManager", data, "equipRune");

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "equipRune");
    }

    /// <summary>
    /// Asks the server to unequip the rune in lastCurrent. The first call shows the cost dialog,
    /// and its Yes button calls back with checkGold true, which passes the tutorial gate and the
    /// slot-limit check again.
    /// </summary>
    public void UnEquipRune(bool checkGold = false)
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.RuneUnEquip, null))
        {
            return;
        }

        Core.Class.GameConfig.Runes runes = Core.App.getGameConfigData().runes;

        // The unequipped rune returns to inventory, so a full inventory blocks the request.
        if (runes != null && Core.App.getSaveGame().getRunes().Count >= runes.maxRunes)
        {
            Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("runeSlotsLimitReached"), Core.ModalPanelManager.Avatar.COLONELERROR);
            return;
        }

        // The removal cost depends on the rune's t value.
        int removeCost = Core.App.getGameConfigData().runes.getRemoveCost(lastCurrent.runeInfo.t);

        if (!checkGold)
        {
            Core.App.ShowModalPanel(Core.App.T("nanoBots"), Core.App.T("runesUnEquip").Replace("{cost}", removeCost.ToString("N0", Core.App.getCultureInfo())), Core.App.T("yes"), delegate { UnEquipRune(true); }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONEL);
            return;
        }

        // Without enough gold, the dialog offers the gold shop instead of sending the request.
        if (removeCost > Core.App.getSaveGame().getGold())
        {
            Core.App.ShowModalPanel(Core.App.T("error"), Core.App.T("rechargeGold"), Core.App.T("ok"), delegate { ShopManager.Open("gold_recharge"); }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONELERROR, "gold", string.Empty);
            return;
        }

        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add("command", "unequip");

        if (lastCurrent.runeInfo != null)
        {
            data.Add("runeUID", lastCurrent.runeInfo.uid);
        }

        data.Add("heroUID", heroUID);

        Core.App.getNetworkManager().queryEvent("RuneManager", data, "unequipRune");

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "unequipRune");
    }

    /// <summary>
    /// Asks the server to sell lastSelected. The first call shows the price, and Yes calls back
    /// with checkConditions false. The tutorial gate runs on both calls.
    /// </summary>
    public void SellRune(bool checkConditions = true)
    {
        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.RuneSell, null))
        {
            return;
        }

        if (checkConditions)
        {
            int sellPrice = Core.App.getGameConfigData().runes.getSellCoins(lastSelected.runeInfo.t);
            Core.App.ShowModalPanel(Core.App.T("nanoBots"), Core.App.T("runesSell").Replace("{price}", sellPrice.ToString("N0", Core.App.getCultureInfo())), Core.App.T("yes"), delegate { SellRune(false); }, Core.App.T("no"), null, Core.ModalPanelManager.Avatar.COLONEL);
            return;
        }

        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add("command", "sell");

        if (lastSelected.runeInfo != null)
        {
            data.Add("runeUID", lastSelected.runeInfo.uid);
        }

        Core.App.getNetworkManager().queryEvent("RuneManager", data, "sellRune");

        Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "sellRune");
    }

    /// <summary>
    /// Applies the server's rune changes to the inventory and then redraws. The slot of a newly
    /// equipped rune is remembered so UpdateInfo can focus it.
    /// </summary>
    public void SyncUI(Core.ServerRewards sRewards)
    {
        int currentPos = -1;

        foreach (Core.RewardItem info in sRewards.rewards)
        {
            if (info.key.CompareTo("rune") == 0)
            {
                if (!string.IsNullOrEmpty(info.sub) && info.sub.CompareTo("equip") == 0)
                {
                    // Quantity 1 means the rune left the inventory by being equipped. Its item is
                    // destroyed, and its p becomes the slot to focus.
                    if (info.quantity == 1)
                    {
                        NanobotItem nanobot;
                        mNanoDictionary.TryGetValue(info.uid, out nanobot);

                        if (nanobot)
                        {
                            currentPos = nanobot.runeInfo.p;                            
                            mNanoDictionary.Remove(info.uid);
                            Destroy(nanobot.gameObject);
                        }

                        if (Core.App.getTutorialManager().TutorialStepInProgress(TutorialManager.MainSteps.NanoChipEquip))
                        {
                            Core.App.getTutorialManager().SetStatus(TutorialManager.MainSteps.NanoChipImprove, completeStep: true);
                            Core.App.getTutorialManager().showMsg();
                        }
                    }
                    else if (info.quantity == -1)
                    {
                        // Quantity -1 means the rune returned to the inventory. A new item is
                        // built from the save data and placed at its sort index shifted by one.
                        Assets.Core.Class.SaveGame.SavedRuneInfo newRune = Core.App.getSaveGame().getRune(info.uid);
                        if (newRune != null)
                        {
                            GameObject runeGO = Instantiate(template) as GameObject;
                            runeGO.SetActive(true);
                            NanobotItem nanobot = runeGO.GetComponent<NanobotItem>();
                            nanobot.transform.SetParent(nanoContent, false);
                            int sIndex = Core.App.getSaveGame().getSortRuneIndex(info.uid);
                            if (sIndex != -1)
                            {
                                nanobot.transform.SetSiblingIndex(sIndex + 1);
                            }
                            nanobot.Init(newRune, true);
                            nanobot.button.onClick.AddListener(delegate { SelectedNanobot(nanobot); });
                            mNanoDictionary.Add(info.uid, nanobot);
                        }
                    }
                }
                else
                {
                    // Any upgrade reward hands the whole reward list to the upgrade panel and
                    // stops this loop.
                    if (!string.IsNullOrEmpty(info.sub) && info.sub.StartsWith("upgrade"))
                    {
                        runeUpgrade.SyncUI(sRewards);
                        break;
                    }

                    // Other rune rewards with quantity -1 remove that rune's inventory item.
                    if (!string.IsNullOrEmpty(info.uid) && info.quantity == -1)
                    {
                        NanobotItem nanobot;
                        mNanoDictionary.TryGetValue(info.uid, out nanobot);

                        if (nanobot)
                        {
                            mNanoDictionary.Remove(info.uid);
                            Destroy(nanobot.gameObject);
                        }
                    }
                }
            }
        }

        // Refreshes the snapshot that UpdateInfo uses for the rune count.
        savedRunes = Core.App.getSaveGame().getSortedRunes();

        UpdateInfo(heroUID, currentPos, false);
    }

    public void RuneManagerFailed()
    {
        runeUpgrade.UpgradeFailed();
    }

    /// <summary>
    /// Switches to the hero direction steps away in heroCollection. ArrowsHandler hides the arrow
    /// at each end of the list. The bonus count is reset so the new hero does not trigger the set
    /// quest.
    /// </summary>
    public void MoveTo(int direction)
    {
        Core.App.PlayUI(Core.AudioCommon.ui_select_card);

        if (!Core.App.getTutorialManager().expectedEvent(TutorialManager.Events.ChangeHeroRune, null))
        {
            return;
        }

        setBonusEffects = -1;

        UpdateInfo(heroCollection[indexSelected + direction]);
    }

    void ArrowsHandler()
    {
        leftArrow.SetActive(indexSelected != 0);
        rightArrow.SetActive(indexSelected < (heroCollection.Count - 1));
    }

    /// <summary>
    /// Rebuilds the star row with one star per tier. Every star uses the evolved sprite when
    /// evolved is above 0. Destroy is deferred, so the old stars disappear at the end of the frame.
    /// </summary>
    void SetTier(int tier, int evolved)
    {
        StarDestroyChildren();

        for (int i = 0; i < tier; i++)
        {
            GameObject star = Instantiate(_prefab) as GameObject;
            Image startImg = star.GetComponent<Image>();
            if (evolved > 0)
            { 
                startImg.sprite = _evolvedStar;
            }
            star.transform.SetParent(heroStars.transform, false);
        }
    }

    void StarDestroyChildren()
    {
        foreach (Transform child in heroStars.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Empties every equipped slot and removes its listeners, ready for UpdateInfo to rebind them.
    /// </summary>
    void ResetNanobots()
    {
        foreach (NanobotItem item in nanobotsEquipped)
        {
            item.Init(null, false);
            item.button.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Redraws each inventory item's image from the latest save data, for example after an upgrade.
    /// Items whose rune is no longer saved are skipped.
    /// </summary>
    void SyncRune()
    {
        if (mNanoDictionary == null)
        {
            return;
        }

        Assets.Core.Class.SaveGame.SavedRuneInfo sRuneInfo = null;

        foreach (NanobotItem i in mNanoDictionary.Values)
        {
            if (i.runeInfo == null)
            {
                continue;
            }

            sRuneInfo = Core.App.getSaveGame().getRune(i.runeInfo.uid);

            if (sRuneInfo == null)
            {
                continue;
            }

            i.SetNanoImage(sRuneInfo);
        }
    }

    /// <summary>
    /// Tears down the inventory and both picks. InitSetup must run again before the panel is
    /// reused.
    /// </summary>
    public void CloseRunePanel()
    {
        foreach (Transform child in nanoContent)
        {
            // The template is a child of nanoContent and is kept for later instantiation.
            if (child.Equals(template.transform))
            {
                continue;
            }

            Destroy(child.gameObject);
        }

        if (lastCurrent != null)
        {
            lastCurrent.highlight.SetActive(false);
            lastCurrent.animator.SetBool("Focused", false);
            lastCurrent = null;
        }

        if (lastSelected != null)
        {
            lastSelected.highlight.SetActive(false);
            lastSelected.animator.SetBool("Focused", false);
            lastSelected = null;
        }

        mNanoDictionary.Clear();
        heroCollection.Clear();

        setBonusEffects = -1;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Closing is refused while an upgrade is in progress. Otherwise, the inventory images are
    /// refreshed before the rune panel returns.
    /// </summary>
    public void CloseRuneUpgrade()
    {
        if (runeUpgrade.upgradeInProgress)
        {
            return;
        }

        SyncRune();
        runePanel.SetActive(true);        
        runeUpgrade.gameObject.SetActive(false);

        Analytics.Send_Navigation(Analytics.paramScreen.nanochips, string.Empty);
    }
}
