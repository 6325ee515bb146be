/*
 * Keeps a static client copy of the player's own clan in clan, plus a per-team cache in
 * mAllianceInfoDict, and builds the server queries that change them. UpdateClanInfo merges server
 * data into clan. The local edits (officers, kicks, accepted requests) change that same object
 * directly, without sending anything. The rank helpers compare an id against the owner and the
 * officers dictionary, so they expect clan, its owner and its extraData to be set. Each query
 * method sends a "command" dictionary under the "ClanManager" event, and OnNetworkResponse drops
 * error responses and forwards the rest to Runner.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Facebook.Unity;
using Core.Network;

public class ClanManager : Runner {
	//						id(TEAM10)  clanInfo
	public static Dictionary<string, ClanData> mAllianceInfoDict;

	[Serializable]
	public class ClanData
	{
		public string teamId;
		public string teamName;
		public SocialPlayer owner;
		public List<SocialPlayer> members;		// user dict
		public ClanExtraData extraData;			// values passed on params
		public ClanSeasonInfo seasonInfo;		// Current Season
		public List<ChestRewards> rewards;		// Rewards of the team (controlled by GameSparks)

		/// <summary>
		/// Only the name and extra data come from the caller. teamId starts as "none", and owner,
		/// members, seasonInfo and rewards stay null, so a freshly built ClanData serialized for
		/// CreateClan carries just these values.
		/// </summary>
		public ClanData(string _name, ClanExtraData x) {
			// los demas datos se definen en el servidor
			teamId = "none";
			teamName = _name;
			extraData = new ClanExtraData(x);
		}
	}
	/// <summary>
	/// Null until the first UpdateClanInfo. ResetClanInfo clears its fields but keeps the object,
	/// so the next update merges into it instead of replacing it.
	/// </summary>
	public static ClanData clan;
	public static ClanExtraData tempRequestInfo;	// to use on ClanRequestMenuManager

	/// <summary>
	/// The first call adopts the passed object itself. Later calls copy only fields that are
	/// non-null or non-empty, so a partial response never erases stored data. For example, a
	/// teamName of "" keeps the old name. A field therefore cannot be cleared through this method.
	/// </summary>
	public static void UpdateClanInfo(ClanData clanInfo) {
		if (clanInfo == null) return;

		if (clan == null) {
			clan = clanInfo;
		} else {
			if (!string.IsNullOrEmpty(clanInfo.teamId)) clan.teamId = clanInfo.teamId;
			if (!string.IsNullOrEmpty(clanInfo.teamName)) clan.teamName = clanInfo.teamName;
			if (clanInfo.owner != null) clan.owner = clanInfo.owner;
			if (clanInfo.members != null) clan.members = clanInfo.members;
			if (clanInfo.extraData != null) clan.extraData = clanInfo.extraData;
			if (clanInfo.seasonInfo != null) clan.seasonInfo = clanInfo.seasonInfo;
			if (clanInfo.rewards != null) clan.rewards = clanInfo.rewards;
		}
	}

	//************************
	// retorna los miembros de la alianza 
	// (para el Despliegue de los cofres de alianza)
	//************************
	public static List<SocialPlayer> getAllianceMembers(string teamID)
	{
		// si no esta cargado
		if (mAllianceInfoDict == null)
		{
			// The first call after startup always returns null, because the new dictionary is
			// empty.
			mAllianceInfoDict = new Dictionary<string, ClanData>();
			return null;
		}

		ClanManager.ClanData ally;
		// TryGetValue leaves ally null when the team is not cached. A null teamID would throw
		// ArgumentNullException.
		mAllianceInfoDict.TryGetValue(teamID, out ally);

		// no esta cargado
		if (ally == null) return null;
		

		// ordenar la lista de jugadores

		if (ally != null && ally.owner != null && ally.members != null && ally.members.Count>0 && ally.extraData != null && ally.extraData.officers != null)
		{
			// establecer "Rank" de cada miembro de la alianza
			foreach (SocialPlayer p in ally.members)
				p.rank = GetMemberRank(p.id,ally);
		
			// Ordenar por puntos de clan
			ally.members.Sort(delegate(SocialPlayer p1, SocialPlayer p2) {
				int _v;
				// Sorts by clanPoints in descending order, so 80 comes before 50. On equal points
				// it sorts by ascending rank enum value. The list is sorted in place, so the
				// cached ClanData is reordered too.
				_v = p2.getSharedInfo().clanPoints.CompareTo(p1.getSharedInfo().clanPoints);
				if (_v == 0) _v = p1.rank.CompareTo(p2.rank); 
				return _v;
			});
		}
		
		// Returned even when the rank and sort step was skipped because owner, members or officers
		// were missing. In that case it keeps its stored order and may be null.
		return ally.members;
	}

	//***********************
	// Maneja agregar, quitar officers
	//***********************

	public static void AddOfficer(string playerID)
	{
		// The timestamp is App.getTime().Now() divided by 1000 and truncated to int. The indexer
		// overwrites an existing entry, so adding the same player again refreshes the time.
		ClanOfficerData officer = new ClanOfficerData((int)(App.getTime().Now() / 1000));
		clan.extraData.officers[playerID] = officer;
	}

	public static void RemoveOfficer(string playerID)
	{
		// Removing an id that is not an officer does nothing.
		clan.extraData.officers.Remove(playerID);
	}

	public static void KickMember(string playerID)
	{
		// just remove from lists locally
		clan.extraData.officers.Remove(playerID);
		{
			// cachedMembers goes down once for each kick, officer or not, even if the
			// player is not found in members.
			--clan.extraData.cachedMembers;
			
			// Only the first member whose id compares equal is removed. The removal happens after
			// the loop because changing the list inside foreach would throw.
			SocialPlayer player = null;
			
			// Find player
			foreach (SocialPlayer p in clan.members)
			{
				if (p.id.CompareTo(playerID) == 0)
				{
					player = p;
					break;
				}
			}
			
			// si lo encuentra lo remueve
			if (player != null)
				clan.members.Remove(player);
		}
	}

	// Returns usually last received request
	public static SocialPlayer GetRequestPlayerInfo(string playerID)
	{
		SocialPlayer player = null;

		// Returns null when there is no request dictionary or no entry for playerID.
		if (clan.extraData.joinRequests != null)
			clan.extraData.joinRequests.TryGetValue(playerID, out player);

		return player;
	}

	/// <summary>
	/// The matching join request entry is left in place, and RemoveRequest drops it separately.
	/// </summary>
	public static void AcceptRequest(SocialPlayer player)
	{
		++clan.extraData.cachedMembers;
		clan.members.Add(player);
	}

	public static void RemoveRequest(string playerID)
	{
		if (clan.extraData.joinRequests != null)
			clan.extraData.joinRequests.Remove(playerID);
	}

	//******************
	// Determina el rango
	//******************
	public static bool isCommander(string playerID)
	{
		// Requires clan.owner to be set, and ResetClanInfo sets it to null.
		return (clan.owner.id.CompareTo(playerID) == 0);
	}

	public static bool isCaptain(string playerID)
	{
		// An officer key whose value is null does not count as captain. maxOfficers and
		// GetMemberRank follow the same rule.
		return (clan.extraData.officers.ContainsKey(playerID) && clan.extraData.officers[playerID] != null);
	}

	public static bool isSoldier(string playerID)
	{
		// True for any id that is neither owner nor officer, including ids not in the clan at all.
		return (!isCommander(playerID) && !isCaptain(playerID));
	}

	public static bool maxOfficers()
	{
		// Counts the non-null officer entries. For example, with a configured maximum of 3, three
		// non-null entries return true.
		int _n = 0;
		foreach (KeyValuePair<string, ClanOfficerData> o in clan.extraData.officers)
		{
			if (o.Value != null) _n++;
		}
		return (_n >= App.getGameConfigData().clan.maxOfficers);
	}

	
	/// <summary>
	/// The owner check comes first, so an owner also listed in officers still ranks Commander.
	/// </summary>
	public static AllianceManager.AllianceRanks GetMemberRank(string id)
	{
		if (clan.owner.id.CompareTo(id) == 0)
			return AllianceManager.AllianceRanks.Commander;
		else if (clan.extraData.officers.ContainsKey(id) && clan.extraData.officers[id] != null)
			return AllianceManager.AllianceRanks.Captain;
		else
			return AllianceManager.AllianceRanks.Soldier;
	}

	/// <summary>
	/// Same rules as above, but applied to any ClanData, such as the cached entries that
	/// getAllianceMembers ranks.
	/// </summary>
	public static AllianceManager.AllianceRanks GetMemberRank(string id, ClanData clanInfo)
	{
		if (clanInfo.owner.id.CompareTo(id) == 0)
			return AllianceManager.AllianceRanks.Commander;
		else if (clanInfo.extraData.officers.ContainsKey(id) && clanInfo.extraData.officers[id] != null)
			return AllianceManager.AllianceRanks.Captain;
		else
			return AllianceManager.AllianceRanks.Soldier;
	}

	public static bool HasPendingRequests()
	{
		// Each missing level (clan, extraData, joinRequests) or an empty dictionary means no
		// requests. After that, only a non-null value counts.
		if (clan == null) return false;

		if (clan.extraData == null) return false;

		if (clan.extraData.joinRequests == null) return false;

		if (clan.extraData.joinRequests.Count == 0) return false;

		foreach (SocialPlayer player in clan.extraData.joinRequests.Values)
		{
			if (player != null) return true;
		}

		return false;
	}

	/// <summary>
	/// seasonInfo and rewards are left untouched, so IsSeasonOpen can still see the last season
	/// after a reset.
	/// </summary>
	public static void ResetClanInfo()
	{
		if (clan == null) return;

		clan.teamId = null;		// sin ID no es alianza aun
		clan.teamName = null;
		clan.extraData = null;
		clan.owner = null;
		clan.members = null;
	}

	//
	// ** SERVER RESPONSE PROCESSING
	//

	public static bool queryMenuInfo()
	{
		// Every query method names the response after its command and always returns false. Any
		// reply comes back through OnNetworkResponse.
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "MenuInfo"},
		};
		network.queryEventOptimized(3600, "ClanManager", data, "MenuInfo", -1f);
		return false;
	}
	public static bool queryGetClan()
	{
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "GetClan"},
		};
		network.queryEvent("ClanManager", data, "GetClan", 0.01f);
		return false;
	}

	public static bool queryGetClanRequestInfo(string teamID)
	{
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "GetClanRequestInfo"},
			{ "params", teamID},
		};
		network.queryEvent("ClanManager", data, "GetClanRequestInfo", 0f);
		return false;
	}

	public static bool queryCheckName(string name)
	{
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "CheckClanName"},
			{ "params", name},
		};
		network.queryEvent("ClanManager", data, "CheckClanName", 0f);
		return false;
	}

	public static bool queryCreateClan(string clanName, int emblemID, string info, ClanType clanType)
	{
		NetworkManager network = App.getNetworkManager();

		ClanExtraData extraData = new ClanExtraData(emblemID, info, clanType);
		ClanData data = new ClanData(clanName, extraData);

		// JsonUtility serializes only ClanData's serializable fields. The resulting string is sent
		// as "params", and teamId goes out as "none".
		string json = JsonUtility.ToJson(data);

		var dict = new Dictionary<string, object>
		{
			{ "command", "CreateClan"},
			{ "params", json },
		};
		network.queryEvent("ClanManager", dict, "CreateClan", 0f);

		return false;
	}

	public static bool querySearchClan(string clanName)
	{
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "SearchClan"},
			{ "params", clanName},
		};
		network.queryEvent("ClanManager", data, "SearchClan", 0f);
		return false;
	}
	
	public static bool queryGetClanMembers(string teamID)
	{
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "GetClanMembers"},
			{ "params", teamID},
		};
		network.queryEvent("ClanManager", data, "GetClanMembers", 0f);
		return false;
	}

	public static bool queryUpdateClan(string clanID, string clanName, int emblemID, string info, ClanType clanType)
	{
		NetworkManager network = App.getNetworkManager();

		ClanExtraData data = new ClanExtraData(emblemID, info, clanType);

		ClanData info3 = new ClanData(clanName, data);
		// Replaces the "none" set by the constructor, so the JSON carries the real clan id.
		info3.teamId = clanID;

		string json = JsonUtility.ToJson(info3);
		Debug.Log("UPDATE:" + json);

		var dict = new Dictionary<string, object>
		{
			{ "command", "UpdateClan"},
			{ "params", json },
		};
		network.queryEvent("ClanManager", dict, "UpdateClan", 0.2f);

		return false;
	}

	public static bool queryExitClan()
	{
		NetworkManager network = App.getNetworkManager();
		var data = new Dictionary<string, object>
		{
			{ "command", "ExitClan"},
		};

		network.queryEvent("ClanManager", data, "ExitClan", 0f);

		return false;
	}

	public static bool queryJoinClan(string teamID)
	{
		NetworkManager network = App.getNetworkManager();

		var data = new Dictionary<string, object>
		{
			{ "command", "JoinClan"},
			{ "params", teamID }
		};
		network.queryEvent("ClanManager", data, "JoinClan", 0.2f);

		return false;
	}

	public static bool queryReportClan(string teamID, string teamName, string msg)
	{
		NetworkManager network = App.getNetworkManager();

		// Report, join response, player action and chat pack their values in a string dictionary
		// serialized with Core.Util.JSON_Serialize, unlike the JsonUtility payloads used for
		// create and update.
		Dictionary<string, string> reportObject = new Dictionary<string, string>();
		reportObject["teamID"] = teamID;
		reportObject["teamName"] = teamName;
		reportObject["msg"] = msg;

		var data = new Dictionary<string, object>
		{
			{ "command", "ReportClan"},
			{ "params", Core.Util.JSON_Serialize(reportObject) }
		};
		network.queryEvent("ClanManager", data, "ReportClan", -1f);
		
		return false;
	}

	public static bool queryJoinRequestResponse(string teamID, string playerID, ClanJoinResponseMode mode)
	{
		NetworkManager network = App.getNetworkManager();

		Dictionary<string, string> responseObject = new Dictionary<string, string>();
		responseObject["teamID"] = teamID;
		responseObject["playerID"] = playerID;
		// The enum is sent as its member name.
		responseObject["mode"] = mode.ToString();
		
		var data = new Dictionary<string, object>
		{
			{ "command", "JoinRequestResponse"},
			{ "params", Core.Util.JSON_Serialize(responseObject) }
		};
		network.queryEvent("ClanManager", data, "JoinRequestResponse", 0f);

		return false;
	}

	public static bool queryCleanJoinRequest(bool silent = false)
	{
		NetworkManager network = App.getNetworkManager();

		Dictionary<string, string> responseObject = new Dictionary<string, string>();

		var data = new Dictionary<string, object>
		{
			{ "command", "CleanJoinRequest"},
		};

		// silent selects -1f, the same value ReportClan passes; otherwise it passes 0f.
		network.queryEvent("ClanManager", data, "CleanJoinRequest", silent ? -1f : 0f);

		return false;
	}

	public static bool queryPlayerAction(string teamID, string playerID, ClanPlayerAction action)
	{
		NetworkManager network = App.getNetworkManager();

		Dictionary<string, string> actionObject = new Dictionary<string, string>();
		actionObject["teamID"] = teamID;
		actionObject["playerID"] = playerID;
		actionObject["action"] = action.ToString();

		var data = new Dictionary<string, object>
		{
			{ "command", "PlayerAction"},
			{ "params", Core.Util.JSON_Serialize(actionObject) }
		};
		network.queryEvent("ClanManager", data, "PlayerAction", 0f);

		return false;
	}

	public static bool queryChat(string teamID, string playerID, string text)
	{
		NetworkManager network = App.getNetworkManager();

		Dictionary<string, string> chatObject = new Dictionary<string, string>();
		chatObject["teamID"] = teamID;
		chatObject["playerID"] = playerID;
		chatObject["text"] = text;
		
		var data = new Dictionary<string, object>
		{
			{ "command", "Chat"},
			{ "params", Core.Util.JSON_Serialize(chatObject) }
		};

		network.queryEvent("ClanManager", data, "Chat", 0.2f);

		return false;
	}

	public static bool queryChatLog(string teamID)
	{
		NetworkManager network = App.getNetworkManager();

		Dictionary<string, string> chatObject = new Dictionary<string, string>();
		chatObject["teamID"] = teamID;
		
		var data = new Dictionary<string, object>
		{
			{ "command", "ChatLog"},
			{ "params", Core.Util.JSON_Serialize(chatObject) }
		};

		network.queryEvent("ClanManager", data, "ChatLog", 0f);
		
		return false;
	}

	//*****************
	// Metodos de la clase Runner (redefinicion)
	//*****************
	//**************
	// parsea la respuesta del server
	//**************
	public override bool OnNetworkResponse(string query, NetworkManager.NetworkResponse response, string uid, ServerRewards sReward)
	{
		// A non-empty error ends handling here and returns true, without logging or calling the
		// base class.
		string error = response.Error;

		if (!string.IsNullOrEmpty(error))
		{
			//
			// Error on request
			//
			return true;
		}

		// The bold tags render as rich text in the Unity console.
		Debug.LogFormat("<b>Recibido el evento de petición de Clan {0}</b>:\n{1}", query, response.JSONString);
		return base.OnNetworkResponse(query, response, uid, sReward);
	}

	public static bool IsSeasonOpen()
	{
		if (clan == null || clan.seasonInfo == null) return false;
		if (App.getSaveGame() == null) return false;

		// si el player está bloqueado de alianzas tb regresamos falso
		if (App.getSaveGame().isAllianceLocked()) return false;

		long _s1, _s2;
		// seasonID is treated as the season start in seconds, and the end is start plus days times
		// 86400. For example, 7 days adds 604800. Fractional days also work, since 1.5 days adds
		// 129600. The season is open when the start has been reached and the end has not passed,
		// and both bounds are inclusive.
		_s1 = App.getTime().SecondsTo((long)clan.seasonInfo.seasonID);
		_s2 = App.getTime().SecondsTo(clan.seasonInfo.seasonID + (long)(clan.seasonInfo.days * 24d * 3600d));
		if (_s1 <= 0 && _s2 >= 0) return true;
		return false;

	}
}
