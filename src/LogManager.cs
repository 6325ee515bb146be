/*
 * Builds the arena attack and defense history list and switches between its two tabs. OnEnable
 * either sends a log request and leaves the rebuild to a later Init call, or calls Init directly.
 * Init rebuilds the rows from the arena player's log, newest first, and opens the defense tab when
 * the onlineAttacked badge is set. Each row is indexed by match ID for tab filtering and by rival
 * ID for avatar updates, which OnAvatarUpdated applies after the avatar cache is queried. Revenge
 * clicks pass tutorial and lock checks before hero selection opens.
 */
using Core.Class;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using ArenaPlayerHistory = Core.Class.ArenaPlayer.ArenaPlayerHistory;
using ArenaPlayerHistoryDetail = Core.Class.ArenaPlayer.ArenaPlayerHistoryDetail;
using Core;

public class LogManager : MonoBehaviour
{
	public ArenaManager arenaManager;
	public GameObject searchingPanel;
	public GameObject mainPanel;
	public ButtonEx attackButton;
	public ButtonEx defenseButton;
	public GameObject attackSelected;
	public GameObject defenseSelected;
	public GameObject scrollLog;
	public GameObject noResults;
	public GameObject template;
	public Transform logContent;
	public Sprite defenseOKSprite;
	public Sprite defenseNOKSprite;
	public Sprite attackOKSprite;
	public Sprite attackNOKSprite;
	/// <summary>
	/// Maps a rival ID to every avatar image showing that rival, because one rival can appear in
	/// several rows.
	/// </summary>
	private Dictionary<string, List<Image>> userDictionary;

	/// <summary>
	/// Maps a match ID to its row; FilterLog walks only the rows registered here.
	/// </summary>
	private Dictionary<string, LogItemScript> mLogDictionary;

    /// <summary>
    /// Stops Init from rebuilding twice; OnEnable clears it whenever a new log query is sent, so
    /// the next Init rebuilds.
    /// </summary>
    private bool isInitialized;

    public enum ResultType
    {
        Attack,
        Defense
    };

	public void Awake()
	{
		// The template stays hidden; each clone is activated on its own in FillLogItem.
		template.SetActive(false);
		mLogDictionary = new Dictionary<string, LogItemScript>();
		userDictionary = new Dictionary<string, List<Image>>();

		attackButton.onClick.AddListener(() =>
		{
			SwitchTab(ResultType.Attack, true);
		});

		defenseButton.onClick.AddListener(() =>
		{
			SwitchTab(ResultType.Defense, true);
		});

		// These loads replace any sprites assigned in the inspector.
		defenseOKSprite = VResources.Load<Sprite>("UI/Windows/Arena/Data/Defense_OK");
		defenseNOKSprite = VResources.Load<Sprite>("UI/Windows/Arena/Data/Defense_NOK");
		attackOKSprite = VResources.Load<Sprite>("UI/Windows/Arena/Data/Fight_OK");
		attackNOKSprite = VResources.Load<Sprite>("UI/Windows/Arena/Data/Fight_NOK");

        isInitialized = false;
	}
	public void OnEnable()
	{
        // When the check allows a send, the log is requested and the list waits for a later Init
        // call; otherwise the log already held is shown at once.
        if (App.getNetworkManager().checkSendOptimized(180, "ArenaManager", "getLog"))
        {
            Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
            data.Add("command", "getLog");
            App.getNetworkManager().queryEventOptimized(180, "ArenaManager", data, "getLog", 0.2f);

            isInitialized = false;
        }
        else
            Init();
	}

    public void Init()
    {
        if (isInitialized)
            return;

		if (mLogDictionary != null)
			mLogDictionary.Clear();
		if (userDictionary != null)
			userDictionary.Clear();

		Util.DeleteChilds(logContent, template);

		ArenaPlayerHistory arenaLog = App.getArenaPlayer().GetLog();

		List<ArenaPlayerHistoryDetail> attacks = new List<ArenaPlayerHistoryDetail>(arenaLog.attacks.Values);
		List<ArenaPlayerHistoryDetail> defenses = new List<ArenaPlayerHistoryDetail>(arenaLog.defenses.Values);

		// Newest first. Entries with no closed record sort after closed ones, in arbitrary
		// order among themselves; FillLogItem skips them anyway.
		attacks.Sort((ArenaPlayerHistoryDetail attack1, ArenaPlayerHistoryDetail attack2) =>
		{
			// false.CompareTo(true) is negative, so a closed entry (null test false) sorts before
			// an open one (true).
			if(attack1.closed == null || attack2.closed == null)
				return (attack1.closed == null).CompareTo(attack2.closed == null);
			// The arguments are swapped so larger timestamps come first; for example ts 500 sorts
			// before ts 300.
			return attack2.closed.ts.CompareTo(attack1.closed.ts);
		});

		defenses.Sort((ArenaPlayerHistoryDetail defense1, ArenaPlayerHistoryDetail defense2) =>
		{
			if(defense1.closed == null || defense2.closed == null)
				return (defense1.closed == null).CompareTo(defense2.closed == null);
			return defense2.closed.ts.CompareTo(defense1.closed.ts);
		});
		
		foreach (ArenaPlayerHistoryDetail attack in attacks)
		{
			FillLogItem(attack, ResultType.Attack);
		}

		foreach (ArenaPlayerHistoryDetail defense in defenses)
		{
			FillLogItem(defense, ResultType.Defense);
		}

		// This call leaves initialized false, so no click sound or analytics event fires on the
		// automatic tab choice.
		if (App.getSaveGame().getBadgeStatus ("onlineAttacked")) {
			SwitchTab (ResultType.Defense);
		} else {
			SwitchTab (ResultType.Attack);
		}

		searchingPanel.SetActive(false);
		mainPanel.SetActive(true);
        isInitialized = true;
	}

	/// <summary>
	/// Entries with no closed record produce no row. Each row is cloned from the template and
	/// parented without keeping its world position, so the layout places it. It is then wired to
	/// OnClickRevenge, given its watermark and indexed for filtering and avatar updates.
	/// </summary>
	public void FillLogItem(ArenaPlayerHistoryDetail logDetail, ResultType logType)
	{
		if(logDetail.closed == null)
			return;

		GameObject logItemObject = Instantiate(template);
		logItemObject.SetActive(true);
		string id = logDetail.arenaMatchID;
		LogItemScript logItem = logItemObject.GetComponent<LogItemScript>();
		logItem.transform.SetParent(logContent, false);
		logItem.Init(logDetail, logType);
		logItem.revengeBtn.onClick.AddListener(() =>
		{
			OnClickRevenge(logItem);
		});
		FillWaterMark(logItem);
		mLogDictionary[id] = logItem;

		if (!string.IsNullOrEmpty(logDetail.rivalID))
		{
			if(!userDictionary.ContainsKey(logDetail.rivalID))
			{
				List<Image> userItemList = new List<Image>();
				userItemList.Add(logItem.avatar);
				userDictionary.Add(logDetail.rivalID, userItemList);
			}
			else
			{
				userDictionary[logDetail.rivalID].Add(logItem.avatar);
			}
		}

		// The images registered above receive the avatar when OnAvatarUpdated is called for this
		// rival ID.
		App.getAvatarCache().QueryAvatarInfo(logDetail.rivalID, logDetail.rivalAvatar);
	}

	/// <summary>
	/// Only the button listeners in Awake pass initialized as true, which adds the click sound and
	/// analytics. Opening the defense tab stores the current defense count in PlayerPrefs as the
	/// number seen.
	/// </summary>
	public void SwitchTab(ResultType tab, bool initialized = false)
	{
		if(initialized)
		{
			App.PlayUI(AudioCommon.sfx_shw_ui_general_click);
			Analytics.Send_GuiInteraction(Analytics.paramGuiAction.swapMenu, tab.ToString());
		}

		attackSelected.SetActive(false);
		defenseSelected.SetActive(false);
		switch(tab)
		{
			case ResultType.Attack:
				attackSelected.SetActive(true);
				break;
			case ResultType.Defense:
				defenseSelected.SetActive(true);
				PlayerPrefs.SetInt(Constants.PLAYER_PREFS_SEEN_DEFENSES, App.getArenaPlayer().GetArenaDefenses());
				PlayerPrefs.Save();
				break;
		}
		FilterLog(tab);
		App.getTutorialManager().showMsg();
	}

	/// <summary>
	/// Shows the rows of the given type and hides the rest. When none match, it swaps the scroll
	/// view for the no-results panel; for example, with only attack rows, the defense tab shows
	/// noResults.
	/// </summary>
	public void FilterLog(ResultType type)
	{
		bool empty = true;
		foreach(KeyValuePair<string, LogItemScript> logItem in mLogDictionary)
		{
			if(logItem.Value.type == type)
			{
				logItem.Value.gameObject.SetActive(true);
				empty = false;
			}
			else
			{
				logItem.Value.gameObject.SetActive(false);
			}
		}

		if(empty)
		{
			scrollLog.SetActive(false);
			noResults.SetActive(true);
		}
		else
		{
			scrollLog.SetActive(true);
			noResults.SetActive(false);
		}
	}

    /// <summary>
    /// Results other than "W" or "L" leave the template's watermark sprite unchanged.
    /// </summary>
    private void FillWaterMark(LogItemScript item)
	{
		if(item == null || item.logInfo == null || item.logInfo.closed == null)
			return;

		if (item.type == ResultType.Attack)
		{
			if(item.logInfo.closed.result.CompareTo("W") == 0)
			{
				item.watermark.sprite = attackOKSprite;
			}
			else if(item.logInfo.closed.result.CompareTo("L") == 0)
			{
				item.watermark.sprite = attackNOKSprite;
			}
		}
		else if (item.type == ResultType.Defense)
		{
			if(item.logInfo.closed.result.CompareTo("W") == 0)
			{
				item.watermark.sprite = defenseOKSprite;
			}
			else if(item.logInfo.closed.result.CompareTo("L") == 0)
			{
				item.watermark.sprite = defenseNOKSprite;
			}
		}
	}

	/// <summary>
	/// Updates every image registered for the user and ignores unknown IDs; the null check keeps a
	/// call before Awake from throwing.
	/// </summary>
	public void OnAvatarUpdated(string userID, Sprite newAvatar)
	{
		if(userDictionary == null)
		{
			userDictionary = new Dictionary<string, List<Image>>();
		}

		List<Image> userItem;

		if (userDictionary.TryGetValue(userID, out userItem))
		{
			foreach (Image avatar in userItem)
			{
				avatar.sprite = newAvatar;
			}
		}
	}

	/// <summary>
	/// The tutorial can reject the click, and a locked row shows a modal instead of opening hero
	/// selection.
	/// </summary>
	public void OnClickRevenge( LogItemScript logItem )
	{
		App.PlayUI( AudioCommon.ui_generic_click );
		if (!App.getTutorialManager().expectedEvent(TutorialManager.Events.BattleOpponent))
			return;

		if (logItem.Locked)
		{
			App.ShowModalPanel(App.T("revenge"), App.T("revengeAlready"), ModalPanelManager.Avatar.COLONEL, string.Empty);
			return;
		}

		arenaManager.OpenHeroSelection(logItem.logInfo);
	}
}
