/*
 * Shows a level-based gold safe that fills over time since the last collection, and lets the
 * player collect the gold or upgrade the safe. Init reads the player's safe level and the game
 * config to compute production, capacity and next-level values, and each property setter
 * immediately refreshes its text or widgets. While the panel is enabled, a coroutine recomputes
 * the stored gold every second until it reaches capacity. Collecting may first offer a rewarded
 * video when the safe is full. The collect and the upgrade are queued as network events, and their
 * results are not handled in this class.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UI;

namespace Core {
	public class SafeManager : MonoBehaviour {

    public ArenaManager arenaManager;

		public Text currentGoldText;
		int currentGold;
		public Slider sliderGold;
		public Image maxIcon;

		int maxGold;

		public Text currentProductionText;
		int currentProduction;

		public Text nextMaxGoldText;
		int nextMaxGold;

		public Text nextProductionText;
		int nextProduction;

		public Text upgradeCostText;
		int upgradeCost;

		bool maxLevel;

		public GameObject collectDisabled;

		public GameObject maxLevelReached;
		public GameObject nextUpgrade;

		bool isFull;

		/// <summary>
		/// Setting gold also redraws the "current/max" text from the stored maxGold, so MaxGold
		/// must already be set for the text and slider to match. Zero gold shows the
		/// disabled-collect overlay.
		/// </summary>
		public int CurrentGold {
			get {
				return currentGold;
			}
			set {
				currentGold = value;
				currentGoldText.text = currentGold.ToString ("N0", App.getCultureInfo()) + "/" + maxGold.ToString("N0", App.getCultureInfo());
				collectDisabled.SetActive (currentGold == 0);
				updateSlider();
			}
		}

		public int MaxGold {
			get {
				return maxGold;
			}
			set {
				maxGold = value;
				currentGoldText.text = currentGold.ToString ("N0", App.getCultureInfo()) + "/" + maxGold.ToString("N0", App.getCultureInfo());
				updateSlider();
			}
		}

		/// <summary>
		/// The full icon appears once gold reaches capacity, including when capacity is set below
		/// the current amount.
		/// </summary>
		private void updateSlider () {
			sliderGold.maxValue = (float)maxGold;
			sliderGold.value = (float)currentGold;
			maxIcon.enabled = currentGold >= maxGold;
		}

		public int CurrentProduction {
			get {
				return currentProduction;
			}
			set {
				currentProduction = value;
				currentProductionText.text = currentProduction.ToString ("N0", App.getCultureInfo()) + "/" + App.T ("hr");
			}
		}

		public int NextMaxGold {
			get {
				return nextMaxGold;
			}
			set {
				nextMaxGold = value;
				nextMaxGoldText.text = nextMaxGold.ToString ("N0", App.getCultureInfo());
			}
		}

		public int NextProduction {
			get {
				return nextProduction;
			}
			set {
				nextProduction = value;
				nextProductionText.text = "+" + nextProduction.ToString () + "%";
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

		public bool MaxLevel {
			get {
				return maxLevel;
			}
			set {
				maxLevel = value;
				maxLevelReached.SetActive (maxLevel);
				nextUpgrade.SetActive (!maxLevel);
			}
		}

		/// <summary>
		/// Restarting here prevents a second copy of the loop after the panel is re-enabled. The
		/// loop ends at once if isFull is still true from an earlier Init.
		/// </summary>
		public void OnEnable () {
			StopAllCoroutines ();
			StartCoroutine (iUpdateCurrentGold ());
		}

		public void Init () {

      Core.Class.ArenaPlayer.ArenaPlayerSafe arenaSafe = App.getArenaPlayer().getSafe();
      if(arenaSafe == null)
        return;

      int lvl = arenaSafe.level;
		Class.GameConfig.Safe safeGameConfig = App.getGameConfigData().safe;
      // Production grows by prodPercUpgrade percent for each level above 1. For example, baseProd
      // 100, prodPercUpgrade 10 and level 3 give floor(100 × 1.2) = 120 per hour.
      CurrentProduction = Mathf.FloorToInt (safeGameConfig.baseProd * ((100 + (lvl - 1) * safeGameConfig.prodPercUpgrade) / 100f));
      MaxGold = safeGameConfig.baseMaxCap + (lvl - 1) * safeGameConfig.maxCapUpgrade;
      // Gold is hourly production times the hours since the last collection, clamped to capacity,
      // so 5400 seconds at 120 per hour gives 180. Production and capacity are assigned above
      // because this line reads both.
      CurrentGold = Mathf.Clamp (Mathf.FloorToInt (App.getTime().SecondsElapsed (arenaSafe.lastCollectTS) / 3600f * CurrentProduction), 0, MaxGold);
      NextMaxGold = safeGameConfig.baseMaxCap + lvl * safeGameConfig.maxCapUpgrade;
      // Shown as the bonus over base production, so level 3 with 10 per level displays "+30%".
      NextProduction = lvl * safeGameConfig.prodPercUpgrade;
      UpgradeCost = safeGameConfig.baseCost + (lvl - 1) * safeGameConfig.upgradeCost;
			MaxLevel = arenaSafe.level >= safeGameConfig.maxUpgrade;
			isFull = CurrentGold == MaxGold;
    }

    public IEnumerator iUpdateCurrentGold () {
      // Gold is recomputed from the timestamp rather than added to each tick, so skipped ticks do
      // not make it drift. The loop stops once capacity is reached.
      while(isFull == false) {
        Class.ArenaPlayer.ArenaPlayerSafe arenaSafe = App.getArenaPlayer().getSafe();
          if(arenaSafe != null) {
            long elapsedTime = App.getTime().SecondsElapsed(arenaSafe.lastCollectTS);
            CurrentGold = Mathf.Clamp(Mathf.FloorToInt(elapsedTime / 3600f * CurrentProduction), 0, MaxGold);
            isFull = CurrentGold == MaxGold;
          }
        yield return new WaitForSeconds (1);
      }
    }

    public void CollectGold () {
			// During the tutorial an empty safe still goes on to collect.
			if (CurrentGold == 0 && App.getTutorialManager ().isActive () == false) {
				App.ShowModalPanel (App.T("safe"), App.T ("noGoldSafe"), ModalPanelManager.Avatar.COLONEL, string.Empty);
			} else {
				bool showAd = false;
				if (App.getTutorialManager ().isActive() == false) {
					// The rewarded video is offered only for a full safe outside the tutorial, and
					// only when the doubleGold ads are active.
					if (CurrentGold >= MaxGold) {
						showAd = true;
					}
				}
				if (!App.areAdsActive("doubleGold")) {
					showAd = false;
				}
				if (showAd) {
					GameObject prefab = Instantiate (Resources.Load ("UI/Windows/RewardedVideo/CanvasRewardedVideo")) as GameObject;
					if (!prefab) {
						return;
					}
					prefab.name = "Runtime - RewardedVideoAsk";
					CanvasRewardedVideo rv = prefab.GetComponent<CanvasRewardedVideo> ();
					if (!rv) {
						return;
					}
					rv.Init (CanvasRewardedVideo.RewardedVideo.safe, new RewardItem (string.Empty, "currency", "gold", CurrentGold));
					rv.okButton.onClick.AddListener (() => {
            App.getAnalytics().PlayUnityAd("safe");
					});
					// Declining the video still collects, without the ad flag.
					rv.cancelButton.onClick.AddListener (() => {
						CollectGoldConfirm (false);
					});
				} else {
					CollectGoldConfirm (false);
				}
			}
		}

		public void CollectGoldConfirm (bool ad) {
			//close all ads
			CanvasRewardedVideo.FindAndClose ();
			// click
			App.PlayUI (AudioCommon.ui_spend_click, 0f);
			// The rewarded-video window is already closed and the click played, but the request is
			// sent only if the tutorial expects this event.
			if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.CollectSafe)) {
				return;
			}
			Dictionary<string, object> map = new Dictionary<string, object>();
			int tuto = App.getTutorialManager().isActive() ? 1 : 0;
			map.Add("tutorial", tuto);
			if (ad) {
				map.Add("params", "ad");
			}
			map.Add("command", "collectSafe");
			// The server performs the collection; this method does not change CurrentGold itself.
			App.getNetworkManager().queryEvent("ArenaManager", map, "collectSafe", 0.2f);
		}

		public void UpgradeSafe () {
			if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.UpgradeSafe)) {
				return;
			}
			Class.SaveGame.SaveGame saveGame = App.getSaveGame ();
			// The upgrade is paid in honor and compared against the cost Init computed.
			if (saveGame.getHonor() < UpgradeCost) {
				App.ShowModalPanel (App.T("safe"), App.T ("noEnoughHonor"), ModalPanelManager.Avatar.COLONEL, "mojoCoin");
			} else {
				App.PlayUI (AudioCommon.ui_spend_click, 0f);
				Dictionary<string, object> map = new Dictionary<string, object>();
				map.Add("command", "upgradeSafe");

				App.getNetworkManager().queryEvent("ArenaManager", map, "upgradeSafe", 0.2f);
				Analytics.Send_GuiInteraction (Analytics.paramGuiAction.buy, "upgradeSafe");
			}
		}

    public void OpenLog()
    {
			if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.ArenaLog)) {
				return;
			}
			this.gameObject.SetActive(false);
	    arenaManager.OpenLog();
    }
	}
}
