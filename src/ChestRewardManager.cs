/*
 * Runs the chest rewards panel for alliance and arena modes and also a season info panel. The info
 * panel lists clan point sources, and each row can send the player to the matching game mode.
 * OpenChest builds one ChestRewardItem card per reward entry the first time it is called. It then
 * stores the requested level, and the SnapTo coroutine scrolls that card into view one frame
 * later. Cards call onClick, which opens the hero or info dialog. Close dismisses the open dialog
 * before it hides the panel. ShowInfo and OpenChest switch between chestInfoGO and chestRewardsGO
 * on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Class.Heroes;
using static Core.Class.GameConfig;
using UnityEngine.Events;

public class ChestRewardManager : MonoBehaviour {
	public GameObject chestRewardsGO;
	public GameObject chestInfoGO;
	public Transform content;
	public GameObject template;
	public RectTransform chestsViewport;
	public RectTransform chestsContent;
	public InfoModal infoDialog;
	public CharacterInfoModal heroDialog;

	[Header ("Rewards Info")]
	public GameObject rTemplate;
	public Transform rContent;

	#region private
	/// <summary>
	/// Same order as the reward list: index j holds the card for rewardsList[j], whatever order the
	/// cards have on screen.
	/// </summary>
	List<Transform> chestTransformList;
	bool initialized;
	bool rInitialized;
	int chestLvl;
	#endregion

	/// <summary>
	/// Does nothing unless the clan, its season info and its clanPoints map all exist. The rows are
	/// built only on the first successful call.
	/// </summary>
	public void ShowInfo() {
		if(ClanManager.clan == null)
			return;
		if(ClanManager.clan.seasonInfo == null)
			return;

		if(ClanManager.clan.seasonInfo.clanPoints == null)
			return;
		chestInfoGO.SetActive (true);
		chestRewardsGO.SetActive (false);
		if(!rInitialized){
			foreach (KeyValuePair<string,List<int>> p in ClanManager.clan.seasonInfo.clanPoints) {
				GameObject _item = Instantiate(rTemplate);
				if(_item != null){
					ChestInfoReward item = _item.GetComponent<ChestInfoReward>();
					if(item != null){
						// The flag is true when rContent has an even number of children before
						// this row is added, so it alternates from row to row.
						item.Init(p.Key,p.Value, (rContent.childCount % 2 == 0) ? true : false);
						item.btn.onClick.AddListener(()=> { GoTo(item);});
						item.transform.SetParent(rContent,false);
					}
				}
			}
			rTemplate.gameObject.SetActive(false);
			rInitialized = true;
		}
		gameObject.SetActive (true);
	}
		
	/// <summary>
	/// Locked destinations only show a modal. Only a successful jump sets hasGoto, which then
	/// closes the alliance windows. Unknown keys do nothing.
	/// </summary>
	public void GoTo(ChestInfoReward info){
		bool hasGoto = false;
		UnlockData unlocks = App.getGameConfigData ().unlocks;
		// History keys split on '_': a second part starting with "1" picks hard, "2" picks hell,
		// anything else (the easy row's "history_0") and a key with no '_' pick normal.
		if (info.key.StartsWith ("history")) {
			string[] s = info.key.Split ('_');
			if (s.Length > 1) {
				
				if (s [1].StartsWith ("1")) { // Hard
					if (App.getSaveGame ().isLocked (unlocks.hardMode)) {
						App.ShowModalPanel(App.T("oops"),App.T("hardModeLocked").Replace("{level}",App.getGameConfigData().getUnlockText("hardMode")), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
						return;
					}
					App.getSaveGame ().setDifficulty (StageClass.MissionData.defaultDifficulty.hard);
				}
				else if (s [1].StartsWith ("2")) {
					if (App.getSaveGame ().isLocked (unlocks.hellMode)) {
						App.ShowModalPanel(App.T("oops"),App.T("hellModeLocked").Replace("{level}",App.getGameConfigData().getUnlockText("hellMode")), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
						return;
					}
					App.getSaveGame ().setDifficulty (StageClass.MissionData.defaultDifficulty.hell);
				}
				else {
					App.getSaveGame ().setDifficulty (StageClass.MissionData.defaultDifficulty.normal);
				}
			} else {
				App.getSaveGame ().setDifficulty (StageClass.MissionData.defaultDifficulty.normal);
			}
			MapManager._missionKey = info.key;
			// The chosen difficulty and MapManager._missionKey must be set before the Map scene
			// loads.
			App.getNetworkManager().GetRunner().LoadSceneAsync("Map", false, 0f);
			hasGoto = true;

		} else {
			switch(info.key){
			case "arena":
				if (App.getSaveGame ().isLocked (unlocks.arena)) {
					App.ShowModalPanel(App.T("oops"),App.T("arenaLocked").Replace("{chapter}",App.getGameConfigData().getUnlockText("arena")), ModalPanelManager.Avatar.COLONEL, string.Empty);
					break;
				}
				List<string> d3 = new List<string>();
				d3.Add("fromMenu");
				ArenaManager.Open(d3);
				hasGoto = true;
				break;

			case "arena_npc":
				if (App.getSaveGame ().isLocked (unlocks.arena)) {
					App.ShowModalPanel(App.T("oops"),App.T("arenaLocked").Replace("{chapter}",App.getGameConfigData().getUnlockText("arena")), ModalPanelManager.Avatar.COLONEL, string.Empty);
					break;
				}
				List<string> d4 = new List<string>();
				d4.Add("fromMenu");
				// "npcs" is the only difference from the "arena" case.
				d4.Add("npcs");
				ArenaManager.Open(d4);
				hasGoto = true;
				break;
			case "tower":
				if (App.getSaveGame ().isLocked (unlocks.tower)) {
					App.ShowModalPanel(App.T("oops"),App.T("towerLocked").Replace("{level}",App.getGameConfigData().getUnlockText("tower")), ModalPanelManager.Avatar.COLONEL, string.Empty);
					break;
				}
				MapManager._missionKey = info.key;
				App.getNetworkManager().GetRunner().LoadSceneAsync("Map", false, 0f);
				hasGoto = true;
				break;
			case "cosmus":
				if (App.getSaveGame ().isLocked (unlocks.cosmus)) {
					App.ShowModalPanel(App.T("oops"),App.T("cosmusLocked"), ModalPanelManager.Avatar.COLONEL, string.Empty);
					break;
				}
				MapManager._missionKey = info.key;
				App.getNetworkManager().GetRunner().LoadSceneAsync("Map", false, 0f);
				hasGoto = true;
				break;
			case "cthulhu":
				if (App.getSaveGame().isLocked(unlocks.cthulhu))
				{
					App.ShowModalPanel(App.T("oops"),App.T("cthulhuLockedInfo"), ModalPanelManager.Avatar.COLONEL, string.Empty);
					break;
				}
				MapManager._missionKey = info.key;
				App.getNetworkManager().GetRunner().LoadSceneAsync("Map", false, 0f);
				hasGoto = true;
				break;
		}
		}

		if (hasGoto) {
			AllianceManager am = App.getNetworkManager().GetAllianceManager();
			if (am != null) {
				am.CloseAll ();
			}
		}

	}

	/// <summary>
	/// A "alliance" request with no clan, a null reward list or an empty one closes the panel. A
	/// mode other than "alliance" or "arena" returns without showing anything.
	/// </summary>
	public void OpenChest(string gameMode,int chestLvl){
		List<ChestRewards> rewardsList = null;
		if(gameMode.CompareTo("alliance") == 0){
			if(ClanManager.clan == null){
				Close ();
				return;
			}
			if(ClanManager.clan.rewards == null){
				Close ();
				return;
			}
			if(ClanManager.clan.rewards.Count == 0){
				Close ();
				return;
			}
			rewardsList = ClanManager.clan.rewards;
		} else if(gameMode.CompareTo("arena") == 0){
			rewardsList = App.getArenaPlayer ().data.rewards;
		}

		if(rewardsList == null) return;

		// Cards are built once per manager, so later calls only change chestLvl and reuse the
		// first list.
		if(!initialized){
			chestTransformList = new List<Transform>();
			// Walking backwards and inserting at index 0 leaves chestTransformList in forward
			// order: with 3 entries it grows [2], [1,2], [0,1,2]. On screen, alliance cards end up
			// highest index first and arena cards lowest first, because of SetAsFirstSibling.
			for(int i=rewardsList.Count - 1;i>=0;i--){
				ChestRewards rewards = rewardsList[i];
				GameObject go = Instantiate(template);
				ChestRewardItem item = go.GetComponent<ChestRewardItem>();
				if(item != null){
					// Alliance cards are labelled i+1 (1-based), while arena cards get the raw
					// index i as their division.
					item.Init(gameMode,gameMode.CompareTo("arena") != 0 ? i + 1 : i,rewards);
					item.transform.SetParent(content,false);
					if(gameMode.CompareTo("arena") == 0){
						item.transform.SetAsFirstSibling();
					}
					chestTransformList.Insert(0,item.transform);
				}
			}
			template.SetActive(false);
			initialized = true;
		}
		this.chestLvl = chestLvl;

		chestInfoGO.SetActive (false);
		chestRewardsGO.SetActive (true);
		gameObject.SetActive (true);

		if(chestTransformList == null)
			return;

		// The coroutine is started by name, so renaming SnapTo would stop it from running without
		// a compile error.
		StartCoroutine ("SnapTo");
	}
		
	public IEnumerator SnapTo(){
		// Waiting one frame lets the layout place the cards before their positions are read.
		yield return null;
		// chestLvl is 1-based into rewardsList order; a value of 0 or more than the card count
		// throws here.
		Transform target = chestTransformList [chestLvl - 1];
		var rectHeight = target.GetComponent<RectTransform> ().rect.height;
		Vector2 newPosition = new Vector2(0, -target.localPosition.y + (chestsViewport.rect.height - rectHeight));
		// The offset is clamped between viewport height minus content height and 0. With a 600
		// viewport and 2000 content, a raw 1400 becomes 0 and -1600 becomes -1400.
		float maxPositionY = chestsViewport.rect.height - chestsContent.rect.height;
		if(newPosition.y < maxPositionY){
			newPosition = new Vector2 (0, maxPositionY);
		}
		if(newPosition.y > 0){
			newPosition = Vector2.zero;
		}
		chestsContent.anchoredPosition = newPosition;

	}

	public void onClick(RewardItemScript rewardItem){
		if(rewardItem.heroInfo != null){
			App.PlayUI(AudioCommon.ui_appear_panel);
			heroDialog.gameObject.SetActive(true);
			heroDialog.Init(rewardItem.heroInfo);
		} else {
			App.PlayUI(AudioCommon.ui_appear_panel);
			infoDialog.Show(rewardItem.key);
		}
	}

	/// <summary>
	/// Each call removes one layer: first an open info dialog, then an open hero dialog, and only
	/// then the panel itself, which plays the back sound when playUI is set.
	/// </summary>
	public void Close(bool playUI = false){
		if(infoDialog.gameObject.activeInHierarchy){
			infoDialog.Close ();
		} else if(heroDialog.gameObject.activeInHierarchy){
			heroDialog.Close ();
		} else {
			if(playUI) App.PlayUI (AudioCommon.ui_back_click);
			gameObject.SetActive (false);
		}
	}


}
