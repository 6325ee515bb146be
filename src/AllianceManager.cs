/*
 * Acts as the root of the alliance window. Open loads the prefab, keeps its parameters in static
 * fields and registers the instance with the network manager. Start then reads those parameters in
 * iProcessOpenParams to show either the find/create screen or the headquarters. The sub-panels are
 * serialized references, and the navigation methods switch between them. ClosePopups steps back
 * one level at a time in a fixed order, and Close destroys the window when nothing is left to
 * close. OnNetworkResponse routes each server reply by its uid to the matching panel. OnDestroy
 * removes the registration.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using static Core.ChatLog;
using Core.Network;
using UnityEngine;
using UnityEngine.UI;

public class AllianceManager : MonoBehaviour
{
	#region clean avatars

	/// <summary>
	/// All three panels share one try block, so an exception in one skips those after it. The
	/// exception is discarded.
	/// </summary>
	public void OnAvatarUpdated(string userID, Sprite newSprite){
		try{
			rankingManager.OnAvatarUpdated(userID,newSprite);
			members.OnAvatarUpdated(userID,newSprite);
			join.OnAvatarUpdated(userID,newSprite);
		}
		catch(System.Exception){}
	}
	#endregion

	#region Enum

	/// <summary>
	/// Ranks count up from None = 0. AllianceMemberItem lowercases these names to use as
	/// translation keys.
	/// </summary>
	public enum AllianceRanks
	{
		None = 0,
		Commander,
		Captain,
		Soldier,
	};

	#endregion

	#region Attributes

	public Text title;

	public GameObject findCreate;
	public AllianceSearchManager search;
	public AllianceCreateManager create;
	public AllianceJoinManager join;
	public AllianceMainManager main;
	public ChestRewardManager chest;
	public AllianceProfileManager profile;
	public AllianceMembersManager members;
	public AllianceEmblemManager emblems;
	public RankingManagerV2 rankingManager;
	public ChatIcon chat;
	public GameObject darkPanel;

	public NotificationMark pendingRequest;

    /// <summary>
    /// Set by Open before the new instance exists. iProcessOpenParams reads them and then sets
    /// s_openParams to null.
    /// </summary>
    public static string[] s_openParams;
    public static string _fromScreen;

	#endregion

	#region Methods

	/// <summary>
	/// Screen-name-to-case table, created on the first SyncTitle call and shared by all instances.
	/// </summary>
	static Dictionary<string, int> map;

	public static void Open(string[] paramList, string fromScreen = null) {
		s_openParams = paramList;
        _fromScreen = fromScreen;
		string path = "UI/Windows/Alliance/AllianceManager";
		GameObject obj = (GameObject)Object.Instantiate(VResources.Load<GameObject>(path));

		// If loading the prefab gives nothing, the statics are still set and no instance is
		// registered.
		if(!obj)
			return;

		obj.name = "Runtime - AllianceCanvas";

		var _manager = obj.GetComponent<AllianceManager>();
		if(_manager) {
			// OnDestroy later clears this registration by passing null.
			App.getNetworkManager().SetAllianceManager(_manager);
		}
	}

    // Use this for initialization
    public void Start()
    {
        Canvas canvas = GetComponentInChildren<Canvas>();
        if (canvas)
            canvas.worldCamera = Camera.main;

        // The open parameters are handled after Start, once all sub-panel references are
        // available.
        StartCoroutine(iProcessOpenParams());
    }

    public void ChatClick()
    {
		// Chat opens only when the tutorial manager accepts a Chat event at this point.
		if (App.getTutorialManager().expectedEvent (TutorialManager.Events.Chat)) {
			ChatCanvas.Open ();
		}
    }

    public void FindAlliance()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        search.gameObject.SetActive(true);
        findCreate.SetActive(false);
    }

    public void CreateAlliance()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        create.gameObject.SetActive(true);
        findCreate.SetActive(false);
    }

    public void OpenChestRewards()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        chest.OpenChest("alliance", main.ChestLvl);
    }

    public void OpenChestInfo()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        chest.ShowInfo();
    }

    public void OpenAllianceProfile()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        profile.gameObject.SetActive(true);
        main.gameObject.SetActive(false);
    }

    public void OpenAllianceMembers()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        members.gameObject.SetActive(true);
        main.gameObject.SetActive(false);
    }

    public void OpenEmblems(int emblemID, bool forceOpen)
    {
        string id = App.getSaveGame().getPlayerID();
        // Soldiers cannot open the emblem picker unless forceOpen is set.
        if (!forceOpen && ClanManager.isSoldier(id))
            return;

        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        emblems.OpenDialog(emblemID, forceOpen);
    }

    public void ShowingAlliance(ClanExtraData allianceInfo)
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        // UpdateInfo activates the join panel itself. Here only the search panel is hidden.
        join.UpdateInfo(allianceInfo);
        search.gameObject.SetActive(false);
    }

    public void ClosingEmblems(int emblemID)
    {
        // Only panels currently shown receive the chosen emblem.
        if (create.gameObject.activeInHierarchy)
            create.SyncEmblem(emblemID);
        if (profile.gameObject.activeInHierarchy)
            profile.SyncEmblem(emblemID);
    }

    /// <summary>
    /// Closes one panel per call, checking in a fixed order, and returns true if it closed
    /// something. For example, with the join panel open, the player goes back to search with the
    /// "find" title. It returns false when only the base screens remain.
    /// </summary>
    public bool ClosePopups()
    {
		if (rankingManager.gameObject.activeInHierarchy) {
			darkPanel.SetActive (false);
			rankingManager.gameObject.SetActive (false);
			return true;
		}
        if (emblems.gameObject.activeInHierarchy)
        {
            emblems.Close(false);
            return true;
        }
        if (search.gameObject.activeInHierarchy)
        {
            search.gameObject.SetActive(false);
            findCreate.SetActive(true);
            SyncTitle("findCreate");
            return true;
        }
        if (create.gameObject.activeInHierarchy)
        {
            create.Close();
            findCreate.SetActive(true);
            SyncTitle("findCreate");
            return true;
        }
        if (join.gameObject.activeInHierarchy)
        {
			join.gameObject.SetActive(false);
            search.gameObject.SetActive(true);
            SyncTitle("find");
            return true;
        }
        if (chest.gameObject.activeInHierarchy)
        {
            chest.Close(false);
            return true;
        }
        if (profile.gameObject.activeInHierarchy)
        {
            profile.gameObject.SetActive(false);
            main.gameObject.SetActive(true);
            SyncTitle("main");
            return true;
        }
        if (members.gameObject.activeInHierarchy)
        {
            members.gameObject.SetActive(false);
            main.gameObject.SetActive(true);
            SyncTitle("main");
            return true;
        }

        return false;
    }

    public void Close()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_back_click);
		// Back is ignored unless the tutorial expects it. The window is destroyed only when no
		// popup was left to close.
		if (App.getTutorialManager().expectedEvent (TutorialManager.Events.Back)) {
			if (!ClosePopups())
				Destroy (gameObject);
		}
    }
    
    public void CloseAll()
    {
		if (App.getTutorialManager().expectedEvent (TutorialManager.Events.Back)) {
			Destroy (gameObject);
		}
    }

    public void Reset()
    {
        findCreate.SetActive(false);
        search.gameObject.SetActive(false);
        create.Close();
        join.gameObject.SetActive(false);
        PlayerDetailInfo playerDetailInfos = App.getNetworkManager().GetPlayerDetailInfoManager();
        // Casting to UnityEngine.Object uses Unity's equality, which also treats destroyed objects
        // as null.
        if ((UnityEngine.Object)playerDetailInfos != (UnityEngine.Object)null && playerDetailInfos.gameObject.activeInHierarchy) {
            playerDetailInfos.Close();
        }
    }

    public void SyncTitle(string screen)
    {
        // Names missing from the map, and null, leave the title unchanged.
        if (map == null) map = new Dictionary<string, int>(7) {
            { "findCreate", 0 },
            { "find", 1 },
            { "create", 2 },
            { "join", 3 },
            { "main", 4 },
            { "profile", 5 },
            { "members", 6 }
        };

        int value;
        if (screen != null && map.TryGetValue(screen, out value)) switch (value) { 
            case 0:
                title.text = App.T("alliance");
                break;
            case 1:
                title.text = App.T("allianceFind");
                break;
            case 2:
                title.text = App.T("allianceCreate");
                break;
            case 3:
                title.text = App.T("allianceInfo");
                break;
            case 4:
                // Cases 4 and 6 read ClanManager.clan.teamName, so the player's clan must be
                // loaded before those screens are titled.
                title.text = ClanManager.clan.teamName + " - " + App.T("allianceHeadquarters");
                break;
            case 5:
                title.text = App.T("allianceProfile");
                break;
            case 6:
                title.text = ClanManager.clan.teamName;
                break;
        }
    }

    public void OnDestroy()
    {
        App.getNetworkManager().SetAllianceManager(null);

        Runner runner = App.getNetworkManager().GetRunner();
        // Tells the runner, when there is one, that the alliance overlay has closed.
        if (runner != null)
            runner.OnOverlayEvent("close", "alliance");
    }

    public void OpenRanking()
    {
        Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
        // Closes the topmost popup first so the ranking panel opens over the dark backdrop. Only
        // one popup is closed per call.
        ClosePopups();
		darkPanel.SetActive (true);
		rankingManager.OpenTab(RankType.TopAlliances);
        Analytics.Send_Navigation(Analytics.paramScreen.arena_ranking);
    }
    #endregion

    IEnumerator iProcessOpenParams()
    {
        if (s_openParams != null)
        {
            string sectionName = Util.TryGetValue(s_openParams, 0);
            string param1 = Util.TryGetValue(s_openParams, 1);
            // Cleared right away so the same parameters are handled only once.
            s_openParams = null;

            switch (sectionName) {
                case "noClan":
                    SyncTitle("findCreate");
                    findCreate.SetActive(true);
                    // The pending badge shows only when the second parameter is exactly "pending".
                    pendingRequest.Show = (!string.IsNullOrEmpty(param1) && param1.CompareTo("pending") == 0);
                    break;
                case "main":
                    main.gameObject.SetActive(true);
                    break;
            }
        }
        yield break;
    }

    public bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
    {
        string Error = response.Error;

        // Name checks are handled before the general error path. CheckClanName is always handled
        // here, and CreateClan only when its error is invalidTeamName. A name counts as valid when
        // the error is empty.
        if (uid.CompareTo("CheckClanName") == 0 || (
            uid.CompareTo("CreateClan") == 0 && !string.IsNullOrEmpty(Error) &&
            Error.CompareTo("invalidTeamName") == 0
            ))
        {
            create.CheckValidName(string.IsNullOrEmpty(Error));
            return true;
        }

        // Any other error is shown in a modal, using the error string as its translation key.
        if (!string.IsNullOrEmpty(Error))
        {
            App.ShowModalPanel(App.T("alliance"),
                               string.Format(App.T(Error)),
                               ModalPanelManager.Avatar.COLONELERROR);
            return true;
        }

        if (uid.CompareTo("CreateClan") == 0)
        {
            // Creation is confirmed only when the returned owner id matches the local player.
            if (sReward != null && sReward.clan != null && sReward.clan.owner != null &&
                sReward.clan.owner.id.CompareTo(App.getSaveGame().getPlayerID()) == 0)
            {
                AllianceMsgManager.Open(new[] {"created"});
            }
            else
            {
                App.ShowModalPanel(App.T("alliance"), App.T("allianceCreationError"),
                                      ModalPanelManager.Avatar.COLONELERROR);
            }
        }
        else if (uid.CompareTo("ExitClan") == 0)
        {
            AllianceMsgManager.Open(new[] {"quit"});

            // The promote analytics event is sent only when the reply's source names ExitClan and
            // carries a uid.
            if (sReward != null && sReward.source != null && !string.IsNullOrEmpty(sReward.source.gsEvent) &&
                sReward.source.gsEvent.CompareTo("ExitClan") == 0 && !string.IsNullOrEmpty(sReward.source.uid))
                Analytics.Send_ClanPromote(sReward.source.uid, ClanManager.isCaptain(sReward.source.uid));

            Analytics.Send_ClanExit();
        }
        else if (uid.CompareTo("JoinClan") == 0)
        {
            if (sReward != null && sReward.clanJoinRequest != null && !string.IsNullOrEmpty(sReward.clanJoinRequest.status))
            {
                AllianceMsgManager.Open(new[] {sReward.clanJoinRequest.status});
            }
        }
        else if (uid.CompareTo("GetClanRequestInfo") == 0 || uid.CompareTo("CleanJoinRequest") == 0 || uid.CompareTo("SearchClan") == 0)
        {
            search.SyncUI(uid, sReward);
        }
        else if (uid.CompareTo("GetClanMembers") == 0)
        {
            join.SyncUI(uid, sReward);
        }
        else if (uid.CompareTo("UpdateClan") == 0)
        {
            emblems.SyncUI();
            profile.SyncUI();
        }
        else if (uid.CompareTo("PlayerAction") == 0)
        {
            PlayerDetailInfo playerDetailInfos = App.getNetworkManager().GetPlayerDetailInfoManager();
            if ((UnityEngine.Object)playerDetailInfos != (UnityEngine.Object)null && playerDetailInfos.gameObject.activeInHierarchy) {
                playerDetailInfos.Close();
            }

            if (sReward != null && sReward.clanJoinRequest != null)
            {
                members.SyncUI(sReward.clanJoinRequest);
            }
        }
        else if (uid.CompareTo("JoinRequestResponse") == 0)
        {
            PlayerDetailInfo playerDetailInfos = App.getNetworkManager().GetPlayerDetailInfoManager();
            if ((UnityEngine.Object)playerDetailInfos != (UnityEngine.Object)null && playerDetailInfos.gameObject.activeInHierarchy) {
                playerDetailInfos.Close();
            }

            if (sReward != null && sReward.clanJoinRequest != null)
            {
                members.SyncUI(sReward.clanJoinRequest);
            }
        }
        else if (uid.CompareTo("ReportClan") == 0)
        {
            ToastManager.Show(App.T("allianceReportConfirm"));
            // The report analytics event is sent only when the source names ReportClan and has a
            // uid.
            if (sReward != null && sReward.source != null && !string.IsNullOrEmpty(sReward.source.gsEvent) &&
                sReward.source.gsEvent.CompareTo("ReportClan") == 0 && !string.IsNullOrEmpty(sReward.source.uid))
                Analytics.Send_ClanReport(sReward.source.uid);
        }

        // Returns true for every uid, including those no branch handles.
        return true;
    }

    public void OnNewMessage(GameSparks.Api.Messages.TeamChatMessage message)
    {
        try
        {
            if (chat)
            {
                // Converts the network message into a ChatLog.Item. Any exception is discarded.
                chat.ShowMessage(new ChatLog.Item(message));
            }
        }
        catch (System.Exception)
        {
        }
    }

    public void OnNewMessage(ChatLog.Item message)
    {
        try
        {
            if (chat)
            {
                // Passes a new Item built from the received one, not the original object.
                chat.ShowMessage(new ChatLog.Item(message));
            }
        }
        catch (System.Exception)
        {
        }
    }
}
