/*
 * Shows the message object for the player's current guided-tutorial step and dresses it for that
 * step. On each call it hides what is showing, reads the step from validStatus, refreshes the
 * runner, looks the step up in msgDictionary, plays the tutorial sound and activates the message.
 * A large switch then adds step-specific extras: a SelectionArrow instance and a particle effect
 * attached to a UI object found by name, focus coroutines on TutorialCanvasOrder, analytics
 * landmarks, network events, scroll resets, or immediate step completion. The results are stored
 * in shared fields (tutorialStep, globalSelectionArrow and the three particle fields), which later
 * steps read again; the CharactersSkills1 and CharactersEvolve1 steps destroy the objects an
 * earlier step left in them.
 */
#define PREMIUM_REWARDS
#define PLAY_GAMES
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Class.Heroes;
using Core.Class.Inbox;

public partial class TutorialManager : MonoBehaviour 
{
    #region Functions

    /// <summary>
    /// Returns false when nothing is shown: the debug skip is on, the status is invalid or
    /// completed, the dictionary is null, the step maps to a null object, or no upgradable fusion
    /// hero is found. It returns true in every other case. That includes a step with no dictionary
    /// entry at all, and steps that complete or hide themselves inside the switch.
    /// </summary>
    public bool showMsg()
    {
        // With the debug flag on, the step field is forced to Completed and the method returns at
        // once. hideTutorial and validStatus are not reached, so whatever an earlier call put on
        // screen stays there.
        if (Constants.DEBUG_SKIP_TUTORIAL)
        {
            tutorialStep = MainSteps.Completed;
            return false;
        }

        // hideTutorial runs before the status is read, so it also runs on the paths where the
        // method then returns false for an invalid or completed status.
        hideTutorial();
        // validStatus assigns tutorialStep through its out parameter, as the language requires, so
        // the field is overwritten even when the call returns false and the method bails out.
        if (!validStatus(out tutorialStep)) return false;
        // A Completed status ends the call here, after the hide but before the runner is refreshed
        // or any message is looked up.
        if (tutorialStep == MainSteps.Completed) return false;

        // The runner is refreshed on every call that gets past the status checks. This happens
        // before the dictionary lookup, so it is done even when no message turns out to exist for
        // the step.
        SetRunner(Runner.getActiveRunner());

        // A null dictionary returns false. A dictionary that merely lacks the current step is
        // handled differently, as the lookup below shows.
        if (msgDictionary == null)
        {
            return false;
        }

        // Show appropiate message
        GameObject tutorialGO = null;
        // When the step has no entry, the whole block is skipped and the method still returns true
        // without activating anything.
        if (msgDictionary.TryGetValue(tutorialStep, out tutorialGO))
        {
            // A key mapped to null counts as a failure and returns false before any sound is
            // played.
            if (tutorialGO == null) return false;

            // The sound and the activation below happen for every step with a real message object,
            // before the switch. Steps that complete or hide themselves still play the sound
            // first.
            App.PlayUI(AudioCommon.sfx_shw_ui_tutorial);
            tutorialGO.SetActive(true);

            // Declared once here because all switch sections share one scope; several cases assign
            // it from the active message's children.
            TutorialCanvasOrder canvasOrder;
            switch (tutorialStep)
            {
                // The Welcome step only runs the social status check; it creates no arrow or
                // particles.
                case MainSteps.Welcome:
                    checkWelcomeSocialStatus();
                    break;
                // Records the first-hero-start landmark, then points at the creation submenu with
                // an arrow and a particle effect.
                case MainSteps.MenuFirstCreation:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstHeroStart);
                    //Find submenu and animate
                    GameObject submenuCreation = GameObject.Find(creationButton);
                    // Every pointing case creates a new arrow from _prefab and keeps its
                    // SelectionArrow component in the shared field, replacing any reference the
                    // field held before.
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    // The local position is set before SetParent(..., false). Because
                    // worldPositionStays is false, (0,0,0) stays the local offset and the
                    // particles end up centred on the button.
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    // The particles become a child of the button, so they move with it and are
                    // destroyed along with it.
                    tutorialParticles.transform.SetParent(submenuCreation.transform, false);

                    // An 80-unit upward offset, set on the arrow before reParent attaches it to
                    // the submenu.
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(submenuCreation, SelectionArrow.AxisMovement.Vertical);
                    // Each standard arrow gets a uniform scale of 1.3; steps that point upward
                    // from below use -1.3 on Y instead.
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;
                // Same arrow-and-particles pattern as the creation submenu, but aimed at the inbox
                // button with smaller offsets (15 for the particles, 50 for the arrow).
                case MainSteps.Inbox:
                    //Find submenu and animate
                    GameObject inboxMenu = GameObject.Find(inboxButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    // Here the local position is (0,15,0). Since SetParent follows with
                    // worldPositionStays false, the particles sit 15 units above the inbox
                    // button's origin.
                    tutorialParticles.transform.localPosition = new Vector3(0, 15, 0);
                    tutorialParticles.transform.SetParent(inboxMenu.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(inboxMenu, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    // GetComponentInChildren searches the active message's hierarchy. The focus
                    // coroutine starts only if such a component exists.
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        // The focus coroutine is run by this manager's StartCoroutine, so it keeps
                        // running only while this MonoBehaviour stays active.
                        StartCoroutine(canvasOrder.iFocus(inboxMenu));
                    }

                    break;
                // The confirm step completes itself as soon as its message is shown, with
                // TryCompleteStep's default arguments.
                case MainSteps.InboxItemConfirm:
                    TryCompleteStep(MainSteps.InboxItemConfirm);
                    break;

                // No arrow is created here. Only the object named by creationCube is brought into
                // focus, and only when the message has a TutorialCanvasOrder child.
                case MainSteps.FirstCreation:
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        StartCoroutine(canvasOrder.iFocusByName(creationCube));
                    }
                    break;
                // The first-hero-end landmark is sent, then the status is set straight to
                // FirstBattle through SetStatus instead of TryCompleteStep.
                case MainSteps.FirstCreationConfirm:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstHeroEnd);
                    SetStatus(MainSteps.FirstBattle);
                    break;

                // Before pointing at the creation submenu again, this step tries to complete
                // FreeCardsConfirm with false as the second argument.
                case MainSteps.MenuSecondCreation:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroStart);
                    TryCompleteStep(MainSteps.FreeCardsConfirm, false);
                    //Find submenu and animate
                    GameObject submenuCreation1 = GameObject.Find(creationButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    tutorialParticles.transform.SetParent(submenuCreation1.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(submenuCreation1, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;
                // Focuses the creation cube like FirstCreation. An arrow is added only if the
                // basic-creation button currently exists.
                case MainSteps.SecondCreation:
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        StartCoroutine(canvasOrder.iFocusByName(creationCube));
                    }
                    GameObject tbasicCreation = GameObject.Find(xbasicCreationBtn);

                    // Unity's implicit bool is false for a null or destroyed object. When the
                    // button is missing, no arrow or particles are made and the step shows only
                    // the message and focus.
                    if (tbasicCreation)
                    {
                        globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = GameObject.Instantiate(_prefabParticles);
                        tutorialParticles.transform.SetParent(tbasicCreation.transform, false);
                        // This reParent overload is given (0, 40) directly, so no local position
                        // is set on the arrow first.
                        globalSelectionArrow.reParent(tbasicCreation, SelectionArrow.AxisMovement.Vertical, 0, 40);
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    }
                    break;
                // The arrow and particles are created unparented. Attaching them is left to the
                // lateReparent coroutine started below.
                case MainSteps.SecondCreationToken:

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    // A negative Y scale mirrors the arrow vertically. Together with the -40
                    // offset passed to lateReparent, this points it up at its target from below.
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);
                    // The target is the object named "bowman.dark", with a vertical bounce and an
                    // offset of (0, -40).
                    StartCoroutine(lateReparent("bowman.dark", SelectionArrow.AxisMovement.Vertical, 0, -40));

                    break;
                // Records the second-hero-finished landmark and points at "OkButton" through
                // lateReparent, after setting a 40-unit offset on the arrow.
                case MainSteps.SecondCreationConfirm:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroFinished);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 40, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent("OkButton", SelectionArrow.AxisMovement.Vertical));

                    break;
                // Points at the object named "OkButton" immediately, using Find instead of the
                // delayed lateReparent used by other OK-button steps.
                case MainSteps.BasicHero:

                    GameObject bHeroGO = GameObject.Find("OkButton");
    
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(bHeroGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(bHeroGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;

                // Records the first-mission-start landmark and points at the battle button with
                // the standard 80-unit arrow offset.
                case MainSteps.MenuMap:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstMissionStart);
                    GameObject battleButtonGO = GameObject.Find(battleButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(battleButtonGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(battleButtonGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // Uses the map particle prefab instead of the menu one, and stores it in
                // tutorialParticlesMap.
                case MainSteps.Map:
                    GameObject chapter = GameObject.Find(chapterName);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    // The local position (70,-40) survives SetParent with worldPositionStays
                    // false, so the particles sit right and below the chapter object's origin.
                    tutorialParticlesMap.transform.localPosition = new Vector3(70, -40, 0);
                    tutorialParticlesMap.transform.SetParent(chapter.transform, false);
                    // The arrow gets an offset of (68,180) and a scale of 2 instead of 1.3.
                    globalSelectionArrow.transform.localPosition = new Vector3(68, 180, 0);
                    globalSelectionArrow.reParent(chapter, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(2, 2, 2);

                    // The map content's anchored position is reset to zero, which puts the
                    // scrolled content back at its anchor. The object and its RectTransform are
                    // both null-checked, so when either is missing the reset is skipped without
                    // error.
                    GameObject mapContentGO = GameObject.Find(mapContent);
                    if(mapContentGO != null)
                    {
                        RectTransform mapContentGORT = mapContentGO.GetComponent<RectTransform>();
                        if(mapContentGORT != null)
                            mapContentGORT.anchoredPosition = Vector2.zero;
                    }

                    break;
                // Map particles and an arrow are created and handed to lateReparentMap, which
                // targets missionName with a horizontal bounce instead of a vertical one.
                case MainSteps.Mission:
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();

                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparentMap(missionName, SelectionArrow.AxisMovement.Horizontal));

                    break;
                // This step only sends the first-mission-overview landmark; the activated message
                // is all that is shown.
                case MainSteps.RewardsHeroSelection:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstMissionOverview);
                    break;
                // The hero selection manager is found by name each time. Its heroContent's first
                // child, index 0, is the item that gets the arrow, particles and focus.
                case MainSteps.HeroSelection:
                    HeroSelectionManager hsManager = GameObject.Find(heroSelectionManager).GetComponent<HeroSelectionManager>();

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    // The first child is taken by position, so the highlight follows whatever item
                    // is first in heroContent's hierarchy order.
                    GameObject hsParentGO =  hsManager.heroContent.GetChild(0).gameObject;
                    tutorialParticlesMap.transform.SetParent(hsParentGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(hsParentGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        // The focus target is the same first hero item the arrow points at.
                        StartCoroutine(canvasOrder.iFocus(hsParentGO));
                    }

                    break;
                // Points at the map's back button from below. The -20 offset together with the
                // -1.3 Y scale flips the arrow to face upward.
                case MainSteps.MapToFuse:
                    GameObject backButtonMapGO = GameObject.Find(backButtonMap);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.SetParent(backButtonMapGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, -20, 0);
                    globalSelectionArrow.reParent(backButtonMapGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);

                    // Resets the map content to its anchored origin, just as the Map step does,
                    // before sending the first-fusion-start landmark.
                    GameObject mapContentGOF = GameObject.Find(mapContent);
                    if (mapContentGOF != null)
                    {
                        RectTransform mapContentGORTF = mapContentGOF.GetComponent<RectTransform>();
                        if (mapContentGORTF != null)
                            mapContentGORTF.anchoredPosition = Vector2.zero;
                    }

                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionStart);

                    break;
                // Points at fusionButton through lateReparent after giving the arrow an 80-unit
                // offset, then sends the fusion main-menu landmark.
                case MainSteps.MenuFusion:

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(fusionButton, SelectionArrow.AxisMovement.Vertical));

                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionMainMenu);
                    break;

                // Only the fusion-menu landmark is sent; no arrow is placed for the intro.
                case MainSteps.FusionIntro:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionFusionMenu);
                    break;
                // Looks for a hero item whose key equals fusionHero and whose computed level is
                // still below its maximum. The first such item found gets the arrow, particles,
                // focus and a moveTo action.
                case MainSteps.FusionMainHero:

                    GameObject heroGO = null;

                    // FindObjectsOfType returns active objects of the type in no guaranteed order,
                    // so with several matching items the chosen one depends on that order.
                    HeroSelectionItem[] heroCandidates = GameObject.FindObjectsOfType<HeroSelectionItem>();
                    foreach (HeroSelectionItem hsi in heroCandidates)
                    {
                        // A CompareTo result of 0 means the item's key matches fusionHero.
                        if (hsi.heroInfo.key.CompareTo(fusionHero) == 0)
                        {
                            
                            // The hero definition is read from the global hero list under the
                            // item's key. Its stats are then computed from the item's level, tier
                            // and evolve values, with null as the third argument.
                            HeroDefinition hDef = App.getHeroList()[hsi.heroInfo.key];
                            HeroStats hStats = hDef.calculateStats(hsi.heroInfo.level, hsi.heroInfo.tier, null, hsi.heroInfo.evolve);
                            // Only a hero that can still level up qualifies. For example, if two
                            // items share the key and the first is at 10 of maxLevel 10, it is
                            // skipped and the second item, at 4 of 10, is chosen.
                            if (hStats.level < hStats.maxLevel)
                            {
                                heroGO = hsi.gameObject;
                                // This break leaves the foreach at the first qualifying hero.
                                break;
                            }   
                        }
                    }

                    // When no hero qualifies, the tutorial is hidden and false is returned. This
                    // is the only case in the switch that returns false after the message was
                    // activated.
                    if (!heroGO)
                    {
                        hideTutorial();
                        return false;
                    }
                    
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(heroGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(heroGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        StartCoroutine(canvasOrder.iFocus(heroGO));
                    }

                    // Sends a "moveTo" action with the chosen hero object through the network
                    // manager's runner. This is the runner returned by GetRunner, not the one
                    // passed to SetRunner above.
                    App.getNetworkManager().GetRunner().OnAction("moveTo", heroGO);

                    break;
                // Looks up the current step's entry again into tutorialGO. The outer lookup
                // already succeeded for this key, so it finds the same entry, and then the object
                // named fusionInfo is focused.
                case MainSteps.FusionMainHeroInfo:

                    if (msgDictionary.TryGetValue(tutorialStep, out tutorialGO))
                    {
                        TutorialCanvasOrder tco = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                        if (tco != null)
                        {
                            StartCoroutine(tco.iFocusByName(fusionInfo));
                        }
                    }

                    break;
                // Finds the fusion material object by name, attaches the arrow and particles to
                // it, and sends a "moveTo" action with it through the runner, as FusionMainHero
                // does.
                case MainSteps.FusionMaterial:
                    
                    GameObject fusionHeroGO = GameObject.Find(fusionHeroMaterial);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(fusionHeroGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(fusionHeroGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    App.getNetworkManager().GetRunner().OnAction("moveTo", fusionHeroGO);
                    break;
                // Points at the power-up button with a 40-unit arrow offset.
                case MainSteps.Fusion:
                
                    GameObject powerUpGO = GameObject.Find(powerUpButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                
                    tutorialParticles.transform.SetParent(powerUpGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 40, 0);
                    globalSelectionArrow.reParent(powerUpGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // The arrow and particles for the fusion OK button are attached by lateReparent
                // with an offset of (0, 30); no local position is set here.
                case MainSteps.FusionConfirm:
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(fusionOkButton, SelectionArrow.AxisMovement.Vertical, 0, 30));

                    break;
                // Sends the first-fusion-end landmark, then points at the battle button the same
                // way MenuMap does.
                case MainSteps.MenuBackToBattle:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionEnd);
                    GameObject battleButtonGOb = GameObject.Find(battleButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(battleButtonGOb.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(battleButtonGOb, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;
                // Repeats the Map step's chapter highlight, offsets, scale 2 and map-content reset
                // for the return to battle.
                case MainSteps.MapBackToBattle:

                    GameObject chapterBB = GameObject.Find(chapterName);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.localPosition = new Vector3(70, -40, 0);
                    tutorialParticlesMap.transform.SetParent(chapterBB.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(68, 180, 0);
                    globalSelectionArrow.reParent(chapterBB, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(2, 2, 2);

                    GameObject mapContentGOBB = GameObject.Find(mapContent);
                    if (mapContentGOBB != null)
                    {
                        RectTransform mapContentGORTBB = mapContentGOBB.GetComponent<RectTransform>();
                        if (mapContentGORTBB != null)
                            mapContentGORTBB.anchoredPosition = Vector2.zero;
                    }
                    break;
                // Sends the second-mission-overview landmark. If CountRosterValid for "history-2"
                // is below 1, the tutorial is hidden instead of pointing at anything.
                case MainSteps.HeroSelectionBackToBattle:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondMissionOverview);
                    if (App.getSettings().CountRosterValid("history-2") < 1)
                    {
                        hideTutorial();
                    }
                    else
                    {
                        // Any exception while creating or attaching the arrow, such as one raised
                        // when no "Fight" object exists, is caught and hides the tutorial. The
                        // method still returns true.
                        try
                        {
                            globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                            tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                            // This step sets no local scale on the arrow, so it keeps the prefab's
                            // scale.
                            globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);

                            GameObject fightMenu = GameObject.Find("Fight");
                            tutorialParticlesMap.transform.SetParent(fightMenu.transform, false);
                            globalSelectionArrow.reParent(fightMenu, SelectionArrow.AxisMovement.Vertical);
                        }
                        catch(Exception)
                        {
                            //If not found, just ignore it
                            hideTutorial();
                        }
                    }
                    break;
                // Points at the object named "OkButton" immediately, as BasicHero does.
                case MainSteps.BackToBattleConfirm:

                    GameObject okButton = GameObject.Find("OkButton");
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);

                    tutorialParticles.transform.SetParent(okButton.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(okButton, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;
                // Same back-button highlight and map reset as MapToFuse, but it records the
                // second-fusion-start landmark.
                case MainSteps.FusionSkillMapToFuse:
                    GameObject backButtonMapGOF = GameObject.Find(backButtonMap);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.SetParent(backButtonMapGOF.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, -20, 0);
                    globalSelectionArrow.reParent(backButtonMapGOF, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);

                    GameObject mapContentGO1 = GameObject.Find(mapContent);
                    if (mapContentGO1 != null)
                    {
                        RectTransform mapContentGORT1 = mapContentGO1.GetComponent<RectTransform>();
                        if (mapContentGORT1 != null)
                            mapContentGORT1.anchoredPosition = Vector2.zero;
                    }

                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionStart);
                    break;

                // Repeats MenuFusion's handling of fusionButton and only changes the landmark it
                // sends.
                case MainSteps.MenuFusionSkill:
                    //MenuFusion repetition
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(fusionButton, SelectionArrow.AxisMovement.Vertical));

                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionMainMenu);
                    break;

                // Points at "bowman.dark" through lateReparent with no offset arguments and a
                // positive scale, unlike SecondCreationToken, which flips the arrow.
                case MainSteps.FusionSkillIntro:

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent("bowman.dark", SelectionArrow.AxisMovement.Vertical));

                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionFusionMenu);
                    break;

                // Same OK-button handling as FusionConfirm, with the (0, 30) offset passed to
                // lateReparent.
                case MainSteps.FusionSkillConfirm:
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);

                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(fusionOkButton, SelectionArrow.AxisMovement.Vertical, 0, 30));

                    break;
                // Sends the third-hero-start landmark and points at the creation submenu with the
                // same offsets as the first creation.
                case MainSteps.MenuThirdCreation:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdHeroStart);
                    GameObject submenuCreationTC = GameObject.Find(creationButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    tutorialParticles.transform.SetParent(submenuCreationTC.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(submenuCreationTC, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;
                // Focuses the object named by creationSuperCube instead of creationCube, after
                // sending the third-hero-menu landmark.
                case MainSteps.ThirdCreationIntro:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdHeroMenu);
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        StartCoroutine(canvasOrder.iFocusByName(creationSuperCube));
                    }
                    break;
                // Attaches the arrow to "OkButton" through lateReparent after a 40-unit offset.
                case MainSteps.ThirdCreationConfirm:

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 40, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent("OkButton", SelectionArrow.AxisMovement.Vertical));

                    break;
                // Sends the third-hero-end landmark and points at the battle button.
                case MainSteps.MenuThirdMission:
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdHeroEnd);
                    GameObject battleButtonGOMT = GameObject.Find(battleButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(battleButtonGOMT.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(battleButtonGOMT, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    break;
                // Repeats the chapter highlight and map reset used by Map and MapBackToBattle.
                case MainSteps.MapThirdMission:
                    GameObject chapterTM = GameObject.Find(chapterName);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.localPosition = new Vector3(70, -40, 0);
                    tutorialParticlesMap.transform.SetParent(chapterTM.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(68, 180, 0);
                    globalSelectionArrow.reParent(chapterTM, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(2, 2, 2);

                    GameObject mapContentGOTM = GameObject.Find(mapContent);
                    if (mapContentGOTM != null)
                    {
                        RectTransform mapContentGORTTM = mapContentGOTM.GetComponent<RectTransform>();
                        if (mapContentGORTTM != null)
                            mapContentGORTTM.anchoredPosition = Vector2.zero;
                    }

                    break;
                // Repeats HeroSelection's first-child highlight and focus, then sends the
                // third-mission-overview landmark.
                case MainSteps.HeroSelectionThirdMission:
                    HeroSelectionManager hsManager1 = GameObject.Find(heroSelectionManager).GetComponent<HeroSelectionManager>();

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    GameObject hsParentGO1 = hsManager1.heroContent.GetChild(0).gameObject;
                    tutorialParticlesMap.transform.SetParent(hsParentGO1.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(hsParentGO1, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        StartCoroutine(canvasOrder.iFocus(hsParentGO1));
                    }
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdMissionOverview);
                    break;
                // The quest event is recorded and saved before the step is completed, then the
                // save game's tutorial status is marked as guided-tutorial-completed.
                // TryCompleteStep receives false and true as its extra arguments.
                case MainSteps.ThirdMissionConfirm:
                    App.getQuests().OnEvent("mission", "tutorial", 1);
                    App.getQuests().SaveProgress();
                    TryCompleteStep(MainSteps.ThirdMissionConfirm, false, true);
                    App.getSaveGame().getTutorialStatus().GuidedTutorialCompleted();
                    break;
                // Resets the quest list to its anchored origin and turns off vertical scrolling,
                // which keeps the list in place while lateReparentQuest attaches the highlight.
                case MainSteps.QuestItem:
                    GameObject questScrollGO = GameObject.Find(questScroll);
                    GameObject questContentGO = GameObject.Find(questContent);
                    if (questContentGO != null)
                    {
                        questContentGO.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    }
                    if (questScrollGO != null)
                    {
                        questScrollGO.GetComponent<ScrollRect>().vertical = false;
                    }
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    // canvasOrder is not null-checked here, so lateReparentQuest may receive null
                    // when the message has no TutorialCanvasOrder child.
                    StartCoroutine(lateReparentQuest(canvasOrder));
                    break;
                // Vertical scrolling of the quest list is turned back on before the confirm step
                // completes itself with (true, true).
                case MainSteps.QuestConfirm:
                    GameObject questScrollGO1 = GameObject.Find(questScroll);
                    if (questScrollGO1 != null)
                    {
                        questScrollGO1.GetComponent<ScrollRect>().vertical = true;
                    }
                    TryCompleteStep(MainSteps.QuestConfirm, true, true);
                    break;
                // Points at the shop button, with the particles raised 15 units and the arrow 80
                // units.
                case MainSteps.MenuShop:
                    GameObject shopGO = GameObject.Find(shopButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 15, 0);
                    tutorialParticles.transform.SetParent(shopGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(shopGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // Uses the character particle prefab and a horizontal arrow placed 50 units to the
                // left of the skills button by reParent's offset arguments.
                case MainSteps.CharactersIntro:
                    GameObject charactersGO = GameObject.Find(skillsButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesCharacters = GameObject.Instantiate(_prefabParticlesCharacters);
                    tutorialParticlesCharacters.transform.SetParent(charactersGO.transform, false);
                    globalSelectionArrow.reParent(charactersGO, SelectionArrow.AxisMovement.Horizontal, -50, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // Destroys the arrow and character particles stored by an earlier step before
                // creating new ones. Unity's Destroy takes effect at the end of the frame, after
                // the references are already replaced.
                case MainSteps.CharactersSkills1:
                    Destroy(globalSelectionArrow.gameObject);
                    Destroy(tutorialParticlesCharacters.gameObject);

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesCharacters = GameObject.Instantiate(_prefabParticlesCharacters);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    // The new arrow is attached by lateReparentCharacters to evolveButton,
                    // horizontally, with offset (-50, 2).
                    StartCoroutine(lateReparentCharacters(evolveButton, SelectionArrow.AxisMovement.Horizontal, -50, 2));
                    break;
                // Only removes the arrow and character particles that CharactersSkills1 left in
                // the shared fields.
                case MainSteps.CharactersEvolve1:
                    Destroy(globalSelectionArrow.gameObject);
                    Destroy(tutorialParticlesCharacters.gameObject);
                    break;
                // Points at the battle button with the standard 80-unit offset when a chapter
                // unlock is shown.
                case MainSteps.MenuChapterUnlocked:
                    GameObject missionButtonGO = GameObject.Find(battleButton);

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(missionButtonGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(missionButtonGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;

                // Attaches map particles and an arrow to the friend NPC object found by name.
                case MainSteps.FriendsUnlocked:
                    GameObject npcGO = GameObject.Find(friendNPC);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.SetParent(npcGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(npcGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;

                case MainSteps.ArenaName:
                    // arenaOKDisabled is stored in a field for later use. Find returns null when
                    // no such object exists.
                    GameObject inputName = GameObject.Find("ArenaNameInput");
                    arenaOKDisabled = GameObject.Find("ArenaOKDisabled");
                    if(inputName)
                    {
                        InputField inputField = inputName.GetComponent<InputField>();
                        if(inputField)
                        {
                            // The name field is prefilled with the display name only when that
                            // name differs from the localized "guest" text.
                            if (App.getNetworkManager().displayName.CompareTo(App.T("guest")) != 0)
                                inputField.text = App.getNetworkManager().displayName;
                        }
                    }

                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialStart);
                    break;

                // The particle and arrow offsets are set now, and lateReparent attaches both to
                // defendersButton.
                case MainSteps.ArenaNameConfirm:
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 15, 0);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(defendersButton, SelectionArrow.AxisMovement.Vertical));
                    break;

                // Same pattern, with safeButton as the lateReparent target.
                case MainSteps.ArenaDefendersConfirm:
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 15, 0);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(safeButton, SelectionArrow.AxisMovement.Vertical));
                    break;
                
                // Same pattern, with the collect object as the target and a 40-unit arrow offset.
                case MainSteps.ArenaSafe:

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 40, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(collect, SelectionArrow.AxisMovement.Vertical));
                    break;

                // Points at the back button from below: a -50 offset and a -1.3 Y scale turn the
                // arrow to face upward.
                case MainSteps.ArenaSafeConfirm:
                    GameObject backButtonGO = GameObject.Find(backButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    tutorialParticles.transform.SetParent(backButtonGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, -50, 0);
                    globalSelectionArrow.reParent(backButtonGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);
                    break;

                // The selection for this step is left entirely to the iSelectJohnDoe coroutine.
                case MainSteps.ArenaBattle:
                    StartCoroutine(iSelectJohnDoe());
                    break;

                // With no defeat tip text, the step completes itself with (true, true) and hides
                // the tutorial. The method still returns true.
                case MainSteps.DefeatTip:
                    if (string.IsNullOrEmpty(s_defeatTip))
                    {
                        TryCompleteStep(MainSteps.DefeatTip, true, true);
                        hideTutorial();
                    }
                    break;
                // Points at the inbox button with the arrow 50 units up.
                case MainSteps.EvolveMenu:
                    GameObject inboxButtonGO = GameObject.Find(inboxButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    tutorialParticles.transform.SetParent(inboxButtonGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(inboxButtonGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                case MainSteps.EvolveInbox:
                    // Vertical scrolling of the inbox is turned off before the arrow is attached
                    // horizontally, 100 units left of the collect object.
                    GameObject inboxScrollGO = GameObject.Find(inboxScroll);
                    inboxScrollGO.GetComponent<ScrollRect>().vertical = false;

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    StartCoroutine(lateReparent(collect, SelectionArrow.AxisMovement.Horizontal, -100, 0));

                    break;
                // Points at the heroes button with the standard 80-unit offset.
                case MainSteps.EvolveMenuToHeroes:
                    GameObject heroesButtonGO = GameObject.Find(heroesButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(heroesButtonGO.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(heroesButtonGO, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // Focusing for this step is done by the iEvolveCharacterFocus coroutine, which
                // receives the active message object.
                case MainSteps.EvolveCharacters:
                    StartCoroutine(iEvolveCharacterFocus(tutorialGO));
                    break;
                // The arrow and particles are attached to evolveActionButton by lateReparent.
                case MainSteps.EvolveHeroAction:
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparent(evolveActionButton, SelectionArrow.AxisMovement.Vertical));
                    break;
                // The confirm step completes itself with (true, true) right after its message is
                // shown.
                case MainSteps.EvolveHeroConfirm:
                    TryCompleteStep(MainSteps.EvolveHeroConfirm, true, true);
                    break;
                // Only particles are attached to the quest task object; no arrow is created.
                case MainSteps.QuestTask:
                    GameObject questTaskGO = GameObject.Find(questTask);
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    tutorialParticles.transform.SetParent(questTaskGO.transform, false);
                    break;
                // Points at the object named "OkButton", then works out which mission key the
                // nanochip reward belongs to and stores it.
                case MainSteps.NanoChipReward:
                    GameObject okMenu = GameObject.Find("OkButton");
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);

                    tutorialParticles.transform.SetParent(okMenu.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(okMenu, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    // The current level key is the default answer, used unchanged when the key
                    // does not have exactly three dash-separated parts.
                    string nextMission = App.GetSharedLevelData().levelKey;
                    string[] keys = App.GetSharedLevelData().levelKey.Split('-');
                    if(keys.Length == 3)
                    {
                        string cName;
                        string mName;
                        string prefix = Util.TryGetValue(keys, 0);
                        int chapterIndex;
                        // int.TryParse sets its out value to 0 on failure, so a non-numeric part
                        // counts as 0 in the keys built below.
                        int.TryParse(Util.TryGetValue(keys, 1), out chapterIndex);
                        int missionIndex;
                        int.TryParse(Util.TryGetValue(keys, 2), out missionIndex);
                        // For a key "a-2-3" this builds "a-2-4", the next mission in the same
                        // chapter.
                        nextMission = prefix + "-" + chapterIndex + "-" + (missionIndex+1);
                        // getMissionInfo returning null means the built key is unknown, so the
                        // first mission of the next chapter is tried instead, e.g. "a-3-0".
                        if(App.getChapterList().getMissionInfo(nextMission, out cName, out mName) == null)
                        {
                            // next mission doesn't exist, try next chapter, first mission
                            nextMission = prefix + "-" + (chapterIndex+1) + "-0";
                            // When the next chapter's first mission is unknown too, the current
                            // level key is used again.
                            if (App.getChapterList().getMissionInfo(nextMission, out cName, out mName) == null)
                            {
                                // last mission of game, reward the as the one we just completed
                                nextMission = App.GetSharedLevelData().levelKey;
                            }
                        }
                    }
                    else
                    {
                        nextMission = App.GetSharedLevelData().levelKey;
                    }
                    // The chosen key is published through the static
                    // CharacterManager.nextMissionNanoChipReward.
                    CharacterManager.nextMissionNanoChipReward = nextMission;
                    break;
                // Points at the heroes button with an 80-unit arrow offset.
                case MainSteps.MenuNanoChip:
                    GameObject heroesBtn = GameObject.Find(heroesButton);

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = GameObject.Instantiate(_prefabParticles);
                    tutorialParticles.transform.SetParent(heroesBtn.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                    globalSelectionArrow.reParent(heroesBtn, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // Uses the character particles and a horizontal arrow placed 50 units left of the
                // nanochip button.
                case MainSteps.NanoChipIntro:
                    GameObject nanoBtn = GameObject.Find(nanoButton);

                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesCharacters = GameObject.Instantiate(_prefabParticlesCharacters);
                    tutorialParticlesCharacters.transform.SetParent(nanoBtn.transform, false);
                    globalSelectionArrow.reParent(nanoBtn, SelectionArrow.AxisMovement.Horizontal, -50, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                // The arrow and character particles are attached to nanochipToEquip by
                // lateReparentCharacters with no offset.
                case MainSteps.NanoChipEquipIntro:
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesCharacters = GameObject.Instantiate(_prefabParticlesCharacters);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    StartCoroutine(lateReparentCharacters(nanochipToEquip, SelectionArrow.AxisMovement.Vertical, 0, 0));
                    break;
                // Searches the nanochip content for the first item whose runeInfo.p equals 5 and
                // attaches the arrow and map particles to it. When no item matches, nothing is
                // highlighted.
                case MainSteps.NanoChipEquip:
                    GameObject equipContent = GameObject.Find(nanochipContent);
                    NanobotItem[] items = equipContent.GetComponentsInChildren<NanobotItem>();
                    foreach(NanobotItem item in items)
                    {
                        // The item itself and its runeInfo are both checked before p is read.
                        if(item && item.runeInfo != null && item.runeInfo.p == 5)
                        {
                            globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                            tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                            tutorialParticlesMap.transform.SetParent(item.transform, false);
                            globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                            globalSelectionArrow.reParent(item.gameObject, SelectionArrow.AxisMovement.Vertical);
                            globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                            // This break leaves the foreach after the first match, so only one
                            // arrow is created.
                            break;
                        }
                    }
                    break;
                // Attaches map particles and an arrow to the rune-upgrade object found by
                // upgradeRune.
                case MainSteps.NanoChipImprove:
                    GameObject upgradeRuneChip = GameObject.Find(upgradeRune);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.SetParent(upgradeRuneChip.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(upgradeRuneChip.gameObject, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    break;
                    // Highlights the upgrade button, then focuses an object by a fixed name when
                    // the message has a TutorialCanvasOrder child.
                    case MainSteps.NanoChipImproveAction:
                    GameObject upgradeButtonRuneChip = GameObject.Find(upgradeButton);
                    globalSelectionArrow = GameObject.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                    tutorialParticlesMap.transform.SetParent(upgradeButtonRuneChip.transform, false);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                    globalSelectionArrow.reParent(upgradeButtonRuneChip.gameObject, SelectionArrow.AxisMovement.Vertical);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                    canvasOrder = tutorialGO.GetComponentInChildren<TutorialCanvasOrder>();
                    if (canvasOrder != null)
                    {
                        StartCoroutine(canvasOrder.iFocusByName("Nikki"));
                    }
                    break;
                // No extras for this step; activating the message and playing the sound above is
                // all it does.
                case MainSteps.NanoChipConfirm:
                    break;
                // Particles are attached only when the complete-run object exists. The network
                // event is sent either way.
                case MainSteps.TowerComplete:
                    GameObject missionComplete = GameObject.Find(completeRun);
                    if(missionComplete != null)
                    {
                        tutorialParticlesMap = GameObject.Instantiate(_prefabParticlesMap);
                        tutorialParticlesMap.transform.SetParent(missionComplete.transform, false);
                    }

                    Dictionary<string, object> attributes = new Dictionary<string, object>();
                    // The attribute value is the enum member's name, which is what ToString
                    // returns for a named enum value.
                    attributes.Add("tutorialStep", MainSteps.TowerComplete.ToString());
                    App.getNetworkManager().queryEvent("tutorialEvent", attributes);
                    break;
                // Completes the current step with default arguments, then sends the same
                // "tutorialEvent" network call with the step's name.
                case MainSteps.ArenaSeasonInfo:
                    TryCompleteStep(tutorialStep);

                    Dictionary<string, object> attributes1 = new Dictionary<string, object>();
                    attributes1.Add("tutorialStep", tutorialStep.ToString());
                    App.getNetworkManager().queryEvent("tutorialEvent", attributes1);
                    break;
            }


        }
        // Reached for every step with a non-null message apart from the FusionMainHero failure,
        // and also when the step has no dictionary entry.
        return true;
    }

    #endregion
}
