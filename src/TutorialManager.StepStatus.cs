/*
 * Tracks and changes the status of each tutorial step, keyed by MainSteps in
 * _tutorialProgress.progress, where each status is one of the int values NotStarted, InProgress or
 * Completed. SetStatus moves the tutorial forward: through TryCompleteStep and UpdateStepStatus it
 * marks the step held in tutorialStep as Completed and the new one as InProgress. It then sets
 * isDirty and can call SaveProgress. ResetSteps rolls statuses back, often cascading down a chain
 * of later steps. The TutorialStep* queries and GetStepStatus read the same dictionary, and
 * SetRunner must run before SetCamera because both read runner.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public partial class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Rolls back statuses in memory only: it neither sets isDirty nor calls SaveProgress, so
    /// callers must persist afterwards if the reset should survive. Steps missing from the
    /// dictionary are skipped silently, and a step with no case here changes nothing.
    /// </summary>
    void ResetSteps(MainSteps step)
    {
        TutorialManager.Definition.StepConfig config;
        switch (step)
        {
            // Main story chain: each case resets its own group and then recurses into the next
            // confirm step, so the order is FreeCards, FreeCardsConfirm, SecondCreationConfirm,
            // BasicHero, FusionConfirm, BackToBattleConfirm, FusionSkillConfirm,
            // ThirdCreationConfirm, ThirdMissionConfirm. Resetting an early step therefore resets
            // every later step in the chain.
            case MainSteps.FreeCards:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FreeCards, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FreeCardsConfirm, out config))
                        config.status = NotStarted;
                    // Continues the cascade; FreeCardsConfirm's own status was already reset just
                    // above, because its case below does not reset itself.
                    ResetSteps(MainSteps.FreeCardsConfirm);

                }
                break;
            // Resets only the menu step that leads into the second creation, then hands off to
            // SecondCreationConfirm for the rest of that group.
            case MainSteps.FreeCardsConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuSecondCreation, out config))
                        config.status = NotStarted;

                    ResetSteps(MainSteps.SecondCreationConfirm);
                }
                break;
            case MainSteps.SecondCreationConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.SecondCreation, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.SecondCreationToken, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.SecondCreationConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuMap, out config))
                        config.status = NotStarted;

                    // Moves on to the BasicHero group, which covers map, mission and hero
                    // selection before the fusion menu.
                    ResetSteps(MainSteps.BasicHero);
                }
                break;
            case MainSteps.BasicHero:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.Map, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.Mission, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.RewardsHeroSelection, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.HeroSelection, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.BasicHero, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuFusion, out config))
                        config.status = NotStarted;

                    // Each group also resets the menu entry of the following group (MenuFusion
                    // here) before recursing, so that menu prompt is shown again.
                    ResetSteps(MainSteps.FusionConfirm);
                }
                break;
            case MainSteps.FusionConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionIntro, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionMainHero, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionMainHeroInfo, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionMaterial, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.Fusion, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuBackToBattle, out config))
                        config.status = NotStarted;

                    ResetSteps(MainSteps.BackToBattleConfirm);
                }
                break;
            case MainSteps.BackToBattleConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MapBackToBattle, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.HeroSelectionBackToBattle, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.BackToBattleConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.BackToBattleConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionSkillMapToFuse, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuFusionSkill, out config))
                        config.status = NotStarted;

                    ResetSteps(MainSteps.FusionSkillConfirm);
                }
                break;
            case MainSteps.FusionSkillConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionSkillIntro, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.FusionSkillConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuThirdCreation, out config))
                        config.status = NotStarted;

                    ResetSteps(MainSteps.ThirdCreationConfirm);
                }
                break;
            case MainSteps.ThirdCreationConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ThirdCreationIntro, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ThirdCreationConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MenuThirdMission, out config))
                        config.status = NotStarted;

                    ResetSteps(MainSteps.ThirdMissionConfirm);
                }
                break;
            // End of the main chain: it makes no recursive call, so the recursion always
            // terminates here.
            case MainSteps.ThirdMissionConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.MapThirdMission, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.HeroSelectionThirdMission, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ThirdMissionConfirm, out config))
                        config.status = NotStarted;
                }
                break;
            // From here on the cases stand alone and do not recurse. The item step is put back to
            // InProgress rather than NotStarted, so the player returns to it while its
            // confirmation starts over.
            case MainSteps.QuestConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.QuestItem, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.QuestConfirm, out config))
                        config.status = NotStarted;
                }
                break;
            case MainSteps.InboxItemConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.InboxItem, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.InboxItemConfirm, out config))
                        config.status = NotStarted;
                }
                break;
            // Arena cases form a ladder: the confirm step being reset returns its predecessor to
            // InProgress and clears itself and every later arena step. For example,
            // ArenaSafeConfirm puts ArenaDefendersConfirm in progress and resets ArenaSafe,
            // ArenaSafeConfirm and ArenaBattle.
            case MainSteps.ArenaNameConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaName, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaNameConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaDefenders, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaDefendersConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaSafe, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaSafeConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaBattle, out config))
                        config.status = NotStarted;
                }
                break;
            case MainSteps.ArenaDefendersConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaNameConfirm, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaDefenders, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaDefendersConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaSafe, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaSafeConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaBattle, out config))
                        config.status = NotStarted;
                }
                break;
            case MainSteps.ArenaSafeConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaDefendersConfirm, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaSafe, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaSafeConfirm, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.ArenaBattle, out config))
                        config.status = NotStarted;
                }
                break;
            // Only the Artefacts step itself is touched, and it is set to InProgress.
            case MainSteps.Artefacts:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.Artefacts, out config))
                        config.status = InProgress;

                }
                break;
            // Clears the whole evolve sequence, from the menu through the hero confirmation.
            case MainSteps.EvolveMenu:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveMenu, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveInbox, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveMenuToHeroes, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveCharacters, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveHeroAction, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveHeroConfirm, out config))
                        config.status = NotStarted;
                }
                break;
            // Keeps EvolveMenuToHeroes in progress and clears the three steps after it;
            // EvolveHeroConfirm below does exactly the same.
            case MainSteps.EvolveMenuToHeroes:
                {

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveMenuToHeroes, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveCharacters, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveHeroAction, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveHeroConfirm, out config))
                        config.status = NotStarted;
                }
                break;
            // Restarts the characters sequence at its intro, which is set InProgress, while the
            // skill, evolve and summary steps go back to NotStarted.
            case MainSteps.Characters:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.CharactersIntro, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.CharactersSkills1, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.CharactersEvolve1, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.CharactersEvolve2, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.Characters, out config))
                        config.status = NotStarted;
                }
                break;
            case MainSteps.EvolveHeroConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveMenuToHeroes, out config))
                        config.status = InProgress;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveCharacters, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveHeroAction, out config))
                        config.status = NotStarted;

                    if (_tutorialProgress.progress.TryGetValue(MainSteps.EvolveHeroConfirm, out config))
                        config.status = NotStarted;
                }
                break;
        }
    }

    /// <summary>
    /// runner must be non-null. The canvas renders through the runner's own camera, or through
    /// Camera.main when the runner has none.
    /// </summary>
    public void SetRunner(Runner runner)
    {
        this.runner = runner;
        canvas.worldCamera = runner.runnerCamera == null ? Camera.main : runner.runnerCamera;
    }

    /// <summary>
    /// Reapplies the same camera choice as SetRunner, so SetRunner must have been called first or
    /// runner is dereferenced while unset.
    /// </summary>
    public void SetCamera()
    {
        canvas.worldCamera = runner.runnerCamera == null ? Camera.main : runner.runnerCamera;
    }

    /// <summary>
    /// Advances the tutorial. By default the step currently held in tutorialStep is marked
    /// Completed before the new one is marked InProgress. Example: with tutorialStep = MenuMap,
    /// SetStatus(Map) leaves MenuMap Completed, Map InProgress and tutorialStep = Map. If
    /// updateLocalStatus is false, tutorialStep keeps the old step, so the next call completes that
    /// step again.
    /// </summary>
    public void SetStatus(MainSteps status, bool completeStep = true, bool persistData = false, bool updateLocalStatus = true)
    {
        if (completeStep)
        {
            // Uses the field tutorialStep, not the argument, so this must run before the field is
            // overwritten below.
            TryCompleteStep(tutorialStep);
            isDirty = true;
        }

        UpdateStepStatus(status, InProgress);

        if (updateLocalStatus) 
            tutorialStep = status;

        isDirty = true;

        // Saves with SaveProgress(false), whereas TryCompleteStep saves with SaveProgress(true).
        if (persistData)
            SaveProgress(false);
    }

    /// <summary>
    /// Returns true only when the step exists, its config is non-null and its status is NotStarted.
    /// A step missing from the dictionary gives false here, while GetStepStatus reports NotStarted
    /// for it.
    /// </summary>
    public bool TutorialStepNotStarted(MainSteps status)
    {
        // With the debug skip flag on, every step query reports false, so callers checking any
        // state will not trigger tutorial content.
        if (Constants.DEBUG_SKIP_TUTORIAL)
            return false;

        TutorialManager.Definition.StepConfig config;
        if (_tutorialProgress.progress.TryGetValue(status, out config))
        {
            if (config != null)
            {
                if (config.status == NotStarted)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same lookup as TutorialStepNotStarted, but it matches InProgress; a missing or null config
    /// gives false.
    /// </summary>
    public bool TutorialStepInProgress(MainSteps status)
    {
        if (Constants.DEBUG_SKIP_TUTORIAL)
            return false;

        TutorialManager.Definition.StepConfig config;
        if (_tutorialProgress.progress.TryGetValue(status, out config))
        {
            if (config != null)
            {
                if (config.status == InProgress)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same lookup pattern again, true only for a config whose status is Completed.
    /// </summary>
    public bool TutorialStepCompleted(MainSteps step)
    {
        if (Constants.DEBUG_SKIP_TUTORIAL)
            return false;

        TutorialManager.Definition.StepConfig config;
        if (_tutorialProgress.progress.TryGetValue(step, out config))
        {
            if (config != null)
            {
                if (config.status == Completed)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The parameter shadows the field tutorialStep, so it completes whichever step is passed in.
    /// It can also save with SaveProgress(true) and clear active to switch the tutorial off.
    /// </summary>
    public void TryCompleteStep(MainSteps tutorialStep, bool persisData = false, bool inactivateTutorial = false)
    {
        UpdateStepStatus(tutorialStep, Completed);

        if (persisData)
            SaveProgress(true);

        if (inactivateTutorial)
            active = false;
    }

    /// <summary>
    /// Single writer used by SetStatus and TryCompleteStep. It returns true only when the step was
    /// found and its status set. A null _tutorialProgress returns false without logging, while a
    /// missing step returns false and logs an error.
    /// </summary>
    bool UpdateStepStatus(MainSteps tutorialStep, int status)
    {
        bool result = false;

        if (_tutorialProgress == null)
        {
            return result;
        }

        TutorialManager.Definition.StepConfig config;
        if (_tutorialProgress.progress.TryGetValue(tutorialStep, out config))
        {
            config.status = status;

            result = true;
        }
        else
        {
            Debug.LogError("TUTORIAL - Paso del tutorial no encontrado: " + tutorialStep.ToString());
        }

        return result;
    }

    /// <summary>
    /// Scans every entry for a matching key instead of a direct lookup, and returns NotStarted when
    /// the step is absent. Unlike the TutorialStep* queries it ignores DEBUG_SKIP_TUTORIAL and
    /// returns the raw int status, without checking the config for null.
    /// </summary>
    public int GetStepStatus(MainSteps tutoStep)
    {
        foreach (KeyValuePair<MainSteps, Definition.StepConfig> config in _tutorialProgress.progress)
        {
            if (config.Key == tutoStep)
            {
                return config.Value.status;
            }
        }

        return NotStarted;
    }
}
