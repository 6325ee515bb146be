/*
 * Builds and maintains the alliance roster screen, where one scroll panel holds a clone of a
 * shared template for each clan member and each pending join request. Start checks that
 * ClanManager's clan, extra data and member list exist, FillMembersAndRequests creates the rows,
 * and SwitchTab and FilterTab choose which rows are visible. The two row lists and the avatar map
 * are shared state. SyncUI edits them as promotions, demotions, kicks, accepts and denials arrive,
 * and OnAvatarUpdated uses the map to put sprites on the right row images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Core;

public class AllianceMembersManager : MonoBehaviour
{	
	public AllianceManager allianceManager;

	//Top buttons
	public GameObject membersSelected, requestsSelected;
	/// <summary>
	/// Shown only while ClanManager reports pending requests; it is set in Start and set again
	/// after each accept or deny in SyncUI.
	/// </summary>
	public NotificationMark requestsMark;
	public ButtonEx membersBtn, requestsBtn;

	//Members
	public Transform contentPanel;
	/// <summary>
	/// Row prototype cloned for every member and request. It is deactivated only after the first
	/// pass of clones exists, so those clones keep the active state it had when they were made.
	/// </summary>
	public GameObject template;
	public GameObject elementsScroll;
	/// <summary>
	/// Placeholder shown instead of the scroll when the Requests tab has no rows.
	/// </summary>
	public GameObject noRequests;

	//Avatars
	private Dictionary<string, UnityEngine.UI.Image> userDictionary;

	//Lists
	private List<AllianceMemberItem> mListMembersOrdered;
	/// <summary>
	/// Request rows follow the order in which the joinRequests dictionary enumerates its values.
	/// Member rows follow the sorted member order, and players accepted later are appended at the
	/// end.
	/// </summary>
	private List<AllianceMemberItem> mListRequestsOrdered;


	public void OnEnable()
	{
		// Runs every time the panel is enabled, not only the first time.
		allianceManager.SyncTitle("members");
	}

	/// <summary>
	/// If clan, extraData or members is missing, the alliance window is closed and no setup
	/// happens, which leaves both lists and the avatar map null.
	/// </summary>
	public void Start()
	{
		//Return if the clan data is null, or it is missing some variable
		if(ClanManager.clan == null)
		{
			allianceManager.Close();
			
			return;
		}
		
		if(ClanManager.clan.extraData == null)
		{
			allianceManager.Close();
			
			return;
		}
		
		if(ClanManager.clan.members == null)
		{
			allianceManager.Close();
			
			return;
		}
		
		userDictionary = new Dictionary<string, UnityEngine.UI.Image>();
		
		mListMembersOrdered = new List<AllianceMemberItem>();
		mListRequestsOrdered = new List<AllianceMemberItem>();
		
		//Members
		membersBtn.onClick.RemoveAllListeners();
		// Removing the old listeners first leaves a single handler on each tab button, and both
		// buttons route into SwitchTab with their own tab.
		membersBtn.onClick.AddListener(delegate() { SwitchTab(MembersTab.Members); });
		
		//Requests
		requestsBtn.onClick.RemoveAllListeners();
		requestsBtn.onClick.AddListener(delegate() { SwitchTab(MembersTab.Requests); });
		
		// Mark visibility comes straight from ClanManager's pending check, not from the number of
		// request rows built here.
		requestsMark.Show = ClanManager.HasPendingRequests();
		
		// Rows must exist before the first SwitchTab, because FilterTab only toggles rows that are
		// already in the lists. Passing false skips the click sound when the screen opens.
		FillMembersAndRequests();
		SwitchTab(MembersTab.Members, false);
	}

	public void FillMembersAndRequests()
	{
		//Sorting - By influence first
		ClanManager.clan.members.Sort(delegate(SocialPlayer m1, SocialPlayer m2) 
		{ 
			// Comparing m2 to m1 sorts clanPoints in descending order, so 500 comes before 300.
			// Ties fall back to GetMemberRank compared m1 to m2, which is ascending. The sort
			// reorders ClanManager.clan.members itself.
			var influenceComp = m2.getSharedInfo().clanPoints.CompareTo(m1.getSharedInfo().clanPoints);
			if(influenceComp == 0)
			{
				//Then by pack rank
				return ClanManager.GetMemberRank(m1.id).CompareTo(ClanManager.GetMemberRank(m2.id));
			}
			else
			{
				return influenceComp;
			}
		});
		
		//Fill all the members of the alliance
		for(int i = 0; i < ClanManager.clan.members.Count; i++)
		{
			SocialPlayer member = ClanManager.clan.members[i];
			if(member == null)
			{
				continue;
			}
			
			GameObject go = Instantiate(template) as GameObject;
			AllianceMemberItem memberItem = go.GetComponent<AllianceMemberItem>();
			
			if(memberItem)
			{
				// Position i + 1 is the index in the sorted list, so a skipped null still uses a
				// number: with a null at index 1, the member at index 2 is shown as 3.
				memberItem.Init(member, ClanManager.GetMemberRank(member.id), i + 1);
				// memberItem is declared inside the loop, so each button's closure opens its own
				// row.
				memberItem.infoBtn.onClick.AddListener(delegate () {
					ShowMemberInfo(memberItem);
				});
				
				go.transform.SetParent(contentPanel, false);
				
				//Avatars
				if(!string.IsNullOrEmpty(member.id) && !userDictionary.ContainsKey(member.id))
				{
					// Only the first row for an id is mapped and queried. A later row with the
					// same id keeps whatever avatar it was given, because OnAvatarUpdated sets the
					// sprite only on the Image mapped here.
					userDictionary.Add(member.id, memberItem.avatar);
					Core.App.getAvatarCache().QueryAvatarInfo(member.id, member.scriptData.sharedInfo.avatar);
				}
				
				mListMembersOrdered.Add(memberItem);
			}
		}
		
		//Fill all the requests
		if(ClanManager.clan.extraData.joinRequests != null && ClanManager.clan.extraData.joinRequests.Count > 0)
		{
			foreach(SocialPlayer request in ClanManager.clan.extraData.joinRequests.Values)
			{
				if(request == null)
				{
					continue;
				}
				
				GameObject go = Instantiate(template) as GameObject;
				AllianceMemberItem requestItem = go.GetComponent<AllianceMemberItem>();
				
				if(requestItem)
				{
					// Request rows get the Requests tab as their type and no rank; FilterTab
					// compares against that type.
					requestItem.Init(request, MembersTab.Requests);
					requestItem.infoBtn.onClick.AddListener(delegate () {
						ShowMemberInfo(requestItem);
					});
					
					//Avatars
					if(!string.IsNullOrEmpty(request.id) && !userDictionary.ContainsKey(request.id))
					{
						userDictionary.Add(request.id, requestItem.avatar);
						Core.App.getAvatarCache().QueryAvatarInfo(request.id, request.scriptData.sharedInfo.avatar);
					}
					
					go.transform.SetParent(contentPanel, false);
					mListRequestsOrdered.Add(requestItem);
				}
			}
		}
		
		// Hides the prototype itself so it never shows as an extra row.
		template.SetActive(false);
	}


	/// <summary>
	/// initialized is false only on the opening call from Start.
	/// </summary>
	public void SwitchTab(MembersTab tab, bool initialized = true)
	{
		//Avoid the play sound at start
		if(initialized)
		{
			Core.App.PlayUI(Core.AudioCommon.sfx_shw_ui_general_click);
		}
		
		switch(tab)
		{
			case MembersTab.Members:
				membersSelected.SetActive(true);
				requestsSelected.SetActive(false);
			break;
			
			case MembersTab.Requests:
				//Check if the current player is a member or a commander
				//Soldiers can't see the requests
				string id = Core.App.getSaveGame().getPlayerID();
				// A soldier gets a permission modal, and the method returns before any marker or
				// filter changes, so the current tab stays on screen.
				if(ClanManager.isSoldier(id))
				{
					Core.App.ShowModalPanel(
						Core.App.T("alliance"),
						Core.App.T("allianceNotPermission"), 
						Core.ModalPanelManager.Avatar.COLONELERROR,
						string.Empty
					);
					
					return;
				}
				
				membersSelected.SetActive(false);
				requestsSelected.SetActive(true);
			break;
		}
		
		FilterTab(tab);
	}
	
	/// <summary>
	/// For Members, the scroll is shown and the placeholder hidden. For Requests with no rows, the
	/// placeholder is shown and the method returns before touching any rows. In every other case,
	/// each row in both lists is active only if its _type equals the tab.
	/// </summary>
	public void FilterTab(MembersTab tab)
	{
		if(tab == MembersTab.Members)
		{
			elementsScroll.SetActive(true);
			noRequests.SetActive(false);
		}
		else if(tab == MembersTab.Requests)
		{
			//Check if there are requests, else show "No request"
			if(mListRequestsOrdered.Count == 0)
			{
				elementsScroll.SetActive(false);
				noRequests.SetActive(true);
				
				return;
			}
		}
		
		//Filter most important list
		foreach(AllianceMemberItem element in mListMembersOrdered)
		{
			element.gameObject.SetActive(element._type == tab);
		}
		
		//Filter requests list
		foreach(AllianceMemberItem element in mListRequestsOrdered)
		{
			element.gameObject.SetActive(element._type == tab);
		}
	}
	
	public void ShowMemberInfo(AllianceMemberItem item)
	{
		//Always show member info
		string menu = "playerInfo";
		string memberID = item._memberInfo.id;
		// A result of zero means the row is the local player, who always gets playerInfo.
		int compareResult = memberID.CompareTo(Core.App.getSaveGame().getPlayerID());
		
		//If we are no seeing ourself then allow the option ONLY for officers
		if(compareResult != 0)
		{
			// For another player, a commander gets clanInfo for anyone, a captain gets it only for
			// soldiers, and a request row overrides both with requestInfo.
			if(ClanManager.isCommander(Core.App.getSaveGame().getPlayerID()))
			{
				menu = "clanInfo";
			}
			
			if(ClanManager.isCaptain(Core.App.getSaveGame().getPlayerID()))
			{
				if(ClanManager.isSoldier(memberID))
				{
					menu = "clanInfo";
				}
			}
			
			if(item._type == MembersTab.Requests)
			{
				menu = "requestInfo";
			}
		}
		
		//Info panel.. playerID variable needed as array
		PlayerDetailInfo.Open(new []{ menu, memberID } );
	}
	
	/// <summary>
	/// Creates the map if this is called before Start has built it, or after Start bailed out. Ids
	/// that have no mapped row are ignored.
	/// </summary>
	public void OnAvatarUpdated(string userID, Sprite newAvatar)
	{
		if(userDictionary == null)
		{
			userDictionary = new Dictionary<string, UnityEngine.UI.Image>();
		}
		
		UnityEngine.UI.Image avatar;
		
		if(userDictionary.TryGetValue(userID, out avatar))
		{
			avatar.sprite = newAvatar;
		}
	}
	
	public void SyncUI(Core.Class.SaveGame.SaveGame.ClanJoinRequest clanRequest)
	{
		// Requests with no player id or no status are ignored.
		if (string.IsNullOrEmpty (clanRequest.playerID)) {
			return;
		}
		
		if(string.IsNullOrEmpty(clanRequest.status))
		{
			return;
		}
		
		//Check the action
		AllianceMemberItem item = null;
		AllianceMemberItem requestItem = null;
		
		// The status string selects the change. Statuses not listed fall to default and change
		// nothing.
		switch(clanRequest.status)
		{
			case "action_officer":
				//Add the member in the members
				ClanManager.AddOfficer(clanRequest.playerID);
				
				// The loop does not stop at the first match, so every row with this id gets the
				// new rank.
				foreach(AllianceMemberItem m_item in mListMembersOrdered)
				{
					if(m_item._memberInfo.id.CompareTo(clanRequest.playerID) == 0)
					{
						m_item.SetRank(AllianceManager.AllianceRanks.Captain);
					}
				}
				Analytics.Send_ClanPromote(clanRequest.playerID, false);
			break;
			
			case "action_soldier":
				//Add the member in the members
				ClanManager.RemoveOfficer(clanRequest.playerID);
				
				foreach(AllianceMemberItem m_item in mListMembersOrdered)
				{
					if(m_item._memberInfo.id.CompareTo(clanRequest.playerID) == 0)
					{
						m_item.SetRank(AllianceManager.AllianceRanks.Soldier);
					}
				}
				Analytics.Send_ClanDemote(clanRequest.playerID,true);
			break;
			
			case "action_kick":
				//Remove the member from the members
				ClanManager.KickMember(clanRequest.playerID);
				
				//Remove from the list
				foreach(AllianceMemberItem m_item in mListMembersOrdered)
				{
					// Breaking right after the match lets the row be removed outside the foreach,
					// because removing from a List while enumerating it throws.
					if(m_item._memberInfo.id.CompareTo(clanRequest.playerID) == 0)
					{
						item = m_item;
						break;
					}
				}
				
				if(item)
				{
					mListMembersOrdered.Remove(item);
					Destroy(item.gameObject);
				}
				
				Analytics.Send_ClanKick(clanRequest.playerID);
			break;
			
			case "accepted":
			
				//Request was accepted
				//Remove the member from the Requests
				SocialPlayer newPlayer = ClanManager.GetRequestPlayerInfo(clanRequest.playerID);
				
				// The player is looked up before RemoveRequest runs. If no request exists for this
				// id, nothing in this case happens.
				if(newPlayer == null)
				{
					break;
				}
				
				ClanManager.RemoveRequest(clanRequest.playerID);
				
				//Remove from the list
				foreach(AllianceMemberItem m_item in mListRequestsOrdered)
				{
					if(m_item._memberInfo.id.CompareTo(clanRequest.playerID) == 0)
					{
						requestItem = m_item;
						break;
					}
				}
				
				if(requestItem)
				{
					mListRequestsOrdered.Remove(requestItem);
					Destroy(requestItem.gameObject);
				}
				
				// Reapplies the Requests filter to the shorter list, so removing the last request
				// shows the placeholder.
				FilterTab(MembersTab.Requests);
				
				//Add the member to the members
				ClanManager.AcceptRequest(newPlayer);
				
				//Add to the list
				GameObject go = Instantiate(template) as GameObject;
				item = go.GetComponent<AllianceMemberItem>();
				
				if(item)
				{
					// The position is Count + 1: with 12 member rows, the new row shows 13. It is
					// appended after the sorted rows and not sorted again.
					item.Init(newPlayer, AllianceManager.AllianceRanks.Soldier, mListMembersOrdered.Count + 1);
					item.infoBtn.onClick.AddListener(delegate () {
						ShowMemberInfo(item);
					});
					
					go.transform.SetParent(contentPanel, false);

					//Avatars
					if(!string.IsNullOrEmpty(newPlayer.id) && !userDictionary.ContainsKey(newPlayer.id))
					{
						userDictionary.Add(newPlayer.id, item.avatar);
						Core.App.getAvatarCache().QueryAvatarInfo(newPlayer.id, newPlayer.scriptData.sharedInfo.avatar);
					}
					
					mListMembersOrdered.Add(item);
				}
				
				Analytics.Send_ClanNewMember(clanRequest.playerID);
				// The mark is refreshed from ClanManager after the request has been removed there.
				requestsMark.Show = ClanManager.HasPendingRequests();
			break;
			
			case "denied":
			
				//Remove the member from the Requests
				ClanManager.RemoveRequest(clanRequest.playerID);
			
				//Remove from the list
				foreach(AllianceMemberItem m_item in mListRequestsOrdered)
				{
					if(m_item._memberInfo.id.CompareTo(clanRequest.playerID) == 0)
					{
						requestItem = m_item;
						break;
					}
				}
				
				if(requestItem)
				{
					mListRequestsOrdered.Remove(requestItem);
					Destroy(requestItem.gameObject);
				}
				
				FilterTab(MembersTab.Requests);
				Analytics.Send_ClanDenied(clanRequest.playerID);
				
				requestsMark.Show = ClanManager.HasPendingRequests();
			break;
			
			default:
			break;
		}
	}
	
	/// <summary>
	/// Also serves as each row's type, which FilterTab matches against the selected tab.
	/// </summary>
	public enum MembersTab
	{
		Members,
		Requests
	}
}
