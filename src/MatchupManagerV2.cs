/*
 * Drives the arena matchup dialog. It shows the local player's stats and takes the first match in
 * the arena data as the opponent if that match has no result yet. If there is no such match, it
 * asks the server for new matches. Init either fills in the opponent or calls Refresh, which shows
 * the searching state and sends a getMatches query. FillEnemyPlayer stores enemyID so that
 * OnAvatarUpdated can send arriving sprites to the right image, then shows the opponent one second
 * later and starts the timer coroutine. UpdateTimer is shared by that coroutine and the fill path,
 * and it decides whether a refresh is free.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using static Core.Class.ArenaPlayer;
using System.Collections;
using System.Collections.Generic;

public class MatchupManagerV2 : MonoBehaviour {

	public ArenaManager arenaManager;


	[Header ("Local Player")]
	public Text playerName;
	public Text playerMMR;
	public Text playerLevel;
	public Image playerAvatar;
	public BadgeBar playerBadges;

	[Header ("Opponent Player")]
	public GameObject enemyGroup;
	public Text enemyName;
	public Text enemyMMR;
	public Text enemyLevel;
	public Image enemyAvatar;
	public BadgeBar enemyBadges;

	[Header ("Items")]
	public GameObject searchingOpponent;
	public GameObject buttonsPanel;
	public GameObject refreshBtn;
	public Text refreshCost;
	public Text timerText;
	public Animator myAnimator;
	public CanvasGroup myCanvasGroup;

	/// <summary>
	/// Set by Init to the first entry of the arena match list, even when that match already has a
	/// result. OnClickBattle does nothing while it is null.
	/// </summary>
	private MatchData enemyMatch;
	/// <summary>
	/// Reset to null in Start and OnEnable, so a late avatar for a previous opponent matches
	/// nothing in OnAvatarUpdated.
	/// </summary>
	private string enemyID;
	/// <summary>
	/// Counts Refresh calls that got past the tutorial check. It is reset to zero in OnEnable and
	/// on every clickRefresh.
	/// </summary>
	private int numRefresh;

	/// <summary>
	/// Start runs after the first OnEnable, so Init(false) refills the view without sending a
	/// second match request.
	/// </summary>
	public void Start() {
		enemyID = null;

		// The cost label is only set when both the config and its arena section are loaded;
		// otherwise it keeps its previous text.
		if (App.getGameConfigData () != null) {
			if (App.getGameConfigData().arena != null) {
				refreshCost.text = App.getGameConfigData().arena.updateCost.ToString();
			}
		}

		FillLocalPlayer ();
		Init (false);
	}

	public void OnEnable() {
		numRefresh = 0;

		enemyID = null;
		Init(true);
	}

	public void FillLocalPlayer() {
		Core.Class.SaveGame.SaveGame sg = App.getSaveGame ();
		Core.Class.ArenaPlayer.Data arena = App.getArenaPlayer ().data;

		// Returns before touching any label if the save game or the arena info is missing.
		if (sg == null || arena == null || arena.info == null) {
			return;
		}

		playerName.text = App.getNetworkManager().getDisplayName();
		// N0 adds group separators and drops decimals, e.g. 12345 becomes "12,345" in an English
		// culture.
		playerMMR.text = arena.info.mmr.ToString("N0", App.getCultureInfo());

		playerBadges.SetValues (arena.info);

		playerLevel.text = string.Format("{0} {1}", App.T ("level"), App.getSaveGame().getPlayerLevel());

		// Only requests the avatar; OnAvatarUpdated assigns the sprite.
		App.getAvatarCache ().QueryAvatarInfo (sg.getPlayerID (), sg.getPlayerAvatar ());
	}

	public void FillEnemyPlayer(ArenaPlayerInfo eInfo) {
		if (eInfo == null) {
			return;
		}

		// Clears the previous opponent's override so that a stale portrait is not shown while the
		// new avatar is pending.
		enemyAvatar.overrideSprite = null;

		enemyID = eInfo.userID;

		enemyName.text = eInfo.name;
		enemyMMR.text = eInfo.mmr.ToString("N0", App.getCultureInfo());

		enemyLevel.text = string.Format("{0} {1}", App.T ("level"), eInfo.level);

		enemyBadges.SetValues (eInfo);

		App.getAvatarCache ().QueryAvatarInfo (eInfo.userID, eInfo.avatar);

		UpdateTimer ();

		// The refresh button is hidden when the opponent's user ID equals this literal.
		this.refreshBtn.SetActive (!eInfo.userID.Equals ("john_doe"));

		// Keeps the searching indicator up for one second before the opponent appears.
		Invoke ("ShowOpponent", 1.0f);
	}

	public void ShowOpponent() {
		searchingOpponent.SetActive (false);
		enemyGroup.SetActive (true);
		buttonsPanel.SetActive (true);

		// Invoke can fire after the object has been disabled, and coroutines only start on an
		// active, enabled behaviour. StopAllCoroutines keeps two timer loops from running at once.
		if (isActiveAndEnabled) {
			UpdateTimer ();

			StopAllCoroutines();
			StartCoroutine("iUpdateTimer");
		}
	}

	/// <summary>
	/// A match only counts as a pending opponent if it has info and a null result. Otherwise, when
	/// refreshIfNeeded is true, a free refresh is sent that skips the tutorial check.
	/// </summary>
	public void Init(bool refreshIfNeeded = true) {
		myCanvasGroup.alpha = 100;

		bool foundEnemy = false;

		FillLocalPlayer ();

		Core.Class.ArenaPlayer.Data arena = App.getArenaPlayer ().data;
		if (arena == null) {
			return;
		}

		if (arena.matches != null && arena.matches.Count > 0) {
			enemyMatch = arena.matches[0];

			if (enemyMatch != null && enemyMatch.info != null && enemyMatch.result == null) {
				foundEnemy = true;
				FillEnemyPlayer (enemyMatch.info);
			}
		}

		if (!foundEnemy) {
			if (refreshIfNeeded) {
				Refresh(true, true);
			}
			return;
		}
	}


	/// <summary>
	/// The refresh is free when the cost label is not active, which UpdateTimer arranges once the
	/// countdown reaches zero. Because numRefresh is reset here, the limit of three never blocks a
	/// click.
	/// </summary>
	public void clickRefresh() {
		numRefresh = 0;
		Refresh(!this.refreshCost.isActiveAndEnabled, false);
	}

	/// <summary>
	/// The click sound plays even when the tutorial check or the limit then returns early.
	/// Automatic refreshes pass skipTutorial.
	/// </summary>
	private void Refresh (bool free, bool skipTutorial = false) {
		App.PlayUI(AudioCommon.ui_generic_click);
		if (!skipTutorial && !App.getTutorialManager().expectedEvent(TutorialManager.Events.RefreshOpponents)) {
			return;
		}

		// Pre-increment: calls one to three go through. With numRefresh at 3 it becomes 4 and the
		// call stops.
		if (++numRefresh > 3) {
			return;
		}

		buttonsPanel.SetActive (false);
		enemyGroup.SetActive (false);
		searchingOpponent.SetActive (true);
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add ("command", "getMatches");
		args.Add ("params", free?"free":"pay");
		// The params value tells the server whether this refresh is free or paid.
		App.getNetworkManager().queryEvent ("ArenaManager", args, "getMatches", -1f);

		if (free) {
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.buy, "freeRefreshMatches");
		} else {
			Analytics.Send_GuiInteraction (Analytics.paramGuiAction.buy, "payRefreshMatches");
		}
	}

	public void OnClickBattle() {
		if (enemyMatch == null) {
			return;
		}

		App.PlayUI(AudioCommon.ui_generic_click);
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.BattleOpponent)) {
			return;
		}

		// Hero selection opens 0.1 seconds later, after the exit animation has started.
		this.myAnimator.Play ("ExitDialog");
		Invoke ("OpenHeroSelection", 0.1f);
	}

	private void OpenHeroSelection() {
		this.arenaManager.OpenHeroSelection (this.enemyMatch);
	}

	/// <summary>
	/// The local player's avatar goes to sprite, and the opponent's goes to overrideSprite; any
	/// other ID is ignored.
	/// </summary>
	public void OnAvatarUpdated(string userID, Sprite newAvatar) {
		Core.Class.SaveGame.SaveGame sg = App.getSaveGame ();

		if (userID == sg.getPlayerID()) {
			playerAvatar.sprite = newAvatar;
		}
		else if (userID == enemyID) {
			enemyAvatar.overrideSprite = newAvatar;
		}
	}

	/// <summary>
	/// Polls every second while a countdown runs and every ten seconds after it reaches zero. It
	/// loops until stopped.
	/// </summary>
	public IEnumerator iUpdateTimer() {
		while (true) {
			long seconds = UpdateTimer ();

			if (seconds < 1) {
				yield return new WaitForSeconds(10f);
			}
			else {
				yield return new WaitForSeconds(1f);
			}
		}
	}

	/// <summary>
	/// SecondsTo returns the seconds left until the next match update and writes formatted text
	/// into tmp; the last five characters of that text are shown. Below one second, the timer and
	/// cost groups are hidden, which makes the next click refresh for free.
	/// </summary>
	public long UpdateTimer() {
		string tmp = string.Empty;
		int timer = App.getArenaPlayer ().GetNextMatchsUpdate ();
		long seconds = App.getTime ().SecondsTo ((long) timer, ref tmp, true);
		if (seconds < 1) {
			this.timerText.transform.parent.gameObject.SetActive (false);
			this.refreshCost.transform.parent.gameObject.SetActive(false);
		} else {
			this.timerText.transform.parent.gameObject.SetActive (true);
			this.refreshCost.transform.parent.gameObject.SetActive (true);
			this.timerText.text = tmp.Substring(tmp.Length - 5);
		}

		return seconds;
	}
}
