/*
 * Runs the quick-loot panel, which claims a mission's rewards without playing it. Open stores the
 * mission and shows its drop list and costs. OnClickLoot checks quick keys and energy, builds the
 * enemy setup, collects hero drops, and sends claimLevelReward. When the server answers, the
 * static helpers find this panel by its scene object name. OpenChest starts iOpenChest2D, which
 * can wait on the levelingUP flag set through FindAndMarkLevelingUP before it applies rewards and
 * opens the chest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class;
using Core.Class.Chapters;
using UnityEngine.UI;
using Core.Class.Heroes;
using Core.Class.Level;

public class QuickLootManager : MonoBehaviour
{
    public DropInfoModal dropInfoModal;
    public CharacterInfoModal characterInfoModal;
	public InfoModal infoModal;

    public Text keys;
    public Text energy;

    [Header("Chest")]
    public GameObject chestRewards;
	/// <summary>
	/// Set from outside through FindAndMarkLevelingUP. While it is true, iOpenChest2D waits before
	/// applying rewards.
	/// </summary>
	[HideInInspector] public bool levelingUP;

	ChapterMission _missionInfo;

    public void Open(ChapterMission missionInfo)
    {   
        App.PlayUI(AudioCommon.ui_back_click);

        _missionInfo = missionInfo;

		// Places the canvas in front of the main camera on the "UI Particles" sorting layer, at
		// distance 5 and order 2.
		Canvas c = GetComponent<Canvas> ();
		if (c) {
			c.worldCamera = Camera.main;
			c.planeDistance = 5;
			c.sortingOrder = 2;
			c.sortingLayerName = "UI Particles";
		}

        dropInfoModal.gameObject.SetActive(true);
        dropInfoModal.Init(missionInfo.rewards, missionInfo.GetKey());
        // A quick loot always costs one key, so the key label is fixed.
        keys.text = "1";
        energy.text = missionInfo.GetEnergy().ToString();
    }

    public void OnClickLoot()
    {
        App.PlayUI(AudioCommon.ui_generic_click);

        // Each missing resource shows an error modal whose OK button opens the matching recharge
        // shop, and then the method stops.
        if (App.getSaveGame().getQuickKeys() < 1)
        {
            App.ShowModalPanel(App.T("error"), App.T("rechargeQuickKeys"), App.T("ok"),
            () =>
            {
                ShopManager.Open("quickKey_recharge", true);
            },
            App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "quickKey");
            return;
        }

        if (App.getSaveGame().getEnergy() < _missionInfo.GetEnergy())
        {
            App.ShowModalPanel(App.T("error"), App.T("rechargeEnergy"), App.T("ok"),
            () =>
            {
                ShopManager.Open("energy_recharge", true);
            },
            App.T("no"), null, ModalPanelManager.Avatar.COLONELERROR, "energy");
            return;
        }

        LevelSetup setup = _missionInfo.GenerateEnemies(_missionInfo.GetKey(), _missionInfo.maxHeroSlots);
        if (setup == null)
            return;
        if (setup.battles == null)
            return;

        // Non-boss missions need a battleGroup because the hero count of each battle is read from
        // it.
        if (!isBossMission ())
            if (string.IsNullOrEmpty(_missionInfo.battleGroup))
                return;            
        
        int gems = 0, energy = 0;
        for (int i = 0; i < setup.battles.Count; i++)
        {
            BattleData battle = setup.battles[i];

            int heroCount = 0;
            // Boss missions count every enemy in the battle. Otherwise battle i uses the digit at
            // index 3 + i of battleGroup, so battle 0 reads index 3 and battle 1 reads index 4. A
            // non-digit leaves the count at 0.
            if (isBossMission ())
                heroCount = battle.enemies.Count;
            else
                int.TryParse(_missionInfo.battleGroup.Substring(3 + i, 1), out heroCount);

            for (int j = 0; j < heroCount; j++)
            {
                MissionEnemy enemy = battle.enemies[j];

                HeroBasicInfo hero = new HeroBasicInfo(enemy);
                List<RewardItem> rewards = App.getGameConfigData().getHeroDrop(hero.key, hero.level, hero.tier);

                foreach(RewardItem item in rewards)
                {
                    // Gem and energy drops are each taken from only one reward line. Once the
                    // running total reaches 1 or more, later gem or energy lines are skipped and
                    // never reach AddDrop. For example, a first gem line of 3 is added and a later
                    // gem line is dropped. Every other sub is always added.
                    if (item.sub == "gems") {
                        if (gems >= 1)
                            continue;
                        else
                            gems += item.quantity;
                    }
                    else if (item.sub == "energy") {
                        if (energy >= 1)
                            continue;
                        else
                            energy += item.quantity;
                    }

                    if (setup != null)
                        setup.AddDrop(item.sub, item.quantity);
                }
            }
        }

        // The request reports a full, unabandoned, non-tutorial clear flagged as quick loot, with
        // an empty hero list and the collected drops as JSON.
        Dictionary<string, object> d = new Dictionary<string, object>();
        string drops = Util.JSON_Serialize<Dictionary<string, int>> (setup.drops);
        string level = setup.levelKey;
        d.Add("level", level);
        d.Add("tutorial", 0);
        d.Add("drops", drops);
        d.Add("heroList", "{}");
        d.Add("completed", 100);
        d.Add("abandon", 0);
        d.Add("quickLoot", 1);
        App.getNetworkManager().queryEvent("claimLevelReward", d, level, 0f);
    }

    /// <summary>
    /// Boss missions are recognised by their scene name only.
    /// </summary>
    public bool isBossMission()
    {
        if (_missionInfo.scene.CompareTo("S1_Cosmus") == 0
                || _missionInfo.scene.CompareTo("S1_Calamaron") == 0
                || _missionInfo.scene.CompareTo("S1_Satanus") == 0
            )
            return true;

        return false;
    }

	/// <summary>
	/// When the reward includes a player level-up, the drop panel is hidden and the coroutine waits
	/// until levelingUP turns false. Only then are rewards applied and the chest opened.
	/// </summary>
	public IEnumerator iOpenChest2D(ServerRewards rewardsData)
    {
        App.PlayUI(AudioCommon.ui_spend_click);


        /* Delay Level Up */
		if (App.getSaveGame ().consumeRewardPlayerLevel (ref rewardsData)) {			
			dropInfoModal.gameObject.SetActive(false);
		    yield return new WaitWhile (() => levelingUP );
		}

        /* Continue with DropRewards */
        App.getSaveGame().applyRewards(rewardsData);

		chestRewards.SetActive (true);
        Chest3DManager.Open(chestRewards.transform, rewardsData.rewards, 1, "common", true);

        yield break;
	}

    /// <summary>
    /// Each call closes only the topmost open modal, trying the character modal and then the info
    /// modal. The panel is destroyed only when neither is open. Pending offers are shown on every
    /// call.
    /// </summary>
    public void CloseQuickLoot()
    {
        if (characterInfoModal.gameObject.activeInHierarchy)
        {
            characterInfoModal.Close();
        } else if (infoModal.gameObject.activeInHierarchy)
        {          
            infoModal.Close();
        }
        else
        {
            App.PlayUI(AudioCommon.ui_back_click);
            Destroy(gameObject);
        }
        App.getSaveGame().showPendingOffers();
    }


	// External Calls

	internal static void FindAndActivate()
	{
		// All static helpers below find the panel by this exact object name, and they do nothing
		// if it is absent or lacks the component.
		GameObject go = GameObject.Find ("Runtime - QuickLoot");
		if(go)
		{
			QuickLootManager manager = go.GetComponent<QuickLootManager> ();
			if(manager)
			{
				manager.dropInfoModal.gameObject.SetActive (true);
			}
		}
	}

	internal static void FindAndDeactivate()
	{
		GameObject go = GameObject.Find ("Runtime - QuickLoot");
		if(go)
		{
			QuickLootManager manager = go.GetComponent<QuickLootManager> ();
			if(manager)
			{
				manager.dropInfoModal.gameObject.SetActive (false);
			}
		}
	}

	internal static void FindAndMarkLevelingUP(bool levelingUP)
	{
		GameObject go = GameObject.Find ("Runtime - QuickLoot");
		if(go)
		{
			QuickLootManager manager = go.GetComponent<QuickLootManager> ();
			if(manager)
			{
				manager.levelingUP = levelingUP;
			}
		}
	}

    internal static void OpenChest(ServerRewards rewards)
    {
        GameObject go = GameObject.Find("Runtime - QuickLoot");
        if (go)
        {
            QuickLootManager manager = go.GetComponent<QuickLootManager>();
            if (manager)
            {
                // The mission quest event is not counted while the tutorial runs.
                if (!App.getTutorialManager().isActive())
                {
                    App.getQuests().OnEvent("mission", manager._missionInfo.GetKey(), 1);
                }
                manager.StartCoroutine(manager.iOpenChest2D(rewards));
            }
        }
    }

    internal static void Close() 
	{		
		GameObject go = GameObject.Find ("Runtime - QuickLoot");
		if(go)
		{
			QuickLootManager manager = go.GetComponent<QuickLootManager> ();
			if(manager)
			{
                manager.CloseQuickLoot();
			}
		}
	}

}
