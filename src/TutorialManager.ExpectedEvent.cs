/*
 * Gates each UI event raised while the tutorial is active: expectedEvent returns true to let the
 * game run its normal action, or false to block it. It switches on the shared tutorialStep field
 * and, for steps that need several clicks in order, on the shared subStep field. On a match it
 * moves the flow on through SetStatus, TryCompleteStep, showMsg or hideTutorial and sends
 * analytics landmarks. The pointer arrow globalSelectionArrow and the particle objects are shared
 * across steps: some cases create them from prefabs and later cases move or destroy them, so each
 * step relies on what the step before left behind.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using DarkTonic.MasterAudio;
using Spine.Unity;
using UI;
using Array = System.Array;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using System;

public partial class TutorialManager : MonoBehaviour
{    

    /// <summary>
    /// Evento esperado en el tutorial 
    /// </summary>
    /// <param name="clickEvent">Evento que ha llegado</param>
    /// <returns>True si es esperado, false si no lo es</returns>
    public bool expectedEvent(TutorialManager.Events clickEvent, GameObject item = null)
    {
        //Si el tutorial no esta activo el evento es siempre valido
        if (!active)
            return true;

        // Each case either returns true for the one event it waits for, or breaks out to the final
        // return false, which blocks the event. Some cases also require a particular clicked
        // object or sub-step before they return true. A step value with no case here blocks every
        // event.
        switch (tutorialStep)
        {
            // Only the Creation button may be pressed from the menu. Pressing it records the
            // landmark and moves the tutorial into the creation screen step.
            case MainSteps.MenuFirstCreation:
                if (clickEvent == Events.Creation)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstHeroMenu);

                    // The step changes before true is returned, so when the caller then runs the
                    // creation action, its next event is already checked against FirstCreation
                    // rather than this menu step.
                    SetStatus(MainSteps.FirstCreation);
                    return true;
                }
                break;

            // Only the free cube may be chosen. The overlay is hidden before the step moves to
            // FirstCreationConfirm.
            case MainSteps.FirstCreation:
                if (clickEvent == Events.FreeCube)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstHeroCreate);
                    hideTutorial();
                    SetStatus(MainSteps.FirstCreationConfirm);
                    return true;
                }
                break;
            // CreationShowOk shows the step's message yet still returns false, so the OK press
            // itself is refused and the step stays at FirstCreationConfirm. Every other event here
            // is blocked too.
            case MainSteps.FirstCreationConfirm:
                if (clickEvent == Events.CreationShowOk)
                {
                    showMsg();
                    return false;
                }               
                break;

            // Pressing the inbox finishes this step and skips ahead: the inbox step and its two
            // item steps are all completed at once, and the server is told.
            case MainSteps.Inbox:
                if (clickEvent == Events.Inbox)
                {
                    //Volvemos a dejar el inbox button en su estado normal
                    GameObject inbox_button = GameObject.Find(inboxButton);

                    // GameObject.Find returns null when no active object has that name, and a
                    // missing Unity object tests as false, so the canvas reset is skipped if the
                    // button is not in the scene.
                    if (inbox_button)
                    {
                        // The button was given its own Canvas with overrideSorting so it draws
                        // above the dark overlay. Turning the override off lets it sort with its
                        // parent again. A missing Canvas only logs a warning and does not stop the
                        // step.
                        Canvas tutorialCanvas = inbox_button.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - Inbox: Canvas Component no encontrado");
                    }

                    // Inbox, InboxItem and InboxItemConfirm are passed to TryCompleteStep with the
                    // same two flags. The two item steps are therefore closed together with the
                    // inbox step instead of being shown one after another.
                    TryCompleteStep(MainSteps.Inbox, true, true);
                    TryCompleteStep(MainSteps.InboxItem, true, true);
                    TryCompleteStep(MainSteps.InboxItemConfirm, true, true);
                    hideTutorial();

                    // Guardamos que se ha terminado el tutorial en el Servidor
                    Dictionary<string, object> eventAtributes = new Dictionary<string, object>();
                    // The attribute value is the enum name as text, here "Inbox", stored under the
                    // key "tutorialStep".
                    eventAtributes.Add("tutorialStep", MainSteps.Inbox.ToString());
                    // The same "tutorialEvent" query, carrying a step name, is sent again when
                    // FriendsUnlocked completes.
                    App.getNetworkManager().queryEvent("tutorialEvent", eventAtributes);                           

                    return true;
                }
                break;

            // Only closing the reward passes, and the step is left as it is.
            case MainSteps.FreeCards:
                if (clickEvent == Events.CloseReward)
                    return true;
                break;

            // Second creation from the menu. Besides the landmark, the Creation button's canvas
            // override is turned off before the step moves to SecondCreation.
            case MainSteps.MenuSecondCreation:
                if (clickEvent == Events.Creation)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroMenu);

                    //Volvemos a dejar el creation button en su estado normal
                    GameObject creationButton = GameObject.Find(TutorialManager.creationButton);
                    // GetComponent<Canvas>() is dereferenced directly here, so the creation button
                    // must carry a Canvas whenever it is found.
                    if (creationButton) creationButton.GetComponent<Canvas>().overrideSorting = false;

                    SetStatus(MainSteps.SecondCreation);
                    return true;
                }
                break;
            // The X-Basic creation press is the only event accepted here. It sends three landmarks
            // together, then hides the overlay and goes to SecondCreationConfirm.
            case MainSteps.SecondCreation:
                //Clicado Crear en la 2da
                if (clickEvent == Events.CreationXBasic)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroToken);
                    // The bowman and create landmarks are also sent separately from the
                    // SecondCreationToken case, one per click.
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroBowman);
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroCreate);
                    hideTutorial();
                    SetStatus(MainSteps.SecondCreationConfirm);
                    return true;
                }
                break;
            // Two clicks in order, tracked by subStep: first the token (at None), then the create
            // button (at SecondCreationConfirm). A create press while subStep is still None, or a
            // token press after it has moved on, breaks out and is blocked.
            case MainSteps.SecondCreationToken:
                //Substep 1 - Has seleccionado el token?
                if (subStep == SubSteps.None)
                {
                    if (clickEvent == Events.CreationToken)
                    {
                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroBowman);

                        //Eliminamos la flecha que apuntaba al token
                        Object.Destroy(globalSelectionArrow.gameObject);
                        // The arrow and particles that pointed at the token are destroyed here.
                        // The message object's own arrow and particles take over below.
                        Object.Destroy(tutorialParticles);

                        //Siguiente substep
                        subStep = SubSteps.SecondCreationConfirm;

                        //Movemos la flecha
                        GameObject msgTuto;
                        // msgDictionary holds the message object for each step. If
                        // SecondCreationToken has no entry, the sub-step still advances and true
                        // is returned, just without the new arrow and focus.
                        if (msgDictionary.TryGetValue(MainSteps.SecondCreationToken, out msgTuto))
                        {
                            // GetComponentInChildren with true also searches inactive children,
                            // which is how the hidden arrow and particle system inside the message
                            // are found and switched on. The message must contain both, since
                            // .gameObject is read without a null check.
                            GameObject flechaGO = msgTuto.GetComponentInChildren<SelectionArrow>(true).gameObject;
                            flechaGO.SetActive(true);
                            GameObject particleGO = msgTuto.GetComponentInChildren<ParticleSystem>(true).gameObject;
                            particleGO.SetActive(true);

                            // Me situo con canvas order por encima del elemento oscuro
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            // iFocusByName runs as a coroutine on this MonoBehaviour with the
                            // createToken name. The focus therefore completes over later frames,
                            // after this method has returned.
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocusByName(TutorialManager.createToken));
                        }
                        return true;
                    }
                }
                else if (subStep == SubSteps.SecondCreationConfirm)
                {
                    if (clickEvent == Events.Creation)
                    {
                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroCreate);

                        hideTutorial();
                        // subStep is put back to None after SetStatus. None is the value that the
                        // SecondCreationConfirm case needs for its first CreationShowOk.
                        SetStatus(MainSteps.SecondCreationConfirm);
                        subStep = SubSteps.None;
                        return true;
                    }
                }                       
                break;

            // Three presses in order, each gated by subStep. CreationShowOk at None shows the
            // message and sets OkSecondCreation. ResetCreation at OkSecondCreation builds an arrow
            // toward the back button and sets ResetSecondCreation. Back at ResetSecondCreation
            // finishes. Example: pressing Back first finds subStep None, matches no branch and is
            // blocked.
            case MainSteps.SecondCreationConfirm:
                if (clickEvent == Events.CreationShowOk)
                {
                    // A second CreationShowOk after the first finds subStep already at
                    // OkSecondCreation. It falls through to the break and is blocked.
                    if (subStep == SubSteps.None)
                    {
                        showMsg();
                        subStep = SubSteps.OkSecondCreation;
                        return true;
                    }                    
                }
                else if (clickEvent == Events.ResetCreation && subStep == SubSteps.OkSecondCreation)
                {
                    hideTutorial();
                    subStep = SubSteps.ResetSecondCreation;
                    // A fresh arrow and particle object are instantiated here. They are placed
                    // under backButton later by the lateReparent coroutine, not during this call.
                    globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = Object.Instantiate(_prefabParticles);
                    // A negative Y scale mirrors the arrow vertically, and (0, -20, 0) is its
                    // local offset. Both are set before lateReparent gives the arrow its parent.
                    globalSelectionArrow.transform.localPosition = new Vector3(0, -20, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);

                    // lateReparent gets the backButton name, vertical movement and offsets 0 and
                    // 0. FusionConfirm calls it for the same button with 0 and -30.
                    StartCoroutine(lateReparent(backButton, SelectionArrow.AxisMovement.Vertical, 0, 0));                    
                    return true;
                }
                else if (clickEvent == Events.Back && subStep == SubSteps.ResetSecondCreation)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondHeroBack);

                    // subStep is cleared before completing, so the next step that uses these same
                    // SubSteps values, ThirdCreationConfirm, starts again from its first press.
                    subStep = SubSteps.None;
                    // The step is completed and progress is saved with false, but SetStatus is not
                    // called here, so tutorialStep keeps its value.
                    TryCompleteStep(MainSteps.SecondCreationConfirm, false, false);
                    SaveProgress(false);
                    return true;
                }
                break;

            case MainSteps.MenuMap:
                if (clickEvent == Events.Map)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstMissionMap);

                    // SecondCreationConfirm is passed to TryCompleteStep here as well as in its
                    // Back branch above, before the step becomes Map.
                    TryCompleteStep(MainSteps.SecondCreationConfirm, false, false);
                    SetStatus(MainSteps.Map);
                    return true;
                }
                break;
            case MainSteps.Map:
                //Chapter
                if (clickEvent == Events.Chapter)
                {
                    // item is dereferenced without a null check, so a Chapter event must arrive
                    // with the clicked object. GetComponent returns null for an object without
                    // MapButton, and the check below then blocks it.
                    MapButton mybtn = item.GetComponent<MapButton>();

                    // Only the chapter button whose object name equals chapterName passes. Any
                    // other chapter, or an object without MapButton, falls through to the break
                    // and is blocked.
                    if (mybtn != null && mybtn.name == chapterName)
                    {
                        //Volvemos a dejar el chapterButton en su estado normal
                        GameObject chapterButton = GameObject.Find(chapterName);

                        if (chapterButton)
                        {
                            Canvas tutorialCanvas = chapterButton.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - Map: Canvas Component no encontrado");
                        }

                        // SetStatus runs before showMsg. This is the same order used in every
                        // other case here that shows a message right after changing the step.
                        SetStatus(MainSteps.Mission);
                        showMsg();
                        return true;
                    }
                }
                break;
            case MainSteps.Mission:
                //Mission
                if (clickEvent == Events.Mission)
                {
                    UI.MissionItem mission = item.GetComponent<UI.MissionItem>();

                    // Matching works like the chapter check: item must be given, must carry a
                    // MissionItem, and must be named missionName. The arrow is then destroyed and
                    // the step becomes RewardsHeroSelection.
                    if (mission != null && mission.name == missionName)
                    {
                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstMissionLevel);

                        //Quitamos la flecha
                        Object.Destroy(globalSelectionArrow.gameObject);

                        SetStatus(MainSteps.RewardsHeroSelection);
                        return true;
                    }
                }
                break;


            //Ya he sido tocado el heroe de las 4. Pongo más flechas y debo seleccionarlo para continuar.
            case MainSteps.HeroSelection:
                // The player picks the first two hero slots in order, then presses Battle. subStep
                // goes None → FirstHeroSelected → SecondHeroSelected, and each click is checked by
                // its position among heroContent's children.
                if (clickEvent == Events.Hero)
                {
                    // The hero selection manager is looked up by name on every Hero event. Neither
                    // the lookup nor GetComponent is null-checked, so that object must be in the
                    // scene during this step.
                    HeroSelectionManager msel = GameObject.Find(heroSelectionManager).GetComponent<HeroSelectionManager>();

                    // childPosition gives the clicked item's index under heroContent. Example: at
                    // None, clicking slot 0 advances; clicking slot 1 matches neither branch and
                    // is blocked.
                    if ((subStep == SubSteps.None) && (childPosition(msel.heroContent, item.transform) == 0))
                    {
                        subStep = SubSteps.FirstHeroSelected;

                        // The particles and arrow move on to slot 1, the hero expected next.
                        GameObject father = msel.heroContent.GetChild(1).gameObject;

                        //Reofrenciamos la particula a la flecha y la flecha a esa particula
                        tutorialParticlesMap.transform.SetParent(father.transform, false);
                        tutorialParticlesMap.SetActive(true);
                        globalSelectionArrow.reParent(msel.heroContent.GetChild(1).gameObject, SelectionArrow.AxisMovement.Vertical, 0, 0);

                        // Me situo con canvas order por encima del elemento oscuro
                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.HeroSelection, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            // iFocus starts as a coroutine on the message's TutorialCanvasOrder
                            // with the slot object, so the message's focus follows the arrow.
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocus(father));
                        }
                        return true;
                    }
                    else if ((subStep == SubSteps.FirstHeroSelected) && (childPosition(msel.heroContent, item.transform) == 1))
                    {
                        // The second pick is accepted only at slot 1. The arrow is raised to (0,
                        // 80, 0), and both the arrow and the map particles move onto the object
                        // named "Fight".
                        subStep = SubSteps.SecondHeroSelected;

                        //Movemos la flecha arriba
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);

                        //Reofrenciamos la particula a la flecha, a la nueva posición y la flecha a esa particula
                        GameObject battleButton = GameObject.Find("Fight");
                        // GameObject.Find("Fight") is not null-checked, so the fight button must
                        // be present and active in the scene.
                        tutorialParticlesMap.transform.SetParent(battleButton.transform, false);
                        tutorialParticlesMap.SetActive(true);
                        globalSelectionArrow.reParent(battleButton, SelectionArrow.AxisMovement.Vertical, 0, 0);

                        // Me situo con canvas order por encima del elemento oscuro
                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.HeroSelection, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocus(battleButton));
                        }
                        return true;
                    }
                }

                //Battle
                else if (clickEvent == Events.Battle)
                {
                    // Battle is accepted only once both heroes are picked. Pressed any earlier, it
                    // breaks out and is blocked.
                    if (subStep == SubSteps.SecondHeroSelected)
                    {
                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstMissionBattle);

                        //Quitamos la flecha
                        subStep = SubSteps.None;
                        // subStep is reset and the step moves to BasicHero. Only the arrow is
                        // destroyed; tutorialParticlesMap is kept, and MapBackToBattle destroys it
                        // later.
                        SetStatus(MainSteps.BasicHero);
                        Object.Destroy(globalSelectionArrow.gameObject);
                        return true;
                    }
                }
                break;

            // The braces give msgTuto its own scope inside this case. CloseReward passes in two
            // different ways depending on whether the BasicHero message is active, and Map moves
            // on to MapToFuse.
            case MainSteps.BasicHero:
                {
                    GameObject msgTuto;
                    // The result of TryGetValue is ignored. When BasicHero has no entry, msgTuto
                    // stays null, both CloseReward checks fail, and CloseReward is blocked.
                    msgDictionary.TryGetValue(MainSteps.BasicHero, out msgTuto);

                    // While the message object is inactive, CloseReward passes with no other
                    // effect.
                    if ((clickEvent == Events.CloseReward)
                        && (msgTuto != null)
                        && (msgTuto.activeInHierarchy == false))
                    {
                        return true;
                    }

                    // While the message is active, CloseReward also passes, but first spawns a new
                    // arrow and particles. Through lateReparentVictoryChest these are pointed at
                    // victoryMapButton. The step itself does not change.
                    if ((clickEvent == Events.CloseReward)
                        && (msgTuto != null)
                        && (msgTuto.activeInHierarchy))
                    {
                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstMissionReward);

                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        // Local offset (0, 60, 0) and a positive 1.3 scale keep this arrow
                        // upright, unlike the flipped arrows that point at the back button.
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 60, 0);
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        StartCoroutine(lateReparentVictoryChest(victoryMapButton, SelectionArrow.AxisMovement.Vertical, 0, 0));

                        return true;
                    }

                    // Map is accepted whatever the message state, and moves the step on to
                    // MapToFuse.
                    if (clickEvent == Events.Map)
                    {
                        SetStatus(MainSteps.MapToFuse);
                        return true;
                    }
                }
                break;

            //Hemos pasado de pantalla y hemos vuelto a mapa. Puedo ir a mision donde tengo x2 o fuse.
            case MainSteps.MapToFuse:
                // Back returns the player to the menu, and the step becomes MenuFusion.
                if (clickEvent == Events.Back)
                {
                    SetStatus(MainSteps.MenuFusion);
                    return true;
                }
                break;

            //He vuelto al menu y voy a Fusion
            case MainSteps.MenuFusion:
                // Only Fuse passes. The fusion button's override is cleared and the step becomes
                // FusionIntro.
                if (clickEvent == Events.Fuse)
                {
                    //Volvemos a dejar el fusionButton en su estado normal
                    GameObject fusion_button = GameObject.Find(fusionButton);

                    if (fusion_button)
                    {
                        Canvas tutorialCanvas = fusion_button.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - MenuFusion: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.FusionIntro);
                    return true;
                }
                break;


            //En la primera fusión me preguntan por el Heroe
            case MainSteps.FusionMainHero:
                // The clicked item's key must equal fusionHero; string.CompareTo returns 0 for
                // equal strings. The object to reset is then searched for separately among every
                // active HeroSelectionItem.
                if (clickEvent == Events.Hero)
                {
                    GameObject targetHero = null;
                    // FindObjectsOfType returns all active HeroSelectionItem components. The loop
                    // below picks the first whose heroInfo.key matches and whose hero is still
                    // below max level.
                    HeroSelectionItem[] selectionHeroes = UnityEngine.Object.FindObjectsOfType<HeroSelectionItem>();
                    HeroSelectionItem heroClicked = item.GetComponent<HeroSelectionItem>();

                    if (heroClicked != null && heroClicked.key.CompareTo(fusionHero) == 0)
                    {
                        foreach (HeroSelectionItem heroItem in selectionHeroes)
                        {
                            if (heroItem.heroInfo.key.CompareTo(fusionHero) == 0)
                            {
                                // The hero definition is looked up by key, and its stats are
                                // computed from the item's level, tier and evolve, with null as
                                // the third argument.
                                Core.Class.Heroes.HeroDefinition hero = Core.App.getHeroList()[heroItem.heroInfo.key];
                                Core.Class.Heroes.HeroStats heroStats = hero.calculateStats(heroItem.heroInfo.level, heroItem.heroInfo.tier, null, heroItem.heroInfo.evolve);
                                // Example: a copy at level 10 with maxLevel 10 is skipped. The
                                // first copy below its max becomes targetHero, and that copy's
                                // Canvas is the one reset.
                                if (heroStats.level < heroStats.maxLevel)
                                {
                                    targetHero = heroItem.gameObject;
                                    break;
                                }
                            }
                        }
                    
                        //Volvemos a dejar el hero object en su estado normal
                        if (targetHero)
                        {
                            // Reached only when a qualifying copy was found. With none, no canvas
                            // is reset, yet the code below still advances the step.
                            Canvas tutorialCanvas = targetHero.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - FusionMainHero: Canvas Component no encontrado");
                        }

                        // tutorialParticles and the arrow must exist at this point, because both
                        // are destroyed through .gameObject without a check.
                        Object.Destroy(tutorialParticles.gameObject);
                        Object.Destroy(globalSelectionArrow.gameObject);                        
                        SetStatus(MainSteps.FusionMainHeroInfo);
                        showMsg();

                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionThor);

                        return true;
                    }
                }
                break;

            //En la segunda fusión me preguntan por el material
            case MainSteps.FusionMaterial:
                // The material pick matches the clicked item's key against fusionHeroMaterial. The
                // object named with that same string then has its canvas override cleared.
                if (clickEvent == Events.Hero)
                {
                    HeroSelectionItem heroClicked = item.GetComponent<HeroSelectionItem>();

                    if (heroClicked != null && heroClicked.key.CompareTo(fusionHeroMaterial) == 0)
                    {
                        //Volvemos a dejar el hero object en su estado normal
                        GameObject hasHeroMat = GameObject.Find(fusionHeroMaterial);

                        if (hasHeroMat)
                        {
                            Canvas tutorialCanvas = hasHeroMat.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - FusionMaterial: Canvas Component no encontrado");
                        }

                        Object.Destroy(tutorialParticles.gameObject);
                        Object.Destroy(globalSelectionArrow.gameObject);
                        // The particles and arrow are destroyed, the step becomes Fusion, and its
                        // message is shown.
                        SetStatus(MainSteps.Fusion);
                        showMsg();

                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionDog);

                        return true;
                    }
                }
                break;
            //Voy a preguntar por el power-up
            case MainSteps.Fusion:
                // PowerUp clears the power-up button's override and hides the overlay.
                // tutorialStep is left at Fusion here.
                if (clickEvent == Events.PowerUp)
                {
                    //Volvemos a dejar el PowerUpButton en su estado normal
                    GameObject powerUp_button = GameObject.Find(powerUpButton);

                    if (powerUp_button)
                    {
                        Canvas tutorialCanvas = powerUp_button.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - Fusion: Canvas Component no encontrado");
                    }

                    hideTutorial();

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionPowerup);

                    return true;
                }
                break;
            //El OK de la tercera fusión me muestra la flecha para atacar al enemigo
            case MainSteps.FusionConfirm:
                // FuseOk starts a two-press sequence. It sets subStep to FuseBack and builds a
                // vertically flipped arrow, which lateReparent places at the back button with
                // offsets 0 and -30. Only after this is Back accepted.
                if (clickEvent == Events.FuseOk)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.firstFusionEnd);

                    hideTutorial();
                    subStep = SubSteps.FuseBack;
                    globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = Object.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);

                    StartCoroutine(lateReparent(backButton, SelectionArrow.AxisMovement.Vertical, 0, -30));
                    return true;
                }
                //El back me hace volver a menu
                else if (clickEvent == Events.Back && subStep == SubSteps.FuseBack)
                {
                    subStep = SubSteps.None;
                    // subStep is cleared before SetStatus, so MenuBackToBattle starts from None.
                    // This SetStatus call passes three extra true flags.
                    SetStatus(MainSteps.MenuBackToBattle, true, true, true);
                    return true;
                }
                break;

            //Volver a menu y a mapa. Me dirigen hacia la sección de segunda mision.
            case MainSteps.MenuBackToBattle:
                // Map is the only event accepted, and moves the step to MapBackToBattle.
                if (clickEvent == Events.Map)
                {
                    SetStatus(MainSteps.MapBackToBattle);
                    return true;
                }
                break;
            // Chapter, then mission, tracked by subStep. Chapter at None moves the arrow and
            // particles toward missionName2 and sets ChapterSelection; Mission at ChapterSelection
            // finishes. Example: a Mission click while subStep is None is blocked.
            case MainSteps.MapBackToBattle:
                //Chapter
                if ((clickEvent == Events.Chapter) && (subStep == SubSteps.None))
                {
                    MapButton mybtn = item.GetComponent<MapButton>();

                    if (mybtn != null && mybtn.name == chapterName)
                    {
                        // The arrow and map particles left by earlier steps are destroyed before
                        // new ones are made. Both must still exist, since .gameObject is read
                        // without a check.
                        Object.Destroy(globalSelectionArrow.gameObject);
                        Object.Destroy(tutorialParticlesMap.gameObject);

                        //Volvemos a dejar el chapterButton en su estado normal
                        GameObject chapterButton = GameObject.Find(chapterName);

                        if (chapterButton)
                        {
                            Canvas tutorialCanvas = chapterButton.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - MapBackToBattle: Canvas Component no encontrado");
                        }

                        // New map particles and a new arrow are instantiated. lateReparentMap
                        // attaches them to the missionName2 entry, with horizontal movement, over
                        // later frames.
                        tutorialParticlesMap = Object.Instantiate(_prefabParticlesMap);
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                        StartCoroutine(lateReparentMap(missionName2, SelectionArrow.AxisMovement.Horizontal));

                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.MapBackToBattle, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocusByName(missionName2));
                        }

                        // ChapterSelection is set last, after every object is rebuilt, and it is
                        // what lets the next Mission click through.
                        subStep = SubSteps.ChapterSelection;
                        return true;
                    }
                }
                //Mission
                else if (clickEvent == Events.Mission && subStep == SubSteps.ChapterSelection)
                {
                    UI.MissionItem mission = item.GetComponent<UI.MissionItem>();

                    // Only the mission named missionName2 passes. The arrow and map particles are
                    // then destroyed and the step becomes HeroSelectionBackToBattle.
                    if (mission != null && mission.name == missionName2)
                    {
                        //Quitamos la flecha
                        subStep = SubSteps.None;
                        Object.Destroy(globalSelectionArrow.gameObject);
                        Object.Destroy(tutorialParticlesMap);
                        SetStatus(MainSteps.HeroSelectionBackToBattle);

                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondMissionLevel);
                        return true;
                    }
                }
                break;

            // If this step's message exists and is inactive, every event passes, not only Battle.
            // While the message is active, or when there is no entry, only Battle passes.
            case MainSteps.HeroSelectionBackToBattle:
                {
                    GameObject msgTuto;

                    //Todavía no ha terminado el mensaje
                    if (msgDictionary.TryGetValue(MainSteps.HeroSelectionBackToBattle, out msgTuto) && !msgTuto.activeInHierarchy)
                    {
                        return true;
                    }

                    // Battle passes in any message state, and the step is not changed here.
                    if (clickEvent == Events.Battle)
                    {
                        return true;
                    }
                }
                break;

            // Follows the same pattern as BasicHero, but the new arrow targets victoryHomeButton,
            // and Menu moves the step on to MenuFusionSkill.
            case MainSteps.BackToBattleConfirm:
                {
                    GameObject msgTuto;
                    msgDictionary.TryGetValue(MainSteps.BackToBattleConfirm, out msgTuto);

                    if ((clickEvent == Events.CloseReward)
                        && (msgTuto != null)
                        && (msgTuto.activeInHierarchy == false))
                    {
                        return true;
                    }

                    if ((clickEvent == Events.CloseReward)
                        && (msgTuto != null)
                        && (msgTuto.activeInHierarchy))
                    {
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 60, 0);
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        StartCoroutine(lateReparentVictoryChest(victoryHomeButton, SelectionArrow.AxisMovement.Vertical, 0, 0));
                        return true;
                    }

                    // Menu passes whatever the message state. This branch sends its landmark after
                    // changing the step.
                    if (clickEvent == Events.Menu)
                    {
                        SetStatus(MainSteps.MenuFusionSkill);

                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionStart);
                        return true;
                    }
                }
                break;

            //He vuelto al menu y voy a Fusion
            case MainSteps.FusionSkillMapToFuse:
                // Back leads to MenuFusionSkill, the same step that Menu leads to from
                // BackToBattleConfirm.
                if (clickEvent == Events.Back)
                {
                    SetStatus(MainSteps.MenuFusionSkill);
                    return true;
                }
                break;

            case MainSteps.MenuFusionSkill:
                if (clickEvent == Events.Fuse)
                {
                    //Volvemos a dejar el fusionButton en su estado normal
                    GameObject fusion_button = GameObject.Find(fusionButton);

                    if (fusion_button)
                    {
                        Canvas tutorialCanvas = fusion_button.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - MenuFusionSkill: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.FusionSkillIntro);
                    return true;
                }
                break;

            case MainSteps.FusionSkillIntro:
                // Three presses in order, tracked by subStep: the main hero at None, the material
                // at FuseSkillMainSelected, then the power-up at FuseSkillMaterialSelected. The
                // branches are separate ifs, but each success returns at once, so any one event is
                // handled by at most one branch.
                if (clickEvent == Events.Hero && subStep == SubSteps.None)
                {
                    GameObject targetHero = null;
                    HeroSelectionItem heroClicked = item.GetComponent<HeroSelectionItem>();

                    // The main hero is matched against the literal key "bowman.dark" rather than a
                    // field.
                    if (heroClicked != null && heroClicked.key.CompareTo("bowman.dark") == 0)
                    {
                        Core.Class.Heroes.HeroDefinition hero = Core.App.getHeroList()[heroClicked.heroInfo.key];
                        Core.Class.Heroes.HeroStats heroStats = hero.calculateStats(heroClicked.heroInfo.level, heroClicked.heroInfo.tier, null, heroClicked.heroInfo.evolve);
                        // Example: a clicked copy already at maxLevel leaves targetHero null, so
                        // nothing below runs. The event then reaches the next if, which needs
                        // FuseSkillMainSelected, fails there too, and is blocked.
                        if (heroStats.level < heroStats.maxLevel)
                        {
                            targetHero = heroClicked.gameObject;
                        }

                        //Volvemos a dejar el hero object en su estado normal
                        if (targetHero)
                        {
                            Canvas tutorialCanvas = targetHero.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - FusionSkillIntro: Canvas Component no encontrado");

                            // The old particles and arrow are replaced by new ones on the object
                            // found by the fusionSkillMaterial name. That object must exist,
                            // because its transform is used without a check.
                            Object.Destroy(tutorialParticles.gameObject);
                            Object.Destroy(globalSelectionArrow.gameObject);

                            GameObject hasHeroMat = GameObject.Find(fusionSkillMaterial);
                            globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                            tutorialParticles = Object.Instantiate(_prefabParticles);
                            // SetParent with false keeps the particles' local values, which places
                            // them at the material object's origin.
                            tutorialParticles.transform.SetParent(hasHeroMat.transform, false);
                            // The arrow's local position is set before reParent, and its scale is
                            // set after.
                            globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                            globalSelectionArrow.reParent(hasHeroMat, SelectionArrow.AxisMovement.Vertical, 0, 0);
                            globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                            // Me situo con canvas order por encima del elemento oscuro
                            GameObject msgTuto;
                            if (msgDictionary.TryGetValue(MainSteps.FusionSkillIntro, out msgTuto))
                            {
                                TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                                if (canvasOrder != null)
                                {
                                    // Two focus coroutines start together, one on the material
                                    // object and one on the element named fusionInfo.
                                    StartCoroutine(canvasOrder.iFocus(hasHeroMat));
                                    StartCoroutine(canvasOrder.iFocusByName(fusionInfo));
                                }                                
                            }

                            // The material object is passed to the network runner's "moveTo"
                            // action.
                            App.getNetworkManager().GetRunner().OnAction("moveTo", hasHeroMat);
                            subStep = SubSteps.FuseSkillMainSelected;

                            //Analytics
                            Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionBow1);
                            return true;
                        }
                    }
                }
                //Voy a preguntar por el Heroe material
                if (clickEvent == Events.Hero && subStep == SubSteps.FuseSkillMainSelected)
                {
                    HeroSelectionItem heroClicked = item.GetComponent<HeroSelectionItem>();

                    // The material must match fusionSkillMaterial by key. Its own Canvas is reset
                    // directly through the clicked item, with no scene lookup.
                    if (heroClicked != null && heroClicked.key.CompareTo(fusionSkillMaterial) == 0)
                    {
                        //Volvemos a dejar el hero object en su estado normal
                        Canvas tutorialCanvas = heroClicked.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - FusionSkillIntro: Canvas Component no encontrado");

                        Object.Destroy(tutorialParticles.gameObject);
                        Object.Destroy(globalSelectionArrow.gameObject);

                        // The particles and arrow move on to the power-up button, which is found
                        // by name. The button must exist, since its transform is used directly.
                        GameObject hasPowerUpButton = GameObject.Find(powerUpButton);
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        tutorialParticles.transform.SetParent(hasPowerUpButton.transform, false);
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 50, 0);
                        globalSelectionArrow.reParent(hasPowerUpButton, SelectionArrow.AxisMovement.Vertical, 0, 0);
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                        // Me situo con canvas order por encima del elemento oscuro
                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.FusionSkillIntro, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocusByName(powerUpButton));
                        }

                        subStep = SubSteps.FuseSkillMaterialSelected;

                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionBow2);
                        return true;
                    }
                }
                //Voy a preguntar por el power-up
                if (clickEvent == Events.PowerUp && subStep == SubSteps.FuseSkillMaterialSelected)
                {
                    // subStep goes back to None first, ending the three-press sequence. The
                    // button's override is then cleared and the overlay hidden, with tutorialStep
                    // left unchanged.
                    subStep = SubSteps.None;

                    //Volvemos a dejar el PowerUpButton en su estado normal
                    GameObject hasPowerUpButton = GameObject.Find(powerUpButton);

                    if (hasPowerUpButton)
                    {
                        Canvas tutorialCanvas = hasPowerUpButton.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - FusionSkillIntro: Canvas Component no encontrado");
                    }

                    hideTutorial();

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionPowerup);

                    return true;
                }
                break;

            //El OK de la segunda fusión me muestra la flecha para atacar al enemigo definitivamente.
            case MainSteps.FusionSkillConfirm:
                // Runs the same two-press sequence as FusionConfirm, but the final Back leads to
                // MenuThirdCreation instead.
                if (clickEvent == Events.FuseOk)
                {
                    hideTutorial();
                    subStep = SubSteps.FuseBack;
                    globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = Object.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);
                    StartCoroutine(lateReparent(backButton, SelectionArrow.AxisMovement.Vertical, 0, -30));

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.secondFusionEnd);

                    return true;
                }
                //El back me hace volver a menu
                else if (clickEvent == Events.Back && subStep == SubSteps.FuseBack)
                {
                    subStep = SubSteps.None;
                    SetStatus(MainSteps.MenuThirdCreation, true, true, true);
                    return true;
                }
                break;

            //Me llevan a Menu
            case MainSteps.MenuThirdCreation:
                // Creation is the only event accepted. The creation button's override is cleared
                // and the step becomes ThirdCreationIntro.
                if (clickEvent == Events.Creation)
                {
                    //Volvemos a dejar el creation button en su estado normal
                    GameObject creation_button = GameObject.Find(creationButton);

                    if (creation_button)
                    {
                        Canvas tutorialCanvas = creation_button.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - MenuThirdCreation: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.ThirdCreationIntro);
                    return true;
                }
                break;

            //Me entran al Create
            case MainSteps.ThirdCreationIntro:
                // FreeSuperCube clears the override on the object named create and hides the
                // overlay. tutorialStep stays at ThirdCreationIntro here.
                if (clickEvent == Events.FreeSuperCube)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdHeroCreate);

                    //Volvemos a dejar el Create en su estado normal
                    GameObject create_radio = GameObject.Find(create);

                    if (create_radio)
                    {
                        Canvas tutorialCanvas = create_radio.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - ThirdCreationIntro: Canvas Component no encontrado");
                    }

                    hideTutorial();
                    return true;
                }
                break;

            case MainSteps.ThirdCreationConfirm:
                // Runs the same three presses as SecondCreationConfirm, reusing the
                // OkSecondCreation and ResetSecondCreation values. Here the final Back only resets
                // subStep and moves to MenuThirdMission, with no TryCompleteStep, SaveProgress or
                // landmark.
                if (clickEvent == Events.CreationShowOk)
                {
                    if (subStep == SubSteps.None)
                    {
                        showMsg();
                        subStep = SubSteps.OkSecondCreation;
                        return true;
                    }                    
                }
                else if (clickEvent == Events.ResetCreation && subStep == SubSteps.OkSecondCreation)
                {
                    hideTutorial();
                    subStep = SubSteps.ResetSecondCreation;
                    globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = Object.Instantiate(_prefabParticles);
                    globalSelectionArrow.transform.localPosition = new Vector3(0, -20, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);

                    StartCoroutine(lateReparent(backButton, SelectionArrow.AxisMovement.Vertical, 0, 0));                    
                    return true;
                }
                else if (clickEvent == Events.Back && subStep == SubSteps.ResetSecondCreation)
                {
                    subStep = SubSteps.None;
                    SetStatus(MainSteps.MenuThirdMission);
                    return true;
                }
                break;

            case MainSteps.MenuThirdMission:
                // Map is the only event accepted, and moves the step to MapThirdMission.
                if (clickEvent == Events.Map)
                {
                    SetStatus(MainSteps.MapThirdMission);
                    return true;
                }
                break;

            // Mirrors MapBackToBattle, but uses missionName3 and leads to
            // HeroSelectionThirdMission.
            case MainSteps.MapThirdMission:
                //Chapter
                if ((clickEvent == Events.Chapter) && (subStep == SubSteps.None))
                {
                    MapButton mybtn = item.GetComponent<MapButton>();

                    if (mybtn != null && mybtn.name == chapterName)
                    {
                        Object.Destroy(globalSelectionArrow.gameObject);
                        Object.Destroy(tutorialParticlesMap.gameObject);

                        //Volvemos a dejar el chapterButton en su estado normal
                        GameObject chapterButton = GameObject.Find(chapterName);

                        if (chapterButton)
                        {
                            Canvas tutorialCanvas = chapterButton.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - MapThirdMission: Canvas Component no encontrado");
                        }

                        tutorialParticlesMap = Object.Instantiate(_prefabParticlesMap);
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                        StartCoroutine(lateReparentMap(missionName3, SelectionArrow.AxisMovement.Horizontal));

                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.MapThirdMission, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocusByName(missionName3));
                        }

                        subStep = SubSteps.ChapterSelection;
                        return true;
                    }
                }
                //Mission
                else if (clickEvent == Events.Mission && subStep == SubSteps.ChapterSelection)
                {
                    UI.MissionItem mission = item.GetComponent<UI.MissionItem>();

                    if (mission != null && mission.name == missionName3)
                    {
                        //Quitamos la flecha
                        subStep = SubSteps.None;
                        Object.Destroy(globalSelectionArrow.gameObject);
                        Object.Destroy(tutorialParticlesMap);
                        SetStatus(MainSteps.HeroSelectionThirdMission);

                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdMissionLevel);
                        return true;
                    }
                }
                break;


            //Ya he sido tocado el heroe de las 4. Pongo más flechas y debo seleccionarlo para continuar.
            case MainSteps.HeroSelectionThirdMission:
                // Works like HeroSelection, but with three heroes. Slots 0, 1 and 2, in that
                // order, move subStep through First, Second and ThirdHeroSelected, with the arrow
                // following each time. Example: clicks on 0, 1, 1 leave subStep at
                // SecondHeroSelected, and the last click is blocked.
                if (clickEvent == Events.Hero)
                {
                    HeroSelectionManager msel = GameObject.Find(heroSelectionManager).GetComponent<HeroSelectionManager>();

                    if ((subStep == SubSteps.None) && (childPosition(msel.heroContent, item.transform) == 0))
                    {
                        subStep = SubSteps.FirstHeroSelected;

                        GameObject father = msel.heroContent.GetChild(1).gameObject; 

                        //Reofrenciamos la particula a la flecha y la flecha a esa particula
                        tutorialParticlesMap.transform.SetParent(father.transform, false);
                        tutorialParticlesMap.SetActive(true);
                        globalSelectionArrow.reParent(msel.heroContent.GetChild(1).gameObject, SelectionArrow.AxisMovement.Vertical, 0, 0);

                        // Me situo con canvas order por encima del elemento oscuro
                        GameObject msgTuto; 
                        if (msgDictionary.TryGetValue(MainSteps.HeroSelectionThirdMission, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocus(father));
                        }
                        return true;
                    }
                    else if ((subStep == SubSteps.FirstHeroSelected) && (childPosition(msel.heroContent, item.transform) == 1))
                    {
                        subStep = SubSteps.SecondHeroSelected;                        

                        // After the second pick, the arrow and particles move to slot 2, the hero
                        // expected last.
                        GameObject father = msel.heroContent.GetChild(2).gameObject;

                        //Reofrenciamos la particula a la flecha y la flecha a esa particula
                        tutorialParticlesMap.transform.SetParent(father.transform, false);
                        tutorialParticlesMap.SetActive(true);
                        globalSelectionArrow.reParent(msel.heroContent.GetChild(2).gameObject, SelectionArrow.AxisMovement.Vertical, 0, 0);

                        // Me situo con canvas order por encima del elemento oscuro
                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.HeroSelectionThirdMission, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocus(father));
                        }
                        return true;
                    }
                    else if ((subStep == SubSteps.SecondHeroSelected) && (childPosition(msel.heroContent, item.transform) == 2))
                    {
                        // The third pick raises the arrow to (0, 80, 0) and moves it, with the
                        // particles, onto "Fight", as the second pick does in HeroSelection.
                        subStep = SubSteps.ThirdHeroSelected;

                        //Movemos la flecha arriba
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);

                        //Reofrenciamos la particula a la flecha, a la nueva posición y la flecha a esa particula
                        GameObject father = GameObject.Find("Fight");
                        tutorialParticlesMap.transform.SetParent(father.transform, false);
                        tutorialParticlesMap.SetActive(true);
                        globalSelectionArrow.reParent(father, SelectionArrow.AxisMovement.Vertical, 0, 0);

                        // Me situo con canvas order por encima del elemento oscuro
                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.HeroSelectionThirdMission, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocus(father));
                        }
                        return true;
                    }
                }

                //Battle
                else if (clickEvent == Events.Battle)
                {
                    // Battle passes only after all three heroes are picked. The step then becomes
                    // ThirdMissionConfirm and the arrow is destroyed.
                    if (subStep == SubSteps.ThirdHeroSelected)
                    {
                        //Analytics
                        Analytics.send_FTUELandMark(Analytics.ftueLandMark.thirdMissionBattle);

                        //Quitamos la flecha
                        subStep = SubSteps.None;
                        SetStatus(MainSteps.ThirdMissionConfirm);
                        Object.Destroy(globalSelectionArrow.gameObject);
                        return true;
                    }
                }
                break;

            case MainSteps.ThirdMissionConfirm:
                // Only CloseReward passes, and the step is not changed here.
                if (clickEvent == Events.CloseReward)
                    return true;
                break;

            //Me quedo a la espera de que clickeen el item de quest
            case MainSteps.QuestItem:
                // A quest collect event needs a non-null item, since GetComponent is called on it.
                // Objects without a QuestItemScript, and items that report they are not
                // collectable, are blocked. The step is not changed here.
                if (clickEvent == Events.QuestCollect)
                {
                    //Recojo el QuestItemScript  
                    QuestItemScript mission = item.GetComponent<QuestItemScript>();

                    if (mission != null && mission.Collectable())
                    {
                        //Dejo que llegue el siguiente paso del evento 
                        return true;                        
                    }
                }
                break;

            //Me quedo a la espera de que vayan a la tienda
            case MainSteps.MenuShop:
                // Shop is the only event accepted, and moves the step to Shop. No canvas is reset
                // in this case.
                if (clickEvent == Events.Shop)
                {
                    SetStatus(MainSteps.Shop);
                    return true;
                }
                break;

            //Me quedo a la espera de que vayan a personajes
            case MainSteps.MenuCharacters:
                // Characters is the only event accepted, and moves the step to CharactersIntro. No
                // canvas is reset in this case.
                if (clickEvent == Events.Characters)
                {                    
                    SetStatus(MainSteps.CharactersIntro);
                    return true;
                }
                break;

            case MainSteps.CharactersIntro:
                // CharactersSkills clears the override on skillsButton, moves the step to
                // CharactersSkills1 and shows its message.
                if (clickEvent == Events.CharactersSkills)
                {
                    //Volvemos a dejar el Skills en su estado normal
                    GameObject skillsButton_radio = GameObject.Find(TutorialManager.skillsButton);

                    if (skillsButton_radio)
                    {
                        Canvas tutorialCanvas = skillsButton_radio.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - CharactersIntro: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.CharactersSkills1);
                    showMsg();
                    return true;
                }
                break;

            case MainSteps.CharactersSkills1:
                // CharactersEvolve does the same for evolveButton, then moves the step to
                // CharactersEvolve1.
                if (clickEvent == Events.CharactersEvolve)
                {
                    //Volvemos a dejar el Evolve en su estado normal
                    GameObject evolveButton_radio = GameObject.Find(TutorialManager.evolveButton);

                    if (evolveButton_radio)
                    {
                        Canvas tutorialCanvas = evolveButton_radio.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - CharactersSkills1: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.CharactersEvolve1);
                    showMsg();
                    return true;
                }
                break;

            //Espero a que entre en el mapa y nos vuelvan a decir de dirigirnos al mapa
            case MainSteps.MenuChapterUnlocked:
                // Map passes and the step is completed with the flags true and false. SetStatus is
                // not called here.
                if (clickEvent == Events.Map)
                {
                    TryCompleteStep(MainSteps.MenuChapterUnlocked, true, false);                    
                    return true;
                }
                break;

            //Espero a que nos pasen q hemos desbloqueado 1 amigo, NPC
            case MainSteps.FriendsUnlocked:
                //Me han pasado el amigo de NPC, aceptamos.
                if ((clickEvent == Events.Friend) && (item.name.CompareTo(TutorialManager.friendNPC) == 0))                
                {
                    // The friend event must come with the object named friendNPC, and item.name is
                    // read without a null check. On a match, the step is completed, the overlay
                    // hidden and the server told, as in the Inbox case.
                    TryCompleteStep(MainSteps.FriendsUnlocked, true, true);
                    hideTutorial();

                    // Guardamos que se ha terminado el tutorial en el Servidor
                    Dictionary<string, object> eventAtributes = new Dictionary<string, object>();
                    eventAtributes.Add("tutorialStep", MainSteps.FriendsUnlocked.ToString());
                    App.getNetworkManager().queryEvent("tutorialEvent", eventAtributes);
                    
                    return true;
                }
                break;

            //Jugador en menu, quedo a la espera de que nos aconsejen a modo de tutorial ir al Arena
            case MainSteps.ArenaNameConfirm:
                // Defenders clears the override on defendersButton, moves the step to
                // ArenaDefenders and shows its message.
                if (clickEvent == Events.Defenders)
                {
                    GameObject defenders = GameObject.Find(TutorialManager.defendersButton);

                    if (defenders)
                    {
                        Canvas tutorialCanvas = defenders.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - ArenaNameConfirm: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.ArenaDefenders);
                    showMsg();
                    return true;
                }
                break;

            case MainSteps.ArenaDefenders:
                // SaveDefenders passes with a landmark, and the step is not changed here.
                if (clickEvent == Events.SaveDefenders)
                {
                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialSelectHeroes);
                    return true;
                }
                break;

            case MainSteps.ArenaDefendersConfirm:
                // Safe clears the override on safeButton, moves the step to ArenaSafe and shows
                // its message.
                if (clickEvent == Events.Safe)
                {
                    GameObject safeBtn = GameObject.Find(TutorialManager.safeButton);

                    if (safeBtn)
                    {
                        Canvas tutorialCanvas = safeBtn.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - ArenaDefendersConfirm: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.ArenaSafe);
                    showMsg();

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialSafe);
                    return true;
                }
                break;

            case MainSteps.ArenaSafe:
                // CollectSafe hides the overlay and passes, without changing the step.
                if (clickEvent == Events.CollectSafe)
                {
                    hideTutorial();

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialRecollect);
                    return true;
                }
                break;

            case MainSteps.ArenaSafeConfirm:
                // Two presses. Back at None sets SafeBack and points a new arrow and particles at
                // the arena battle button; BattleOpponent at SafeBack undoes all of that and moves
                // the step to ArenaBattle.
                if (clickEvent == Events.Back && subStep == SubSteps.None)
                {
                    // subStep is set before the lookup. Back therefore passes, and the sequence
                    // advances, even when the battle button is not found; the arrow is then simply
                    // not rebuilt.
                    subStep = SubSteps.SafeBack;

                    GameObject battleArenaBtn = GameObject.Find(TutorialManager.arenaBattleButton);

                    if (battleArenaBtn)
                    {
                        //Eliminamos la flecha
                        if (globalSelectionArrow != null)
                            Object.Destroy(globalSelectionArrow.gameObject);

                        //Eliminamos la particula
                        if (tutorialParticles != null)            
                            Object.Destroy(tutorialParticles.gameObject); 

                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 80, 0);
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        
                        //Enganchamos la flecha encima del botón de combate
                        globalSelectionArrow.reParent(battleArenaBtn, SelectionArrow.AxisMovement.Vertical, 0, 0);

                        //Enganchamos la particula encima del botón de combate
                        tutorialParticles.transform.localPosition = new Vector3(0, 25, 0);
                        // SetParent with worldPositionStays false keeps the local position set
                        // just above, so (0, 25, 0) becomes an offset from the battle button.
                        tutorialParticles.transform.SetParent(battleArenaBtn.transform, false);                        

                        //Ponemos el arenaBattleButton por encima del elemento oscuro
                        GameObject arenaBattleButton = GameObject.Find(TutorialManager.arenaBattleButton);

                        if (arenaBattleButton)
                        {
                            Canvas tutorialCanvas = arenaBattleButton.GetComponent<Canvas>();

                            // A Canvas is added if one is missing. With overrideSorting on the
                            // "Modal" layer at order 300, the button then draws above the overlay.
                            if (tutorialCanvas == null)
                                tutorialCanvas = arenaBattleButton.AddComponent<Canvas>();

                            tutorialCanvas.overrideSorting = true;
                            tutorialCanvas.sortingLayerName = "Modal";
                            tutorialCanvas.sortingOrder = 300;

                            // A button under its own Canvas needs a GraphicRaycaster on that
                            // Canvas to keep receiving UI clicks, so one is added if absent.
                            if (arenaBattleButton.GetComponent<UnityEngine.UI.GraphicRaycaster>() == null)
                                arenaBattleButton.AddComponent<UnityEngine.UI.GraphicRaycaster>();
                        }
                    }                        

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialMenu);
                    return true;
                }
                else if (clickEvent == Events.BattleOpponent && subStep == SubSteps.SafeBack)
                {
                    GameObject arenaBattleButton = GameObject.Find(TutorialManager.arenaBattleButton);

                    if (arenaBattleButton)
                    {
                        Canvas tutorialCanvas = arenaBattleButton.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - ArenaSafeConfirm: Canvas Component no encontrado");
                    }

                    // subStep is reset. The particles and arrow are then destroyed only if they
                    // still exist, using Unity's implicit bool test.
                    subStep = SubSteps.None;

                    //Eliminamos la particula
                    if (tutorialParticles)
                        Object.Destroy(tutorialParticles.gameObject);

                    //Eliminamos la flecha
                    if (globalSelectionArrow)
                        Object.Destroy(globalSelectionArrow.gameObject);
                        
                    // The step becomes ArenaBattle and its message is shown.
                    SetStatus(MainSteps.ArenaBattle);
                    showMsg();

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialFight);
                    return true;
                }
                break;

            case MainSteps.ArenaBattle:
                //Nos dirigen al a combatir. Me quedo a la espera de que hayan combatido
                if (clickEvent == Events.BattleOpponent)
                {
                    // BattleOpponent completes this step and hides the overlay.
                    TryCompleteStep(MainSteps.ArenaBattle, true, true);
                    hideTutorial();

                    //Analytics
                    Analytics.send_FTUELandMark(Analytics.ftueLandMark.arenaTutorialEnemy);
                    return true;
                }
                break;

            //Menu -> mensaje inbox. Me quedo a la espera de que vayan a inbox
            case MainSteps.EvolveMenu:
                // Inbox clears the inbox button's override and moves the step to EvolveInbox, with
                // three true flags.
                if (clickEvent == Events.Inbox)
                {
                    //Volvemos a dejar el inbox button en su estado normal
                    GameObject inbox_button = GameObject.Find(inboxButton);

                    if (inbox_button)
                    {
                        Canvas tutorialCanvas = inbox_button.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - EvolveMenu: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.EvolveInbox, true, true, true);
                    return true;
                }
                break;

            //Me espero a que vayan a inbox, cojan el evolve item y le den a claim. Luego vuelvo a menu y a hero
            case MainSteps.EvolveInbox:
                // At None, only the inbox entry at sibling index 1 passes. Any other entry is
                // blocked.
                if (clickEvent == Events.InboxItem && subStep == SubSteps.None)
                {
                    // El siguiente paso no es el del evolve item recogido
                    if (item.transform.GetSiblingIndex() == 1)
                    {
                        //No bloqueo
                        return true;
                    }
                }
                else if (clickEvent == Events.InboxClaimed)
                {
                    // InboxClaimed never returns true: after either sub-branch it breaks out, so
                    // the claim press itself is blocked. At None an arrow is built for collect; at
                    // InboxBack one is built for the inbox back button. Neither sub-branch changes
                    // subStep.
                    if (subStep == SubSteps.None)
                    {
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        // lateReparent places the arrow at collect, moving horizontally, with a
                        // -100 offset.
                        StartCoroutine(lateReparent(collect, SelectionArrow.AxisMovement.Horizontal, -100, 0));
                    }
                    else if (subStep == SubSteps.InboxBack)
                    {   
                        // The inbox back button must exist here, because its transform is used
                        // without a check.
                        GameObject InboxBack = GameObject.Find(inboxBackButton);
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                        tutorialParticles.transform.SetParent(InboxBack.transform, false);
                        // The arrow moves horizontally with offsets 60 and 0, and its scale is
                        // then flipped on Y.
                        globalSelectionArrow.reParent(InboxBack, SelectionArrow.AxisMovement.Horizontal, 60, 0);                        
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, -1.3f, 1.3f);
               
                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.EvolveInbox, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocusByName(inboxBackButton));
                        }
                    }
                }
                else if (clickEvent == Events.Back && subStep == SubSteps.InboxBack)
                {
                    // Back at InboxBack clears the overrides on both the inbox dialog and its back
                    // button before moving on.
                    GameObject inboxDialog = GameObject.Find(TutorialManager.inboxDialog);
                    if (inboxDialog)
                    {
                        Canvas tutorialCanvas = inboxDialog.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - EvolveInbox: Canvas Component no encontrado");
                    }

                    GameObject InboxBack = GameObject.Find(inboxBackButton);
                    if (InboxBack)
                    {
                        Canvas tutorialCanvas = InboxBack.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - EvolveInbox: Canvas Component no encontrado");
                    }

                    // subStep is cleared before the step changes to EvolveMenuToHeroes.
                    subStep = SubSteps.None;

                    SetStatus(MainSteps.EvolveMenuToHeroes, true, true, true);
                    hideTutorial();
                    return true;
                }
                break;

            //Mensaje de llevar al menu y quedarme a la espera de que le den a character (son rankeables)
            case MainSteps.EvolveMenuToHeroes:
                // Characters clears the override on heroesButton and moves the step to
                // EvolveCharacters.
                if (clickEvent == Events.Characters)
                {
                    //Volvemos a dejar el heroesButton en su estado normal
                    GameObject evolveButton_radio = GameObject.Find(TutorialManager.heroesButton);

                    if (evolveButton_radio)
                    {
                        Canvas tutorialCanvas = evolveButton_radio.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - EvolveMenuToHeroes: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.EvolveCharacters, true, true, true);
                    hideTutorial();
                    return true;
                }
                break;

            case MainSteps.EvolveCharacters:
                // The CharactersHero press must come from an item that has a SelectionArrow among
                // its children, that is, the hero currently pointed at. Presses on other heroes
                // are blocked.
                if (clickEvent == Events.CharactersHero && subStep == SubSteps.None && item.GetComponentInChildren<SelectionArrow>())
                {
                    // Any existing arrow and particles are destroyed first. New ones are then
                    // placed on the evolve button, which is found by name and used without a
                    // check.
                    if (globalSelectionArrow != null)
                        Object.Destroy(globalSelectionArrow.gameObject);

                    //Eliminamos la particula
                    if (tutorialParticles != null)
                        Object.Destroy(tutorialParticles.gameObject);

                    //Enganchamos la flecha y particula en la posición deseada
                    GameObject evolveButton = GameObject.Find(TutorialManager.evolveButton);
                    globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                    tutorialParticles = Object.Instantiate(_prefabParticles);
                    tutorialParticles.transform.localPosition = new Vector3(0, 0, 0);
                    tutorialParticles.transform.SetParent(evolveButton.transform, false);
                    // The arrow moves horizontally with a -60 offset and is scaled to 1.3 without
                    // flipping.
                    globalSelectionArrow.reParent(evolveButton, SelectionArrow.AxisMovement.Horizontal, -60, 0);
                    globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    // Me situo con canvas order por encima del elemento oscuro
                    GameObject msgTuto;
                    if (msgDictionary.TryGetValue(MainSteps.EvolveCharacters, out msgTuto))
                    {
                        TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                        if (canvasOrder != null) StartCoroutine(canvasOrder.iFocus(evolveButton));
                    }

                    subStep = SubSteps.EvolveMainSelected;
                    return true;
                }
                else if (clickEvent == Events.CharactersEvolve && subStep == SubSteps.EvolveMainSelected)
                {
                    // CharactersEvolve at EvolveMainSelected moves the step to EvolveHeroAction.
                    // The overlay is hidden, then showMsg runs, and subStep is reset last.
                    SetStatus(MainSteps.EvolveHeroAction, true, true, true);
                    hideTutorial();
                    showMsg();
                    subStep = SubSteps.None;
                    return true;
                }
                break;

            case MainSteps.EvolveHeroAction:
                // Only HeroEvolve passes, and the step is left unchanged.
                if (clickEvent == Events.HeroEvolve)
                    return true;
                break;

            case MainSteps.EvolveHeroConfirm:
                //Quedarm a la espera de que me hagan click (boton duplicado)
                if (clickEvent == Events.CharactersHero)                
                    return true;                                
                break;

            //Quedarme a la espera de otra task
            case MainSteps.QuestTask:
                // QuestsTask clears the override on questTask, then completes this step and hides
                // the overlay.
                if (clickEvent == Events.QuestsTask)
                {
                    //Volvemos a dejar el Quest en su estado normal
                    GameObject questTask_btn = GameObject.Find(questTask);

                    if (questTask_btn)
                    {
                        Canvas tutorialCanvas = questTask_btn.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - QuestTask: Canvas Component no encontrado");
                    }

                    TryCompleteStep(MainSteps.QuestTask, true, true);
                    hideTutorial();
                    return true;
                }
                break;


            // Follows the same pattern as BackToBattleConfirm, with the arrow sent to
            // victoryHomeButton. Menu moves the step on to MenuNanoChip.
            case MainSteps.NanoChipReward:
                //Todavía no ha terminado el mensaje
                {
                    GameObject msgTuto;
                    msgDictionary.TryGetValue(MainSteps.NanoChipReward, out msgTuto);

                    if ((clickEvent == Events.CloseReward)
                        && (msgTuto != null)
                        && (msgTuto.activeInHierarchy == false))
                    {
                        return true;
                    }

                    if ((clickEvent == Events.CloseReward)
                        && (msgTuto != null)
                        && (msgTuto.activeInHierarchy))
                    {
                        globalSelectionArrow = Object.Instantiate(_prefab).GetComponent<SelectionArrow>();
                        tutorialParticles = Object.Instantiate(_prefabParticles);
                        globalSelectionArrow.transform.localPosition = new Vector3(0, 60, 0);
                        globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        StartCoroutine(lateReparentVictoryChest(victoryHomeButton, SelectionArrow.AxisMovement.Vertical, 0, 0));
                        return true;
                    }

                    if (clickEvent == Events.Menu)
                    {
                        SetStatus(MainSteps.MenuNanoChip);
                        return true;
                    }
                }
                break;


            //He vuelto al menu y voy a Heroes
            case MainSteps.MenuNanoChip:
                // Characters clears the override on heroesButton, moves the step to NanoChipIntro
                // and hides the overlay.
                if (clickEvent == Events.Characters)
                {
                    //Volvemos a dejar el heroesButton en su estado normal
                    GameObject heroesButton_radio = GameObject.Find(TutorialManager.heroesButton);

                    if (heroesButton_radio)
                    {
                        Canvas tutorialCanvas = heroesButton_radio.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - MenuNanoChip: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.NanoChipIntro, true, true, true);
                    hideTutorial();
                    return true;
                }
                break;

            //Voy al Nano Chip
            case MainSteps.NanoChipIntro:
                // CharactersRune clears the override on nanoButton, moves the step to
                // NanoChipEquipIntro and shows its message.
                if (clickEvent == Events.CharactersRune)
                {
                    //Volvemos a dejar el nanoButton en su estado normal
                    GameObject nanobot_radio = GameObject.Find(TutorialManager.nanoButton);

                    if (nanobot_radio)
                    {
                        Canvas tutorialCanvas = nanobot_radio.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - NanoChipIntro: Canvas Component no encontrado");
                    }

                    SetStatus(MainSteps.NanoChipEquipIntro, true, true, true);
                    showMsg();
                    return true;
                }
                break;

            //Tengo que clicar en la posición de la runa ganada.
            case MainSteps.NanoChipEquipIntro:
                {                    
                    // Here item is tested for null before use. Only the NanobotItem whose pos is 5
                    // passes; example: a click on pos 3 falls through and is blocked.
                    if (clickEvent == Events.CharacterRune && item != null)
                    {
                        NanobotItem inventoryNanobotItem = item.GetComponent<NanobotItem>();

                        //Es la posición de la runa clicada
                        if (inventoryNanobotItem && inventoryNanobotItem.pos == 5)
                        {
                            SetStatus(MainSteps.NanoChipEquip, true, true, true);
                            showMsg();
                            return true;
                        }
                    }
                }
                break;            

            //Selección de la runa (equipar)
            case MainSteps.NanoChipEquip:
                // Two presses. SelectRune at None, on the rune whose runeInfo.p is 5, sets
                // RuneSelected and points the arrow at the equip button. RuneEquip at RuneSelected
                // then resets subStep and hides the overlay.
                if (clickEvent == Events.SelectRune && subStep == SubSteps.None)
                {
                    NanobotItem inventoryNanobotItem = item.GetComponent<NanobotItem>();

                    if (inventoryNanobotItem && inventoryNanobotItem.runeInfo != null && inventoryNanobotItem.runeInfo.p == 5)
                    {
                        subStep = SubSteps.RuneSelected;

                        //Clicado el nanobot en el inventario. Aparece la flecha y el mensaje solicitandome equipar
                        GameObject nanobots = GameObject.Find(TutorialManager.nanobots);

                        if (nanobots)
                        {
                            Canvas tutorialCanvas = nanobots.GetComponent<Canvas>();

                            if (tutorialCanvas)
                                tutorialCanvas.overrideSorting = false;
                            else
                                Debug.LogWarning("TUTORIAL-EXPECTED EVENT - NanoChipEquip: Canvas Component no encontrado");
                        }

                        GameObject msgTuto;
                        if (msgDictionary.TryGetValue(MainSteps.NanoChipEquip, out msgTuto))
                        {
                            TutorialCanvasOrder canvasOrder = msgTuto.GetComponentInChildren<TutorialCanvasOrder>();
                            if (canvasOrder != null) StartCoroutine(canvasOrder.iFocusByName(TutorialManager.selectedRune));
                        }

                        // The arrow is repositioned only if it still exists. lateReparentMap is
                        // started either way.
                        if (globalSelectionArrow)
                        {
                            globalSelectionArrow.transform.localPosition = new Vector3(0, 30, 0);
                            globalSelectionArrow.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        }
                        
                        // lateReparentMap attaches the arrow to the equipRune element, with
                        // vertical movement, over later frames.
                        StartCoroutine(lateReparentMap(equipRune, SelectionArrow.AxisMovement.Vertical));
                        return true;
                    }
                }
                else if (clickEvent == Events.RuneEquip && subStep == SubSteps.RuneSelected)
                {
                    subStep = SubSteps.None;
                    hideTutorial();
                    return true;
                }
                break;

            //Me ofrece la mejora.
            case MainSteps.NanoChipImprove:
                // RuneUpgrade moves the step to NanoChipImproveAction.
                if (clickEvent == Events.RuneUpgrade)
                {
                    SetStatus(MainSteps.NanoChipImproveAction, true, true, true);
                    return true;
                }
                break;

            //Doy al botón de mejorar y espero.
            case MainSteps.NanoChipImproveAction:
                // RuneUpgradeAction clears the override on upgradeButton and passes, without
                // changing the step.
                if (clickEvent == Events.RuneUpgradeAction)
                {
                    //Volvemos a dejar el upgradebtn en su estado normal
                    GameObject runaMejora = GameObject.Find(upgradeButton);

                    if (runaMejora)
                    {
                        Canvas tutorialCanvas = runaMejora.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - NanoChipImproveAction: Canvas Component no encontrado");
                    }

                    return true;
                }
                break;


            //Me aconsejanq ue vaya a menú a la torre completada
            case MainSteps.TowerComplete:
                // CompleteTower clears the override on the towerRewards object before completing
                // the step.
                if (clickEvent == Events.CompleteTower)
                {
                    //Volvemos a dejar el botón de la torre en su estado normal
                    GameObject torreBtn = GameObject.Find(towerRewards);

                    if (torreBtn)
                    {
                        Canvas tutorialCanvas = torreBtn.GetComponent<Canvas>();

                        if (tutorialCanvas)
                            tutorialCanvas.overrideSorting = false;
                        else
                            Debug.LogWarning("TUTORIAL-EXPECTED EVENT - TowerComplete: Canvas Component no encontrado");
                    }

                    TryCompleteStep(MainSteps.TowerComplete, true, true);
                    hideTutorial();
                    // This step is completed and the tutorial hidden, and the method returns true,
                    // so the normal tower action runs as well.
                    return true;
                }
                break;

            //Si el juego esta en Completado tutorial no nos interesa verificar nada
            case MainSteps.Completed:
                    // Completed passes every event, even while active is still true.
                    return true;
        }

        //En todos los casos bloqueamos los touchs propios de forma que ninguna otra opción te permite avanzar en el tutorial
        return false;
    }

}
