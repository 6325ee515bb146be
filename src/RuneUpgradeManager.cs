/*
 * Drives the rune upgrade panel: it shows a rune's level, options and cost, sends upgrade requests
 * to the server and animates each result. UpdateInfo fills the panel from a SavedRuneInfo, and
 * UpgradeRune validates and queues the request. The reply arrives through SyncUI or UpgradeFailed.
 * SyncUI locates the upgraded rune and starts iRuneUpgrade, which plays sounds, animator triggers
 * and particles and refreshes the panel on success. It then either sends the next request while
 * multi-try attempts remain or restores the buttons. upgradeInProgress covers one request and its
 * animation, and it blocks overlapping requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;
using Assets.Core.Class.SaveGame;

public class RuneUpgradeManager : MonoBehaviour {

	/// <summary>
	/// Delays in seconds between the animation start, the stat refresh and re-enabling the buttons
	/// in iRuneUpgrade. preParticles play during the attempt and are swapped for postParticles on
	/// success.
	/// </summary>
	[Header("Debug MOI")]
	public float waitTillResult;
	public float waitTillUpdateStats;
	public float waitTillActiveButtons;
	public List<GameObject> preParticles;
	public List<GameObject> postParticles;

	[Header("Audio")]
	public AudioClip upgradeFailedClip;
	public AudioClip upgradeSuccessClip;

	[Header("Properties")]
	public ImageLoader nikki;
	public NanobotItem rune;
	public Text upgradeCostText;
	public GameObject upgradeButtonGO;
	public GameObject upgradeDisabled;
	public GameObject checkBoxMultipleTries;
	public GameObject stopUpgradeBtn;
	public GameObject stopUpgradeDisabled;
	public Toggle triesToogle;
	public Text triesLabel;
	public Animator upgradeAnimator;
	public Image upgradeProgress;
	public Text currentLvlText;
	public Text nextLvlText;
	public GameObject lvlProgress;
	public GameObject maxLvlGO;
	public List<NanoOption> options;
	public GameObject nextMainOptionGO;
	public Text nextMainOption;
	public GameObject bonusEffect;
	public Text bonusEffectText;
	public bool upgradeInProgress;
	public GameObject fxCanvas;
	public UI.HUDCoinCounter goldCounter;

	private string heroUID;
	private bool maxLevel;
	private int upgradeCost;
	/// <summary>
	/// Remaining automatic attempts when MultipleTries is on. It is reset to 10, counted down once
	/// per attempt, and set to 0 on success or stop to end the chain.
	/// </summary>
	private int tries;
	private bool multipleTries;

	public bool MaxLevel {
		get {
			return maxLevel;
		}
		set {
			maxLevel = value;
			lvlProgress.SetActive (!maxLevel);
			maxLvlGO.SetActive (maxLevel);
			nextMainOptionGO.SetActive (!maxLevel);
			upgradeDisabled.SetActive (maxLevel);
		}
	}

	public int UpgradeCost {
		get {
			return upgradeCost;
		}
		set {
			upgradeCost = value;
			upgradeCostText.text = upgradeCost.ToString ("N0", App.getCultureInfo());
		}
	}

	public int Tries {
		get {
			return tries;
		}
		set {
			tries = value;
			triesLabel.text = App.T ("runeTriesLabel").Replace ("{0}", tries.ToString ());
		}
	}

	public bool MultipleTries {
		get {
			return multipleTries;
		}
		set {
			multipleTries = value;
		}
	}

	public void OnEnable () {
		fxCanvas.SetActive (true);
		goldCounter.SyncData ();
		nikki.SetImageFilename ("Nikki_0.png", true);
		checkBoxMultipleTries.SetActive (true);
		triesToogle.interactable = true;
		triesToogle.isOn = false;
		Tries = 10;
		triesLabel.text = App.T ("runeTriesLabel").Replace ("{0}", Tries.ToString ());
		stopUpgradeBtn.SetActive (false);
		upgradeInProgress = false;
	}

	public void OnDisable () {
		fxCanvas.SetActive (false);
	}

	public void UpdateInfo (SavedRuneInfo runeInfo, string uid = "") {
		if (runeInfo == null) {
			return;
		}
		heroUID = uid;
		int nextLevel = runeInfo.l + 1;
		rune.Init (runeInfo, false);
		currentLvlText.text = App.T ("level") + " " + runeInfo.l.ToString ();
		nextLvlText.text = App.T ("level") + " " + nextLevel.ToString ();
		Core.Class.GameConfig.Runes runesConfig = App.getGameConfigData ().runes;
		// At max level the progress, next-option and upgrade controls are hidden, and the cost
		// below becomes 0.
		MaxLevel = runeInfo.l >= runesConfig.maxLevel;
		for (int i = 0; i < options.Count; i++) {
			string option = Util.TryGetValue<string> (runeInfo.o, i);
			options[i].gameObject.SetActive (!string.IsNullOrEmpty (option));
			options[i].Init (option);
			if (i == 0) {
				int nextMain = runesConfig.getNextMainOption (runeInfo);
				nextMainOptionGO.SetActive (nextMain != -1);
				nextMainOption.text = "+" + nextMain;
				// A main option that has a part after '-', or that starts with ctr or ctd, gets a
				// percent suffix, so a next value of 5 shows "+5 %".
				string[] parts = option.Split ('-');
				if (!string.IsNullOrEmpty (Util.TryGetValue<string> (parts, 1)) ||
					Util.TryGetValue<string> (parts, 0).StartsWith ("ctr") ||
					Util.TryGetValue<string> (parts, 0).StartsWith ("ctd")) {
					nextMainOption.text += " %";
				}
			}
		}
		// Every third level grants a bonus effect: a level 5 rune shows it for level 6, and a
		// level 6 rune does not. When the next level is the maximum, the text switches to the main
		// bonus.
		bonusEffect.SetActive (nextLevel % 3 == 0);
		bonusEffectText.text = App.T ("runeBonusEffect");
		if (nextLevel == App.getGameConfigData ().runes.maxLevel) {
			bonusEffectText.text = App.T ("runeMainBonusEffect");
		}
		UpgradeCost = !MaxLevel ? App.getGameConfigData ().runes.getUpgradeCost (runeInfo.l, runeInfo.t) : 0;
		nextMainOptionGO.SetActive (!MaxLevel);
		// The max-level quest event fires only when max level is reached during an upgrade, not
		// when the panel opens on a rune that is already maxed.
		if (upgradeInProgress && MaxLevel) {
			Core.Class.Quests.Quests quests = App.getQuests ();
			List<string> tags = new List<string> ();
			tags.Add ("max");
			quests.OnEvent ("rune", "enhance", 1, tags, true);
		}
		App.getTutorialManager ().showMsg ();
	}

	public void UpgradeRune () {
		if (!App.getTutorialManager ().expectedEvent (TutorialManager.Events.RuneUpgradeAction, null)) {
			return;
		}
		if (upgradeInProgress) {
			return;
		}
		if (MaxLevel) {
			App.ShowModalPanel (App.T ("nanoBots"), App.T ("runeMaxLvlUpgrade"), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
			return;
		}
		// Without enough gold, a recharge prompt opens whose confirm button opens the gold shop.
		// Resetting the options also ends any multi-try chain.
		if (UpgradeCost > App.getSaveGame ().getGold ()) {
			App.ShowModalPanel (App.T ("error"), App.T ("rechargeGold"), App.T ("ok"), new UnityAction (() => {
				ShopManager.Open ("gold_recharge", true);
			}), App.T ("no"), (UnityAction)null, ModalPanelManager.Avatar.COLONELERROR, "gold", string.Empty);
			ResetUpgradeOptions ();
			return;
		}
		upgradeInProgress = true;
		// Leaving the Success state first lets the Start trigger replay the animation.
		AnimatorStateInfo stateInfo = upgradeAnimator.GetCurrentAnimatorStateInfo (0);
		if (stateInfo.IsName ("Success")) {
			upgradeAnimator.SetTrigger ("Idle");
		}
		nikki.SetImageFilename ("Nikki_0.png", true);
		App.PlayUI (AudioCommon.ui_spend_click, 0f);
		int tuto = App.getTutorialManager ().isActive () ? 1 : 0;
		Dictionary<string, object> map = new Dictionary<string, object> ();
		map.Add ("command", "upgrade");
		map.Add ("runeUID", rune.runeInfo.uid);
		map.Add ("heroUID", heroUID);
		map.Add ("tutorial", tuto);
		// upgradeInProgress stays set until UpgradeFailed or the end of iRuneUpgrade clears it.
		App.getNetworkManager ().queryEvent ("RuneManager", map, "upgradeRune", 0f);
		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.info, "upgradeRune");
	}

	public void UpgradeFailed () {
		upgradeInProgress = false;
		ResetUpgradeOptions ();
	}

	public void SyncUI (ServerRewards sRewards) {
		SavedRuneInfo runeInfo = null;
		string runeUID = string.Empty;
		bool failed = false;
		// Only the first "rune" reward is read. An "upgrade_failed" sub marks the attempt as
		// failed; otherwise the reward carries either the updated rune or just its uid.
		foreach (RewardItem reward in sRewards.rewards) {
			if (reward.key.CompareTo ("rune") == 0) {
				if (reward.sub.CompareTo ("upgrade_failed") == 0) {
					failed = true;
					break;
				}
				if (reward.runeInfo != null) {
					runeInfo = reward.runeInfo;
				} else {
					runeUID = reward.uid;
				}
				break;
			}
		}
		if (!failed) {
			// When only a uid came back, the rune is looked up among the returned heroes' runes.
			// If there is no match, an error is shown and the attempt ends.
			if (runeInfo == null && sRewards.heroes != null) {
				foreach (Core.Class.SaveGame.SavedHeroInfo hero in sRewards.heroes.Values) {
					if (hero != null && hero.runes != null) {
						foreach (SavedRuneInfo heroRune in hero.runes) {
							if (heroRune != null && heroRune.uid.CompareTo (runeUID) == 0) {
								runeInfo = heroRune;
								break;
							}
						}
					}
				}
			}
			if (runeInfo == null) {
				App.ShowModalPanel (App.T ("error"), App.T ("runeGenericError"), ModalPanelManager.Avatar.COLONELERROR, string.Empty);
				UpgradeFailed ();
			} else {
				StartCoroutine (iRuneUpgrade (runeInfo, false));
			}
		} else {
			// A failed attempt passes a null rune, and iRuneUpgrade reads the rune only on
			// success.
			StartCoroutine (iRuneUpgrade (runeInfo, failed));
		}
		Core.Class.SaveGame.SaveGame saveGame = App.getSaveGame ();
		// Animates the coin counter by the difference between the saved gold and the displayed
		// value, so the display catches up with the spent cost.
		goldCounter.onCoinReceived (App.getNID (), saveGame.getGold () - goldCounter.value, true);
	}

	public IEnumerator iRuneUpgrade (SavedRuneInfo runeInfo, bool failed = false) {
		App.getQuests ().OnEvent ("rune", "enhance", 1, null, true);
		if (App.getTutorialManager ().TutorialStepInProgress (TutorialManager.MainSteps.NanoChipImproveAction)) {
			App.getTutorialManager ().SetStatus (TutorialManager.MainSteps.NanoChipConfirm, true, true, true);
			App.getTutorialManager ().hideTutorial ();
		}
		triesToogle.interactable = false;
		// With multiple tries the checkbox is hidden and the stop button shown, and each attempt
		// spends one try, so 10 becomes 9.
		checkBoxMultipleTries.SetActive (!MultipleTries);
		if (!MultipleTries) {
			triesLabel.color = Color.grey;
		}
		if (MultipleTries && Tries > 0) {
			Tries -= 1;
		}
		upgradeButtonGO.SetActive (!MultipleTries);
		upgradeDisabled.SetActive (true);
		stopUpgradeBtn.SetActive (MultipleTries);
		stopUpgradeDisabled.SetActive (false);
		yield return null;
		if (failed) {
			App.PlaySound (upgradeFailedClip, 0f, false);
		} else {
			App.PlaySound (upgradeSuccessClip, 0f, false);
		}
		upgradeAnimator.SetTrigger ("Start");
		if (failed) {
			upgradeAnimator.SetTrigger ("Failed");
		} else {
			upgradeAnimator.SetTrigger ("Success");
		}
		foreach (GameObject particle in preParticles) {
			particle.SetActive (true);
		}
		yield return new WaitForSeconds (waitTillResult);
		if (!failed) {
			foreach (GameObject particle in preParticles) {
				particle.SetActive (false);
			}
			foreach (GameObject particle in postParticles) {
				particle.SetActive (true);
			}
		}
		if (!failed) {
			yield return new WaitForSeconds (waitTillUpdateStats);
			UpdateInfo (runeInfo, heroUID);
			nikki.SetImageFilename ("Nikki_01.png", true);
			// A success ends the multi-try chain by zeroing the remaining tries.
			Tries = 0;
		} else {
			nikki.SetImageFilename ("Nikki_02.png", true);
		}
		yield return new WaitForSeconds (waitTillActiveButtons);
		GC.Collect ();
		Resources.UnloadUnusedAssets ();
		upgradeInProgress = false;
		// The flag is cleared before chaining because UpgradeRune returns early while it is set.
		if (MultipleTries && Tries > 0) {
			UpgradeRune ();
		} else {
			ResetUpgradeOptions ();
		}
	}

	public void ResetUpgradeOptions () {
		Tries = 10;
		triesToogle.interactable = true;
		checkBoxMultipleTries.SetActive (true);
		triesLabel.color = Color.white;
		upgradeButtonGO.SetActive (true);
		stopUpgradeBtn.SetActive (false);
		// At max level upgradeDisabled stays on, as the MaxLevel setter left it.
		if (!MaxLevel) {
			upgradeDisabled.SetActive (false);
		}
	}

	public void UpgradeX10 (bool newValue) {
		// When the tutorial does not expect this toggle, the toggle is switched back off and
		// MultipleTries keeps its value.
		if (!App.getTutorialManager ().expectedEvent (TutorialManager.Events.RuneX10, null)) {
			triesToogle.isOn = false;
			return;
		}
		MultipleTries = newValue;
	}

	public void StopUpgradeRune () {
		// With zero tries the running attempt is the last one, and iRuneUpgrade resets the options
		// instead of sending another request.
		Tries = 0;
		stopUpgradeDisabled.SetActive (true);
	}
}
