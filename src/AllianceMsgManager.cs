/*
 * Shows a one-shot alliance status message, such as created, quit, pending, accepted, denied,
 * kicked, promoted or demoted, on a prefab canvas. Open stores its parameters in the static
 * s_openParams and instantiates the prefab under a fixed name, which IsOpen searches for. The new
 * instance's Start reads and clears those parameters, fills the emblem and texts from ClanManager
 * or the saved join request, and binds the single button. Each button action plays a click, can
 * ask ClanManager to clean the join request, and destroys the message. OnDestroy then reports the
 * overlay as closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;

//Shows alliance status messages
public class AllianceMsgManager : MonoBehaviour
{
	public Image emblem;
	
	public Text allianceNameText;
	
	//Text1
	public Text titleText;
	public Text subTitleText;
	
	//Text2
	public Text msgText;
	
	public ButtonEx btn;
	
	//Sounds
	public AudioClip soundPositive;
	public AudioClip soundNegative;

	/// <summary>
	/// Hands the parameters from Open to the new instance's Start. Element 0 is the status, and the
	/// array is cleared once read so it applies to a single message.
	/// </summary>
	public static string[] s_openParams;

	//Open prefab
	public static void Open(string[] paramList)
	{
		s_openParams = paramList;

		//Load menu from prefab
		GameObject go = Instantiate(VResources.Load<GameObject>("UI/Windows/Alliance/AllianceMsgCanvas")) as GameObject;

		if(!go)
		{
			return;
		}

		// This name is what IsOpen looks up, so the two must stay the same.
		go.name = "Runtime - AllianceMsgCanvas";
	}

	//Check if open
	public static bool IsOpen()
	{
		// GameObject.Find returns only active objects, so an inactive message counts as not open.
		GameObject go = GameObject.Find("Runtime - AllianceMsgCanvas");
		if (go != null) {
			return true;
		} else {
			return false;
		}
	}

	public void Start()
	{
		Canvas canvas = GetComponentInChildren<Canvas>();
		if(canvas)
		{
			// Points the canvas at the main camera so it renders with the scene camera.
			canvas.worldCamera = Camera.main;
		}

		// The coroutine reaches yield break without yielding anything earlier, so StartCoroutine
		// runs it to completion inside Start.
		StartCoroutine(iProcessOpenParams());
	}

	public IEnumerator iProcessOpenParams()
	{
		if(s_openParams != null) {
			
			string onOpenValue = Core.Util.TryGetValue<string>(s_openParams, 0);
			string onOpenSubject = Core.Util.TryGetValue<string>(s_openParams, 1);

			s_openParams = null;

			// Three sources are read here. created and quit use the loaded clan, pending prefers
			// the temporary request info, accepted uses the clan only when it is loaded, and the
			// remaining join cases use the saved request.
			ClanManager.ClanData clan = ClanManager.clan;
			ClanExtraData tempRequestInfo = ClanManager.tempRequestInfo;
			Core.Class.SaveGame.SaveGame.ClanJoinRequest saveClanRequest = Core.App.getSaveGame().getClanRequest ();
			
			switch(onOpenValue)
			{
				case "created":

					//Play sound
					App.PlaySound(this.soundPositive);

					//New alliance created
					emblem.sprite = Core.Util.getEmblemSprite(clan.extraData.emblemID);
					allianceNameText.text = clan.teamName;
					
					//Title
					titleText.text = App.T("allianceCreated");
					
					//Subtitle
					subTitleText.text = App.T ("allianceCreatedSub").Replace ("{alliance}", clan.teamName);
					msgText.text = clan.extraData.info;
					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						OpenAllianceMainPanel("allianceCreation");
					});
					//Analytics
					Analytics.Send_ClanNew();
				break;
			
				case "quit":
				
					Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);

					//Quit alliance
					emblem.sprite = Core.Util.getEmblemSprite(clan.extraData.emblemID);
					allianceNameText.text = clan.teamName;

					//Title
					titleText.text = App.T("allianceQuitTitle");

					//Subtitle
					subTitleText.text = App.T ("allianceQuitSub").Replace ("{alliance}", clan.teamName);
					msgText.text = App.T ("allianceQuitTip");
					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						// Quitting clears ClanManager's clan info, removes the alliance window and
						// cleans the join request.
						CloseAlliance(true);
					});
				break;
			
				case "pending":

					Core.App.PlayUI(Core.AudioCommon.ui_appear_panel);
				
					//Join request sent
					if(tempRequestInfo != null)
					{
						// For pending, the emblem comes from the temporary request info first,
						// then from the saved request if it has a name; otherwise the emblem is
						// hidden.
						emblem.sprite = Util.getEmblemSprite(tempRequestInfo.emblemID);
						allianceNameText.text = tempRequestInfo.teamName;
					}
					else if(saveClanRequest != null)
					{
						if(string.IsNullOrEmpty(saveClanRequest.name))
						{
							emblem.gameObject.SetActive(false);
						}
						else
						{
							emblem.sprite = Util.getEmblemSprite(saveClanRequest.emblemID);
							allianceNameText.text = saveClanRequest.name;
						}
					}
					else
					{
						emblem.gameObject.SetActive(false);
					}
					
					//Title
					titleText.text = App.T("allianceRequested");
					
					//Subtitle
					subTitleText.text = App.T ("allianceRequestedSub");
					// A pending message has no body, so the message text is hidden.
					msgText.gameObject.SetActive (false);
					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						// No clean here, so the pending join request is kept after the message
						// closes.
						CloseAlliance();
					});
					//Analytics
					if(saveClanRequest != null)
					{
						Analytics.Send_ClanApply(saveClanRequest.teamID);
					}
				break;
			
				case "accepted":

					//Play sound
					App.PlaySound(this.soundPositive);

					//Joined alliance
					//if the user enter to a clan, the clanRequest isn't filled but the clanManager yes.
					if (clan == null || clan.extraData == null) {
						// When the clan or its extra data is not loaded, the saved request
						// supplies the emblem, name, message and team id for analytics.
						emblem.sprite = Core.Util.getEmblemSprite (saveClanRequest.emblemID);
						allianceNameText.text = saveClanRequest.name;
						subTitleText.text = App.T ("allianceJoinedSub").Replace ("{alliance}", saveClanRequest.name);
						msgText.text = saveClanRequest.msg;
						//Analytics
						Analytics.Send_ClanEnter(saveClanRequest.teamID);
					} else {
						emblem.sprite = Core.Util.getEmblemSprite(clan.extraData.emblemID);
						allianceNameText.text = clan.teamName;
						subTitleText.text = App.T ("allianceJoinedSub").Replace ("{alliance}", clan.teamName);
						msgText.text = clan.extraData.info;
						//Analytics
						Analytics.Send_ClanEnter(clan.teamId);
					}
					
					//Title
					titleText.text = App.T("allianceJoined");
					
					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						// Joining resets the alliance window and cleans the join request once the
						// main panel opens.
						OpenAllianceMainPanel("allianceJoin", true);
					});
				break;
			
				case "denied":

					//Play sound
					App.PlaySound(this.soundNegative);

					//Join request denied
					emblem.sprite = Util.getEmblemSprite(saveClanRequest.emblemID);
					allianceNameText.text = saveClanRequest.name;

					//Title
					titleText.text = App.T("allianceDeny");

					//Subtitle
					subTitleText.text = App.T ("allianceDenySub").Replace ("{alliance}", saveClanRequest.name);
					msgText.text = saveClanRequest.msg;
					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						CloseAlliance(true);
					});
					//Analytics
					Analytics.Send_ClanDenied(saveClanRequest.teamID);
				break;
			
				case "action_kick":

					//Play sound
					App.PlaySound(this.soundNegative);
				
					//Kicked from alliance
					emblem.sprite = Util.getEmblemSprite(saveClanRequest.emblemID);
					allianceNameText.text = saveClanRequest.name;
					
					//Title
					titleText.text = App.T("allianceKick");
					
					//Subtitle
					subTitleText.text = App.T ("allianceKickSub").Replace ("{alliance}", saveClanRequest.name);
					// An empty kick message hides the body instead of showing blank text.
					if(string.IsNullOrEmpty(saveClanRequest.msg)) {
						msgText.gameObject.SetActive(false);
					}
					else {
						msgText.text = saveClanRequest.msg;
					}

					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						CloseAlliance(true);
					});
				break;
			
				case "action_commander":
					
					//Play sound
					App.PlaySound(this.soundPositive);
				
					//Commander!
					emblem.sprite = Util.getAllianceRankSprite(AllianceManager.AllianceRanks.Commander);
					// The rank cases put the rank sprite in the emblem slot and hide the alliance
					// name; their button only cleans the request and closes.
					allianceNameText.gameObject.SetActive(false);

					//Title
					titleText.text = App.T("alliancePromoted");
					
					//Subtitle
					subTitleText.text = App.T("commander");
					
					//Explanatory text
					msgText.text = App.T("allianceCommanderInfo");

					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						Close(true);
					});
				break;
				
				case "action_officer":
					
					//Play sound
					App.PlaySound(this.soundPositive);
				
					//Captain!
					emblem.sprite = Util.getAllianceRankSprite(AllianceManager.AllianceRanks.Captain);
					allianceNameText.gameObject.SetActive(false);

					//Title
					titleText.text = App.T("alliancePromoted");
					
					//Subtitle
					subTitleText.text = App.T("captain");
					
					//Explanatory text
					msgText.text = App.T("allianceCaptainInfo");

					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						Close(true);
					});
				break;
				
				case "action_soldier":
					
					//Play sound
					App.PlaySound(this.soundNegative);
					
					//Soldier!
					emblem.sprite = Util.getAllianceRankSprite(AllianceManager.AllianceRanks.Soldier);
					allianceNameText.gameObject.SetActive(false);
					
					//Title
					titleText.text = App.T("allianceDemoted");
					
					//Subtitle
					subTitleText.text = App.T("soldier");
					
					//Explanatory text
					msgText.text = App.T("allianceSoldierInfo");

					btn.onClick.RemoveAllListeners ();
					btn.onClick.AddListener (delegate() {
						Close(true);
					});
				break;
			}

			// The overlay open event is sent only when parameters were present, while OnDestroy
			// sends close every time.
			Runner runner = Core.App.getNetworkManager().GetRunner();
			if (runner != null)
			{
				runner.OnOverlayEvent("open", "allianceMsg");
			}
		}

		yield break;
	}
	
	/// <summary>
	/// fromScreen selects the teardown: creation closes the create panel and join resets the
	/// manager. If the clan has no team name yet, the manager is destroyed and an openAlliance
	/// action is fired; otherwise the main panel restarts. When there is no manager, only the
	/// action fires.
	/// </summary>
	public void OpenAllianceMainPanel(string fromScreen, bool cleanRequest = false)
	{
		App.PlayUI(Core.AudioCommon.ui_generic_click);
		//Reset alliance
		AllianceManager allianceMan = Core.App.getNetworkManager().GetAllianceManager();
		if(allianceMan != null)
		{
			switch(fromScreen)
			{
				case "allianceCreation":
				allianceMan.create.Close();
				break;
				
				case "allianceJoin":
				allianceMan.Reset();
				break;
			}
			
			//Open alliance template
			if(ClanManager.clan == null || ClanManager.clan.extraData == null || string.IsNullOrEmpty(ClanManager.clan.extraData.teamName))
			{
				//If there is a temporal join screen destroy it.
				Destroy(allianceMan.gameObject);

				//Fire event
				Runner network = Core.App.getNetworkManager().GetRunner();
				if (network) network.OnAction("openAlliance", null);
			}
			else
			{
				allianceMan.main.Restart();
			}
		}
		else
		{
			//Fire event
			Runner network = Core.App.getNetworkManager().GetRunner();
			if (network) network.OnAction("openAlliance", null);
		}
		
		//Clean join request
		if(cleanRequest)
		{
			ClanManager.queryCleanJoinRequest(true);
		}
		
		//Close the message
		Destroy(gameObject);
	}


	/// <summary>
	/// Resets ClanManager's clan info before destroying the alliance window, then optionally cleans
	/// the request and closes the message.
	/// </summary>
	public void CloseAlliance(bool cleanRequest = false)
	{
		App.PlayUI(Core.AudioCommon.ui_generic_click);
		//Reset the ClanManager
		ClanManager.ResetClanInfo();

		//Reset alliance
		AllianceManager allianceMan = Core.App.getNetworkManager().GetAllianceManager();
		if(allianceMan != null)
		{
			//Destroy the alliance template!
			Destroy(allianceMan.gameObject);
		}

		//Clean join request
		if(cleanRequest)
		{
			ClanManager.queryCleanJoinRequest(true);
		}
		
		//Close the message
		Destroy(gameObject);
	}

	/// <summary>
	/// Unlike CloseAlliance, this leaves the clan info and the alliance window as they are.
	/// </summary>
	public void Close(bool cleanRequest = false)
	{
		App.PlayUI(Core.AudioCommon.ui_generic_click);
		//Clean join request
		if(cleanRequest)
		{
			ClanManager.queryCleanJoinRequest(true);
		}
	
		//Close the message
		Destroy(gameObject);
	}

	/// <summary>
	/// Every button path ends in Destroy, so this close report follows each of them.
	/// </summary>
	public void OnDestroy()
	{
		//Fire event
		Runner runnerMain = Core.App.getNetworkManager().GetRunner();
		
		if(runnerMain != null)
		{
			runnerMain.OnOverlayEvent("close", "allianceMsg");
		}
	}
}
