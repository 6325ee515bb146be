/*
 * Drives the player-facing side of a partial TutorialManager: it places tutorial arrows and
 * particles on UI targets, routes tutorial button presses to the next tutorial step, and runs the
 * social login flows started from the tutorial. onClick is the hub. It switches on the current
 * tutorialStep, and for most steps it calls SetStatus or TryCompleteStep, then shows or hides the
 * tutorial message or loads a scene through the runner. validStatus decides whether any tutorial
 * step applies to the current scene and stores the answer in active. setDefeatTip and getDefeatTip
 * share s_defeatTip, and setSeasonMsg and getSeasonMsg share s_seasonMsg. The two Google Play
 * callbacks run in a fixed order: authentication first, then the server auth code request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using SmartLocalization;
using Core;
using Core.Network;
using Core.Class;
using SaveGame = Core.Class.SaveGame;

public partial class TutorialManager : MonoBehaviour {
	/// <summary>
	/// Waits one frame, creates a new arrow and particle instance, and hands placement to
	/// lateReparent with "PLAY", vertical movement and offsets 0 and 40. The new arrow replaces
	/// whatever globalSelectionArrow held before.
	/// </summary>
	public IEnumerator iSelectJohnDoe()
	{
		yield return null;
		//Fit in position the current arrow available
		GameObject currentArrow = (GameObject)Instantiate(_prefab);
		globalSelectionArrow = currentArrow.GetComponent<SelectionArrow>();

		tutorialParticles = (GameObject)Instantiate(_prefabParticles);
		yield return StartCoroutine(lateReparent("PLAY", SelectionArrow.AxisMovement.Vertical, 0f, 40f));
	}

	public IEnumerator iEvolveCharacterFocus(GameObject tutorialMsg)
	{
		GameObject evolveHeroGO = null;
		
		// Polls once per frame until a menu item exists for a "bowman.dark" hero at tier 3 or
		// higher that has not evolved. The coroutine stays in this loop for as long as no such
		// item is found.
		while (evolveHeroGO == null)
		{
			CharacterMenuItem[] heroList = FindObjectsOfType<CharacterMenuItem>();
			// Reversing makes the scan start from the last object FindObjectsOfType returned, so
			// that item wins when several qualify.
			Array.Reverse (heroList);
			foreach (CharacterMenuItem c in heroList) {
				if (c.heroInfo != null && c.heroInfo.key.CompareTo("bowman.dark") == 0 && c.heroInfo.tier >= 3 && c.heroInfo.evolve == 0) {
					evolveHeroGO = c.gameObject;
					break;
				}
			}
			yield return null;
		}

		//Fit in position the current arrow available
		GameObject currentArrow = (GameObject)Instantiate(_prefab);
		globalSelectionArrow = currentArrow.GetComponent<SelectionArrow>();

		tutorialParticles = (GameObject)Instantiate(_prefabParticles);
		tutorialParticles.transform.SetParent(evolveHeroGO.transform, false);
		
		// The offset is set before reParent is called and the 1.3 scale after it; keep that order
		// if the placement is changed.
		globalSelectionArrow.transform.localPosition = new Vector3(0f, 50f, 0);
		globalSelectionArrow.reParent(evolveHeroGO, SelectionArrow.AxisMovement.Vertical, 0f, 0f);
		globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

		// The focus effect is optional: if the message has no TutorialCanvasOrder, the code goes
		// straight to the runner action.
		TutorialCanvasOrder tco = tutorialMsg.GetComponentInChildren<TutorialCanvasOrder>();
		if (tco != null)
		{
			yield return StartCoroutine(tco.iFocus(evolveHeroGO));
		}

		// Only after the arrow and focus are in place does it send the runner a "moveTo" action
		// with the chosen hero object.
		App.getNetworkManager().GetRunner().OnAction("moveTo", evolveHeroGO);
		yield break;
	}

	/// <summary>
	/// Hides the Facebook connect object when that SDK is initialised and logged in, and the Google
	/// one when Play Games is authenticated. When both are connected, it also hides the whole
	/// "SocialConnect" object.
	/// </summary>
	public void checkWelcomeSocialStatus()
	{
		bool isFBlogged = false;
		bool isGYlogged = false;

		if (FB.IsInitialized && FB.IsLoggedIn)
		{
			isFBlogged = true;
			StartCoroutine(disableConnect("FB"));
		}

		if (PlayGamesPlatform.Instance.IsAuthenticated())
		{
			isGYlogged = true;
			StartCoroutine(disableConnect("GY"));
		}

		if (isFBlogged)
		{
			if (isGYlogged)
			{
				StartCoroutine(disableConnect(null));
			}
		}
	}

	/// <summary>
	/// A null or empty name targets "SocialConnect", and any other name is used as the object name.
	/// The one-frame wait runs before the lookup. GameObject.Find returns only active objects, so
	/// an object that is already hidden is skipped without error.
	/// </summary>
	public IEnumerator disableConnect(string social)
	{
		yield return null;
		GameObject connectMsg;
		if (string.IsNullOrEmpty(social))
		{
			connectMsg = GameObject.Find("SocialConnect");
		}
		else
		{
			connectMsg = GameObject.Find(social);
		}
		
		if (connectMsg)
		{
			connectMsg.SetActive(false);
		}
		yield break;
	}

	/// <summary>
	/// Walks _tutorialProgress.progress in its enumeration order and stops at the first step that
	/// is Available and valid for the current scene. On failure, the out value is the last step
	/// inspected, or Completed if progress is empty. That value is not meaningful unless the method
	/// returns true.
	/// </summary>
	public bool validStatus(out MainSteps tutorialStep)
	{
		MainSteps step = MainSteps.Completed;
        string sceneName = App.getNetworkManager().getInternalSceneName();
        bool activeTutorial = false;
        List<string> allowedScenes = new List<string>();
        foreach (KeyValuePair<MainSteps, TutorialManager.Definition.StepConfig> tp in _tutorialProgress.progress)
        {
            step = tp.Key;
            allowedScenes = tp.Value.allowedScenes;

            // Steps that are not Available get a null scene list, which validSceneStatus always
            // rejects.
            if (tp.Value.status != (int)TutorialProgress.Status.Available)
                allowedScenes = null;

            if (validSceneStatus(sceneName, allowedScenes, step))
            {
                activeTutorial = true;
                break;
            }
        }
        tutorialStep = step;
		// The result is also stored in active, so calling this method changes tutorial state as
		// well as reporting it.
		active = activeTutorial;
        return activeTutorial;
    }

    /// <summary>
    /// An empty list means the step may run in any scene. Otherwise, each entry's text before the
    /// first '-' is compared with the current scene, ignoring case. For example, "Menu-3" matches
    /// the scene "menu". A matching scene still needs runner.isValid(step) to be true.
    /// </summary>
    private bool validSceneStatus(string sceneName, List<string> allowedScenes, MainSteps step)
    {
        if (allowedScenes == null)
            return false;

        if (allowedScenes.Count == 0)
            return true;

        foreach (string allowedScene in allowedScenes)
        {
            string[] split = allowedScene.Split('-');
            string sceneNameToCheck = Core.Util.TryGetValue(split, 0);

            //Incorrect server data: old reminders
            if (string.IsNullOrEmpty(sceneNameToCheck))
                return false;

            //Tutorial has to be shown on current scene?
            if (sceneName.ToLower().CompareTo(sceneNameToCheck.ToLower()) == 0)
            {
				//Get NetworkManager instance
				Core.Network.NetworkManager networkManager = App.getNetworkManager();
				if (networkManager == null)
				{
					return false;
				}
				
				//Get Runner instance
				Runner runner = networkManager.GetRunner();
				if (runner == null)
				{
					return false;
				}
				
				//Status Check
				if (runner.isValid(step))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Buttons with no argument arrive here. Several steps treat the empty action as the main
    /// "continue" path.
    /// </summary>
    public void onClick()
    {
        onClick(string.Empty);
    }

    public void onClick(string action) {
		// All FTUE buttons pressed
		App.PlayUI(AudioCommon.sfx_shw_ui_light_click);

		// Each case reads the step that is current when the button is pressed. Steps that are not
		// listed ignore the click.
		switch (tutorialStep) {
            case MainSteps.DefeatTip:
                // Only "y" follows the tip. Any other action is logged as a cancel. In both cases
                // the DefeatTip step is completed and the tutorial hidden.
                if (action.CompareTo("y") == 0)
                {
					Runner runner = App.getNetworkManager().GetRunner();

					switch (s_defeatTip) {
						case create:
                            if (runner) runner.LoadSceneAsync(creationButton);
                            Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "defeatTip-" + s_defeatTip);
                            break;
                        case "Fuse":
						// The runner null check guards only the scene load; the analytics call
						// below it always runs.
						if (runner)
							runner.LoadSceneAsync("Fuse");
							Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "defeatTip-" + s_defeatTip);
							break;
						case "Nanochips":
							CharacterManager.Open(new string[] { "rune" });
							Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "defeatTip-" + s_defeatTip);
							break;
						case "Farm": 
							// Builds a history mission key from the number of history chapters.
							// For example, 3 chapters gives "history-1" and 1 chapter gives
							// "history-0". setDefeatTip only picks Farm when there is more than
							// one chapter.
							int totalNodes = App.getSaveGame().getChapterGroupInfo("history").Count;
							string missionKey = "history-";
							if (totalNodes > 1)
								missionKey += (totalNodes - 2);
							else
								missionKey += (totalNodes - 1);
							MapManager._missionKey = missionKey;
							Analytics.Send_Navigation (Analytics.paramScreen.battleMap);
							if (runner)
								runner.LoadSceneAsync(victoryMapButton);
							Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "defeatTip-" + s_defeatTip);
							break;
						case "Friend":
							// Targets the last mission of the last history chapter. For example, 4
							// chapters whose last chapter holds 6 missions gives "history-3-5". If
							// that chapter info is null, nothing is loaded or logged.
							int chapterHistory = App.getSaveGame().getChapterGroupInfo("history").Count;
							int chapter = chapterHistory - 1;
							string group = "history";
							SaveGame.SavedChapterInfo i = App.getSaveGame().getChapterInfo(group, chapter);
							if(i != null)
							{
								int missionHistory = i.missions.Count;
								int mission = missionHistory - 1;
								MapManager._missionKey = group + "-" + chapter + "-" + mission;
								Analytics.Send_Navigation(Analytics.paramScreen.battleMap);
								if(runner)
									runner.LoadSceneAsync(victoryMapButton);
								Analytics.Send_GuiInteraction(Analytics.paramGuiAction.info, "defeatTip-" + s_defeatTip);
							}
							break;
						case "Runes":
							break;
					}
                } else  Analytics.Send_GuiInteraction(Analytics.paramGuiAction.cancel, "defeatTip-" + s_defeatTip);
                TryCompleteStep(MainSteps.DefeatTip, true, true);
			hideTutorial();
			break;

		case MainSteps.FirstCreationConfirm:
		case MainSteps.FirstBattle:
			StartCoroutine(iGotoTutorial());
			break;

		
		// All three gacha landmarks are sent at once here, while FreeCardsConfirm sends only the
		// end landmark. Both then move to MenuSecondCreation and load Menu.
		case MainSteps.FreeCards:
                //FTUE LandMarks
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.gachaStart);
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.gachaShow);
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.gachaEnd);
                SetStatus(MainSteps.MenuSecondCreation, true, true, true);
				runner.LoadSceneAsync("Menu");
				break;

            case MainSteps.FreeCardsConfirm:
                Analytics.send_FTUELandMark(Analytics.ftueLandMark.gachaEnd);
                SetStatus(MainSteps.MenuSecondCreation, true, true, true);
                runner.LoadSceneAsync("Menu");
                break;

            case MainSteps.SecondCreationConfirm:
				SetStatus(MainSteps.Map);
				runner.LoadSceneAsync(victoryMapButton);
				break;

            case MainSteps.MenuDownload:
                SetStatus(MainSteps.MenuMap);
                hideTutorial();
                // Loads StartScreen directly through SceneManager instead of the runner's async
                // loader.
                SceneManager.LoadScene("StartScreen");
                break;

            case MainSteps.RewardsHeroSelection:
                SetStatus(MainSteps.HeroSelection);
                showMsg();
                break;

            case MainSteps.FusionIntro:
				SetStatus(MainSteps.FusionMainHero);
				showMsg();
				break;

			case MainSteps.FusionMainHeroInfo:
				SetStatus(MainSteps.FusionMaterial);
				showMsg();
				break;

			case MainSteps.CharactersEvolve1:
				SetStatus(MainSteps.CharactersEvolve2);
				hideTutorial();
				// Re-enters onClick with an empty action, so the switch runs a second time on the
				// value tutorialStep holds after SetStatus.
				onClick();
				break;
				
			case MainSteps.CharactersEvolve2:
                SetStatus(MainSteps.Characters);
                hideTutorial();
                TryCompleteStep(MainSteps.Characters, true, true);
                Dictionary<string, object> c = new Dictionary<string, object>();
                c.Add("tutorialStep", MainSteps.Characters.ToString());
                App.getNetworkManager().queryEvent("tutorialEvent", c);
                break;

            case MainSteps.Artefacts:
                hideTutorial();
                TryCompleteStep(MainSteps.Artefacts, true, true);
                Dictionary<string, object> a = new Dictionary<string, object>();
                a.Add("tutorialStep", MainSteps.Artefacts.ToString());
                App.getNetworkManager().queryEvent("tutorialEvent", a);
                break;

			case MainSteps.Welcome:
				// An empty action is the plain continue button. "fb" and "gy" start the matching
				// social login without advancing the step here.
				if (string.IsNullOrEmpty(action)) {
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstDialog);
                    SetStatus(MainSteps.MenuFirstCreation);
					runner.LoadSceneAsync("Menu");
				} else if (!string.IsNullOrEmpty (action) && action.CompareTo ("fb") == 0) {
					StartCoroutine(iFacebookSync());
				} else if (!string.IsNullOrEmpty (action) && action.CompareTo ("gy") == 0) {
					GoogleSync();
				}
				break;

			case MainSteps.ArenaName:
                if (string.IsNullOrEmpty(action))
                {
                    break;
                }

				// The OK press is refused while the arenaOKDisabled overlay is active.
				// invalidDisplayName turns that overlay on when the name check reports the name as
				// taken.
				if (action.CompareTo ("ok") == 0) {
					if (arenaOKDisabled && arenaOKDisabled.activeInHierarchy) {
						App.ShowModalPanel(
							App.T("error"), 
							App.T("tutorialArenaEnterName"), 
							ModalPanelManager.Avatar.COLONELERROR
						);
					} else {
						GameObject nameInput = GameObject.Find ("ArenaNameInput");
						if (nameInput) {
							InputField name = nameInput.GetComponent<InputField> ();
							if (name && string.IsNullOrEmpty (name.text)) {
								App.ShowModalPanel(
									App.T ("error"), 
									App.T ("arenaNoName"), 
									 ModalPanelManager.Avatar.COLONELERROR
								);
							} else {
								// The name object is found through the hierarchy, so if
								// "ArenaNameInput" or its InputField is missing, the press does
								// nothing.
								App.getNetworkManager ().queryChangeDisplayName (name.text);
							}
						}
					}
				} else if (action.CompareTo ("notNow") == 0) {
					// Skipping the arena name turns the OK-blocking overlay on and clears the
					// check text. Then it returns to Menu if the arena was opened from Menu, and
					// to the victory map otherwise.
					arenaOKDisabled.SetActive (true);
					GameObject arenaCheck = GameObject.Find ("NameCheck");
					if (arenaCheck) {
						Text nameCheck = arenaCheck.GetComponent<Text> ();
						nameCheck.text = "";
					}

					if (!string.IsNullOrEmpty (ArenaManager.fromScreen) && ArenaManager.fromScreen.CompareTo ("Menu") == 0) {
						runner.LoadSceneAsync ("Menu");
					} else {
						Analytics.Send_Navigation (Analytics.paramScreen.battleMap);
						runner.LoadSceneAsync (victoryMapButton);
					}
				} 
				else if(action.CompareTo("nameEntered") == 0){
					GameObject nameInput = GameObject.Find ("ArenaNameInput");
					if (nameInput) {
						InputField name = nameInput.GetComponent<InputField> ();
						if(name && !string.IsNullOrEmpty(name.text))
						{
							Dictionary<string, object> argu = new Dictionary<string, object> ();
							argu.Add ("displayName", name.text);
							App.getNetworkManager().queryEvent("checkDisplayName", argu, string.Empty, 0.2f);
						}
					}
				}
				break;

            case MainSteps.AlphaEnded:
                SetStatus(MainSteps.Completed);
                break;

			// Each chapter, boss and arena unlock step is completed, and then showMsg is called.
			// Only ArenaUnlocked also reports a tutorialEvent to the server.
			case MainSteps.Chapter2Unlocked:
				TryCompleteStep(MainSteps.Chapter2Unlocked);
				showMsg();
				break;

			case MainSteps.Chapter3Unlocked:
				TryCompleteStep(MainSteps.Chapter3Unlocked);
				showMsg();
				break;

			case MainSteps.Chapter4Unlocked:
				TryCompleteStep(MainSteps.Chapter4Unlocked);
				showMsg();
				break;

			case MainSteps.Chapter5Unlocked:
				TryCompleteStep(MainSteps.Chapter5Unlocked);
				showMsg();
				break;

			case MainSteps.Chapter6Unlocked:
				TryCompleteStep(MainSteps.Chapter6Unlocked);
				showMsg();
				break;

			case MainSteps.Chapter7Unlocked:
				TryCompleteStep(MainSteps.Chapter7Unlocked);
				showMsg();
				break;
					
			case MainSteps.CosmusUnlocked:
				TryCompleteStep(MainSteps.CosmusUnlocked);
				showMsg();
				break;

			case MainSteps.CthulhuUnlocked:
				TryCompleteStep(MainSteps.CthulhuUnlocked);
				showMsg();
				break;

			case MainSteps.ArenaUnlocked:
				TryCompleteStep(MainSteps.ArenaUnlocked);
				showMsg();
                Dictionary<string, object> p = new Dictionary<string, object>();
                p.Add("tutorialStep", MainSteps.ArenaUnlocked.ToString());
                App.getNetworkManager().queryEvent("tutorialEvent", p);
                break;

			case MainSteps.FacebookSync:
				// Any non-empty action completes the step and reports it. "fbConnect" hands off to
				// the runner's "fbSync" action and hides the tutorial, while any other action
				// shows the next message. An empty action leaves the step untouched.
				if (!string.IsNullOrEmpty(action))
				{
					TryCompleteStep(MainSteps.FacebookSync, true, true);
					if (action.CompareTo("fbConnect") == 0)
					{
						runner.OnAction("fbSync");
						hideTutorial();
					} else {
						showMsg();
					}
                    Dictionary<string, object> f = new Dictionary<string, object>();
                    f.Add("tutorialStep", MainSteps.FacebookSync.ToString());
                    App.getNetworkManager().queryEvent("tutorialEvent", f);
                }
				break;

			case MainSteps.NanoChipConfirm:
				// Falls back to "history-0-5" when no mission with a nano chip reward was
				// recorded.
				if (string.IsNullOrEmpty (CharacterManager.nextMissionNanoChipReward)) {
					MapManager._missionKey = "history-0-5";
				} else {
					MapManager._missionKey = CharacterManager.nextMissionNanoChipReward;
				}
				Analytics.Send_Navigation (Analytics.paramScreen.missionOverview);
				runner.LoadSceneAsync (victoryMapButton);
				TryCompleteStep(MainSteps.NanoChipConfirm);
				hideTutorial();
				break;

			case MainSteps.ArenaSeasonInfo:
				// Turns off overrideSorting on the season panel's Canvas, so it goes back to its
				// normal sort order once the tutorial no longer needs it on top. TowerComplete
				// does the same with the tower rewards panel.
				GameObject seasonPanelCanvas = GameObject.Find(seasonPanel);
				if(seasonPanelCanvas)
                {
					Canvas canvas = seasonPanelCanvas.GetComponent<Canvas>();
					if (canvas) {
						canvas.overrideSorting = false;
					} else {
						Debug.Log ("TUTORIAL - ARENASEASONINFO: Canvas Component no encontrado");
					}
                }
				hideTutorial();
				TryCompleteStep(MainSteps.ArenaSeasonInfo, true, true);
				break;

            case MainSteps.TowerComplete:
                GameObject towerRewardsCanvas = GameObject.Find(towerRewards);
                if (towerRewardsCanvas)
                {
                    Canvas canvas = towerRewardsCanvas.GetComponent<Canvas>();
                    if (canvas)
                    {
                        canvas.overrideSorting = false;
                    }
                    else
                    {
                        Debug.Log("TUTORIAL - TOWERCOMPLETE: Canvas Component no encontrado");
                    }
                }
                TryCompleteStep(MainSteps.TowerComplete, true, true);
                hideTutorial();
                break;
			
			case MainSteps.GymInfo:
				hideTutorial();
				TryCompleteStep(MainSteps.GymInfo, true, true);
				Dictionary<string, object> d = new Dictionary<string, object>();
				d.Add("tutorialStep", MainSteps.GymInfo.ToString());
				App.getNetworkManager().queryEvent("tutorialEvent", d);
				break;

		default:
			// Nothing to be done
			break;
		}
	}
	
	private void RestartGame()
	{
		hideTutorial ();
		SceneManager.LoadScene ("StartScreen");
	}

	/// <summary>
	/// WaitForSecondsRealtime keeps the one-second splash pause independent of Time.timeScale. The
	/// step moves to FreeCards after the TutorialAlpha load has been requested.
	/// </summary>
	private IEnumerator iGotoTutorial()
	{
		App.ShowSplash(0);
		yield return new WaitForSecondsRealtime(1.0f);
        runner.LoadSceneAsync("TutorialAlpha", true);
        SetStatus(MainSteps.FreeCards);
    }

	/// <summary>
	/// Picks the next defeat tip so that the tip just shown is skipped as a candidate, keeping the
	/// priority Fuse, Nanochips, create, Farm. For example, after "Fuse" a player with nanochips
	/// gets "Nanochips". An empty result means there is no tip, which getDefeatTip turns into null.
	/// Friend overrides everything while FriendsUnlocked is in progress and the defeat was not
	/// online.
	/// </summary>
	public void setDefeatTip(bool isOnline = false)
	{
        if (App.getTutorialManager().TutorialStepInProgress(MainSteps.FriendsUnlocked) && !isOnline)
        {
            s_defeatTip = "Friend";
        }
        else if (s_defeatTip.CompareTo("Fuse") == 0)
        {
            if (App.getSaveGame().hasNanochips())
            {
                s_defeatTip = "Nanochips";
            }
            else if (App.getSaveGame().CountCreationSubstances() > 0)
            {
                s_defeatTip = create;
            }
            else if (App.getSaveGame().getDifficulty() == 0 && App.getSaveGame().getChapterGroupInfo("history").Count > 1)
            {
                s_defeatTip = "Farm";
            }
            else
            {
                s_defeatTip = string.Empty;
            }
        }
        else if (s_defeatTip.CompareTo("Nanochips") == 0)
        {
            if (App.getSaveGame().haveBasicHeroes())
            {
                s_defeatTip = "Fuse";
            }
            else if (App.getSaveGame().CountCreationSubstances() > 0)
            {
                s_defeatTip = create;
            }
            else if (App.getSaveGame().getDifficulty() == 0 && App.getSaveGame().getChapterGroupInfo("history").Count > 1)
            {
                s_defeatTip = "Farm";
            }
            else
            {
                s_defeatTip = string.Empty;
            }
        }
        else if (s_defeatTip.CompareTo(create) == 0)
        {
            if (App.getSaveGame().haveBasicHeroes())
            {
                s_defeatTip = "Fuse";
            }
            else if (App.getSaveGame().hasNanochips())
            {
                s_defeatTip = "Nanochips";
            }
            else if (App.getSaveGame().getDifficulty() == 0 && App.getSaveGame().getChapterGroupInfo("history").Count > 1)
            {
                s_defeatTip = "Farm";
            }
            else
            {
                s_defeatTip = string.Empty;
            }
        }
        else if (s_defeatTip.CompareTo("Farm") == 0)
        {
            if (App.getSaveGame().haveBasicHeroes())
            {
                s_defeatTip = "Fuse";
            }
            else if (App.getSaveGame().hasNanochips())
            {
                s_defeatTip = "Nanochips";
            }
            else if (App.getSaveGame().CountCreationSubstances() > 0)
            {
                s_defeatTip = create;
            }
            else
            {
                s_defeatTip = string.Empty;
            }
        }
        else
        {
            if (App.getSaveGame().haveBasicHeroes())
            {
                s_defeatTip = "Fuse";
            }
            else if (App.getSaveGame().hasNanochips())
            {
                s_defeatTip = "Nanochips";
            }
            else if (App.getSaveGame().CountCreationSubstances() > 0)
            {
                s_defeatTip = create;
            }
            else if (App.getSaveGame().getDifficulty() == 0 && App.getSaveGame().getChapterGroupInfo("history").Count > 1)
            {
                s_defeatTip = "Farm";
            }
            else
            {
                s_defeatTip = string.Empty;
            }
        }

		// The tip is prepared before the step is set, because getDefeatTip reads s_defeatTip.
		SetStatus(MainSteps.DefeatTip, false);
	}
	
	/// <summary>
	/// Besides returning the localized "defeatTip" plus tip text (for example "defeatTipFuse"),
	/// this sets up the defeat buttons. It returns null if there is no tip or if "ButtonsDefeat",
	/// its "No" button or "YesText" is missing.
	/// </summary>
	public string getDefeatTip()
	{
        if (string.IsNullOrEmpty(s_defeatTip))
			return null;

		//Check OK/No buttons
		GameObject go = GameObject.Find("ButtonsDefeat");
		if (go == null)
			return null;
		// Inactive children are included so that a "No" button hidden by an earlier Friend tip can
		// still be found and shown again. If several are named "No", the last one wins.
		ButtonEx[] buttons = go.GetComponentsInChildren<ButtonEx>(true);
		if (buttons == null)
			return null;

		GameObject noButton = null;
		foreach (ButtonEx button in buttons) {
			if (button.gameObject != null && button.gameObject.name.CompareTo ("No") == 0) {
				noButton = button.gameObject;
			}
		}
		if (noButton == null)
			return null;
		
		// The Friend tip has a single OK choice, so the No button is hidden and the Yes label
		// reads "ok".
		noButton.SetActive(s_defeatTip.CompareTo("Friend") != 0);
		GameObject goYes = GameObject.Find("YesText");
		if (!goYes)
			return null;
		
		Text textYes = goYes.GetComponent<Text>();
		textYes.text = (s_defeatTip.CompareTo("Friend") != 0) ? App.T("yes") : App.T("ok");

        return App.T("defeatTip" + s_defeatTip);
	}

	/// <summary>
	/// Stores a localization key, not translated text, and then queues the ArenaSeasonInfo step.
	/// </summary>
	public void setSeasonMsg (bool win) {
		if (win) {
			s_seasonMsg = "tutorialSeasonWinMsg";
		} else {
			s_seasonMsg = "tutorialSeasonDefeatMsg";
		}
		SetStatus (MainSteps.ArenaSeasonInfo, false);
	}

	public string getSeasonMsg () {
		if(string.IsNullOrEmpty(s_seasonMsg))
			return null;

		return s_seasonMsg;		
	}

	private IEnumerator iFacebookSync()
	{
		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.social, "FB");

		// Initialises the SDK first if needed. If it is still not initialised afterwards, only the
		// analytics event has been sent.
		if (!FB.IsInitialized)
		{
			yield return StartCoroutine (App.getNetworkManager ().iFacebookInit ());
		}
		
		if (FB.IsInitialized) {
			Analytics.ftueVariant = 1;
            Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstDialog);
			if (FB.IsLoggedIn) {
				App.getNetworkManager().FacebookAuthentication("facebookGetInfo");
			} else {
				// Asks only for the email and user_friends read permissions. The result is handled
				// in FBLogInResponse.
				FB.LogInWithReadPermissions (new List<string>{ "email", "user_friends" }, FBLogInResponse);
			}
		}
	}

	/**
	 * Callback of FB login.
	 */
	private void FBLogInResponse (ILoginResult fbResult)
	{
		// Success is judged from FB.IsLoggedIn rather than from fbResult, so any login state
		// counts, whatever the callback reports.
		if (FB.IsLoggedIn) {
			App.getNetworkManager().FacebookAuthentication ("facebookGetInfo");
		} else {
			Debug.Log("User cancelled login");
		}
	}

	private void GoogleSync() {
		Analytics.Send_GuiInteraction (Analytics.paramGuiAction.social, "Google");
		Debug.Log ("<b>GOOGLE PLAY</b> TutorialManager - Call To Social.localUser.Authenticate...");
		Social.localUser.Authenticate (this.AuthGooglePlayCallback);
	}
	
	/// <summary>
	/// debug_FailNextQuery forces the failure path for testing. The result is passed to
	/// GoogleSaveAutoLogin before it is acted on.
	/// </summary>
	private void AuthGooglePlayCallback(bool response) {
		if (App.getNetworkManager ().debug_FailNextQuery) {
			response = false;
		}
		App.getNetworkManager().GoogleSaveAutoLogin(response);
		
		if (!response) {
			App.ShowModalPanel(
				App.T("error"), 
				App.T("googlePlayError"), 
				ModalPanelManager.Avatar.COLONELERROR
			);
			// Signs out of Play Games after a failure so that no half-authenticated state remains.
			PlayGamesPlatform.Instance.SignOut();
			
			Debug.LogWarning("Failed to Authenticated with GooglePlay SDK");
			
			return;
		}
		
		// The loading indicator shown here is cleared in the auth-code callback on both success
		// and failure.
		App.getNetworkManager().ShowLoading(true, false);
		App.getNetworkManager().GetServerAuthCodePlatformSocial(this.PlayerConfig_ServerAuthCodePlatformSocialCallback);
	}
	
	private void PlayerConfig_ServerAuthCodePlatformSocialCallback(CommonStatusCodes status, string code){
		if (App.getNetworkManager ().debug_FailNextQuery) {
			status = CommonStatusCodes.ApiNotConnected;
		}
		
		App.getNetworkManager().ShowLoading(false, false);
		
		if (status == CommonStatusCodes.Success) {
			// A successful status with an empty code only logs a warning: the loading indicator is
			// hidden but no login follows.
			if (!string.IsNullOrEmpty(code)) {
				// The auth code has to be set before PlatformSocial_Authentication runs.
				App.getNetworkManager().SetGoogleAuthCode(code);
				App.getNetworkManager().PlatformSocial_Authentication("googleGetInfo");
			} else {
				Debug.LogWarning("GOOGLE PLAY AuthCode NULL!");
			}
		} else {
			Debug.Log("GOOGLE PLAY AuthCode Error: "+ Facebook.Unity.Utilities.ToStringNullOk(status));
			App.getNetworkManager().GoogleLogout();
			App.ShowModalPanel(
				App.T("error"), 
				App.T("googlePlayError"), 
				ModalPanelManager.Avatar.COLONELERROR
			);
		}
	}

	/// <summary>
	/// Shows the name check result: a taken name turns on the OK-blocking overlay and shows red
	/// "taken" text, and an available name hides the overlay and shows green text. The "Enter"
	/// trigger replays the label animation if there is an Animator.
	/// </summary>
	public void invalidDisplayName(bool invalid)
	{
		if (arenaOKDisabled) {
			arenaOKDisabled.SetActive (invalid);
		}

		GameObject arenaCheck = GameObject.Find("NameCheck");
		if(arenaCheck)
		{
			Animator anim = arenaCheck.GetComponent<Animator> ();
			Text nameCheck = arenaCheck.GetComponent<Text> ();
			
			if(invalid)
			{
				nameCheck.text = App.T("tutorialArenaNameTaken");
				nameCheck.color = Color.red;
			}
			else
			{
				nameCheck.text = App.T("tutorialArenaNameAvailable");
				nameCheck.color = Color.green;
			}
			if(anim)
			{
				anim.SetTrigger("Enter");
			}
		}
	}
}
