/*
 * Shows the player's arena summary and the list of opponents, which Init rebuilds from the arena
 * player's data. Each opponent row is cloned from the template and wired to OnClickOpponent. Its
 * avatar is requested from the avatar cache and applied later through OnAvatarUpdated. A coroutine
 * counts down to the next match update: while it runs, a refresh is paid and needs confirmation,
 * and after it ends the refresh is free. Refresh sends a getMatches query and shows the searching
 * panel until Init runs again.
 */
using System.Collections;

using Core.Class;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MatchData = Core.Class.ArenaPlayer.MatchData;
using Core;


public class MatchupManager : MonoBehaviour
{
	public ArenaManager arenaManager;
	public Text playerName;
	public Text playerMMR;
	public Text playerRank;
	public Transform opponentsContent;
	public GameObject searchingPanel;
	public GameObject mainPanel;
	public GameObject refreshCostGO;
	public GameObject timerPanel;
	public Text timer;
	public Text refreshCost;
	public GameObject template;
	/// <summary>
	/// Holds one image per user ID; when a user appears twice, only the first row's avatar is
	/// registered and updated.
	/// </summary>
	public Dictionary<string, Image> userDictionary;

	private RectTransform rectContent;

	private bool timerActive;

	public void Awake()
	{
		template.SetActive(false);
		rectContent = opponentsContent.GetComponent<RectTransform>();
	}

	/// <summary>
	/// Restarts the countdown and scrolls the list back to the top, and if the searching panel is
	/// still showing, switches to the main panel.
	/// </summary>
	public void OnEnable()
	{
		TimerActive = true;
		if(rectContent)
			rectContent.anchoredPosition = Vector2.zero;

		if (searchingPanel.activeInHierarchy == true)
		{
			searchingPanel.SetActive(false);
			mainPanel.SetActive(true);
		}
	}

	/// <summary>
	/// Turning it on stops any running coroutine before starting the countdown, so only one ticks.
	/// Turning it off hides the cost and the timer, and the loop exits at its next check.
	/// </summary>
	public bool TimerActive
	{
		set
		{
			timerActive = value;
			refreshCostGO.SetActive(timerActive);
			timerPanel.SetActive(timerActive);
			if(timerActive)
			{
				StopAllCoroutines();
				StartCoroutine(iUpdateTimer());
			}
		}
		get { return timerActive; }
	}

    public void Init()
	{
		if(rectContent)
			rectContent.anchoredPosition = Vector2.zero;	

		ArenaPlayer.Data data = App.getArenaPlayer().data;

		// Without arena data or info, the method returns and the panels stay as they were.
		if(data == null)
			return;
		if(data.info == null)
			return;

		if (userDictionary == null)
		{
			userDictionary = new Dictionary<string, Image>();
		}

		playerName.text = !string.IsNullOrEmpty(App.getNetworkManager().displayName) ? 
						   App.getNetworkManager().displayName : App.T("guest");
		playerMMR.text = data.info.mmr.ToString("N0", App.getCultureInfo());
		playerRank.text = data.info.rank.ToString("N0", App.getCultureInfo());
		refreshCost.text = App.getGameConfigData().arena.updateCost.ToString();

		// A null match list keeps the existing rows but still reveals the main panel.
		if(data.matches != null)
		{
			userDictionary = new Dictionary<string, Image>();
			Util.DeleteChilds(opponentsContent, template);

			foreach(MatchData match in data.matches)
			{
				GameObject opponentObject = null;
				// A failure while building one row hides that row and the loop moves on to the
				// remaining matches.
				try {
					opponentObject = Instantiate(template);
					opponentObject.SetActive(true);
					OpponentItemScript opponent = opponentObject.GetComponent<OpponentItemScript>();
					opponent.transform.SetParent(opponentsContent, false);
					opponent.Init(match);
					opponent.button.onClick.AddListener(() =>
					{
						OnClickOpponent(opponent);
					});

					if (!string.IsNullOrEmpty(match.info.userID) && !userDictionary.ContainsKey(match.info.userID))
					{
						userDictionary.Add(match.info.userID, opponent.avatar);
						App.getAvatarCache().QueryAvatarInfo(match.info.userID, match.info.avatar);
					}
				} catch (System.Exception) {
					if (opponentObject != null) {
						opponentObject.SetActive (false);
					}
				}
			}
		}

		searchingPanel.SetActive(false);
		mainPanel.SetActive(true);

		// Unity cannot start a coroutine on an inactive object, so the timer is started here only
		// when active; OnEnable starts it otherwise.
		if(gameObject.activeInHierarchy)
		{
			TimerActive = true;
		}
	}

	/// <summary>
	/// While the countdown runs, a refresh costs updateCost and asks for confirmation first; after
	/// the countdown ends, it is sent free and at once.
	/// </summary>
	public void clickRefresh()
	{
		if(TimerActive)
		{
			App.ShowModalPanel(App.T("refreshOpponents"), App.T("refreshOpponentsMsg").Replace("{amount}", App.getGameConfigData().arena.updateCost.ToString()), App.T("ok"), () =>
			{
				Refresh(false);
			}, App.T("no"), CancelRefresh, ModalPanelManager.Avatar.COLONEL, string.Empty, string.Empty);
		}
		else
		{
			Refresh(true);
		}
	}

	private void Refresh(bool free)
	{
		App.PlayUI(AudioCommon.ui_generic_click);
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.RefreshOpponents))
			return;

		searchingPanel.SetActive(true);
		mainPanel.SetActive(false);
		Dictionary<string, System.Object> data = new Dictionary<string, System.Object>(); 
		data.Add("command", "getMatches");
		data.Add("params", ((!free) ? "pay" : "free"));
		App.getNetworkManager().queryEvent("ArenaManager", data, "getMatches", 0.2f);

		if(free)
		{
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "freeRefreshMatches");
		}
		else
		{
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.buy, "payRefreshMatches");
		}
	}

	private void CancelRefresh()
	{
		Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "refreshMatches");
	}

	public void OnClickOpponent(OpponentItemScript match)
	{
		App.PlayUI( AudioCommon.ui_generic_click );
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.BattleOpponent, match.gameObject))
			return;

		if (match.Locked)
		{
			App.ShowModalPanel(App.T("battle"), App.T("battleAlready"), ModalPanelManager.Avatar.COLONEL, string.Empty);
			return;
		}

		arenaManager.OpenHeroSelection(match.matchInfo);
	}

	/// <summary>
	/// Returns the view to the searching state with no opponent rows until the next Init.
	/// </summary>
	public void Reset()
	{
		Util.DeleteChilds(opponentsContent, template);
		searchingPanel.SetActive(true);
		mainPanel.SetActive(false);
	}

	public void OnAvatarUpdated(string userID, Sprite newAvatar)
	{
		if (userDictionary == null)
		{
			userDictionary = new Dictionary<string, Image>();
		}
		
		Image userItem;
		
		if (userDictionary.TryGetValue(userID, out userItem))
		{
			userItem.sprite = newAvatar;
		}
	}

	/// <summary>
	/// Each second it asks for the seconds left until the next match update and shows the last five
	/// characters of the formatted label. Once fewer than 1 second remains, TimerActive turns
	/// false. The label is still written and one more second passes before the loop exits, leaving
	/// refreshes free.
	/// </summary>
	public IEnumerator iUpdateTimer()
	{
		string label = string.Empty;
		while(TimerActive)
		{
			int seconds = App.getArenaPlayer().GetNextMatchsUpdate();
			long sec = App.getTime().SecondsTo(seconds, ref label, true);
			if(sec < 1)
			{
				TimerActive = false;
			}
			timer.text = label.Substring(label.Length - 5);
			yield return new WaitForSeconds(1);
		}
	}
}
