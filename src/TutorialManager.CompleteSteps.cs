/*
 * Records the tutorial's progress by setting step statuses in _tutorialProgress.progress to
 * Completed or InProgress once a given step finishes. The main onboarding stages form a chain.
 * Every checkpoint after FirstCreationConfirm first calls CompleteSteps on the checkpoint before
 * it, so finishing a later checkpoint also settles every earlier one. It then overwrites what that
 * inner call left behind and marks its own steps Completed. Except at ThirdMissionConfirm, it also
 * marks the next stage's entry InProgress and calls ResetSteps with the step the next chain case
 * handles. The quest, inbox, evolve, arena, friends, artefacts, nano chip and characters cases
 * stand alone and make no recursive or ResetSteps call; steps absent from the dictionary are
 * skipped.
 */
using GameSparks.Api.Responses;
using MovementEffects;
using SmartLocalization;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Returns nothing; its whole effect is the status writes and the ResetSteps calls. The
    /// recursion is bounded because each chain case calls only a strictly earlier chain case;
    /// pointing a recursive call at a later case would make it loop forever. Example: passing
    /// ThirdMissionConfirm nests ten CompleteSteps frames down to FirstCreationConfirm. That fires
    /// nine ResetSteps calls, innermost first, whose arguments run in order from FreeCards up to
    /// ThirdMissionConfirm.
    /// </summary>
    private void CompleteSteps(TutorialManager.MainSteps step)
    {
        // One variable is shared by every lookup in every case. It is read only inside the if
        // whose TryGetValue just succeeded, so a missed key never leads to writing through a value
        // left over from an earlier lookup.
        Definition.StepConfig item;
        // Any step without its own case falls to default and changes nothing, so adding a new
        // tutorial step needs a case here before finishing it has any effect.
        switch (step)
        {
            // Root of the chain, with no recursive call. It completes all three welcome variants
            // and the first creation steps, whichever of them the dictionary holds, so it works
            // whichever welcome path the player saw.
            case TutorialManager.MainSteps.FirstCreationConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.Welcome, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.WelcomeNew, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.WelcomeBack, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuFirstCreation, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FirstCreation, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FirstCreationConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // FirstBattle becomes the next stage to play. When this case runs nested
                    // inside FreeCards, that caller sets FirstBattle to Completed right
                    // afterwards, so InProgress survives only when FirstCreationConfirm is the
                    // step passed in directly.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FirstBattle, out item))
                    {
                        item.status = InProgress;
                    }
                    // ResetSteps gets the step that the following chain case handles. When this
                    // case runs nested, the call happens before the outer case's own writes.
                    this.ResetSteps(TutorialManager.MainSteps.FreeCards);
                    return;
                }
            // Second checkpoint; everything from the welcome steps through FreeCards ends
            // Completed.
            case TutorialManager.MainSteps.FreeCards:
                {
                    // The recursion must come first so this case's writes land last. Trace: the
                    // inner call leaves FirstBattle InProgress and calls ResetSteps(FreeCards);
                    // the next lines then set FirstBattle to Completed.
                    this.CompleteSteps(TutorialManager.MainSteps.FirstCreationConfirm);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FirstBattle, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FreeCards, out item))
                    {
                        item.status = Completed;
                    }
                    // FreeCardsConfirm is the open step after this case. The FreeCardsConfirm
                    // case, which wraps this one, turns it to Completed.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FreeCardsConfirm, out item))
                    {
                        item.status = InProgress;
                    }
                    // Hands ResetSteps the step the next chain case handles, FreeCardsConfirm.
                    this.ResetSteps(TutorialManager.MainSteps.FreeCardsConfirm);
                    return;
                }
            // Finishing the free cards confirmation closes the whole first part and opens the
            // second creation menu.
            case TutorialManager.MainSteps.FreeCardsConfirm:
                {
                    // Runs the FreeCards case, and through it FirstCreationConfirm, before this
                    // case's own writes.
                    this.CompleteSteps(TutorialManager.MainSteps.FreeCards);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FreeCardsConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuSecondCreation, out item))
                    {
                        item.status = InProgress;
                    }
                    // The ResetSteps argument here, SecondCreationConfirm, differs from the entry
                    // just marked InProgress, MenuSecondCreation; the argument follows the next
                    // chain case rather than the InProgress marker.
                    this.ResetSteps(TutorialManager.MainSteps.SecondCreationConfirm);
                    return;
                }
            // Closes the second creation stage: menu, creation, token and confirm. It then opens
            // the map menu.
            case TutorialManager.MainSteps.SecondCreationConfirm:
                {
                    // Pulls in all earlier checkpoints, three nested frames deep, before
                    // completing this stage.
                    this.CompleteSteps(TutorialManager.MainSteps.FreeCardsConfirm);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuSecondCreation, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.SecondCreation, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.SecondCreationToken, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.SecondCreationConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // MenuMap is left InProgress until the BasicHero case sets it to Completed.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuMap, out item))
                    {
                        item.status = InProgress;
                    }
                    // The next chain case is BasicHero, which is why ResetSteps receives it.
                    this.ResetSteps(TutorialManager.MainSteps.BasicHero);
                    return;
                }
            // Closes the map, mission and hero selection stage ending at BasicHero, then opens the
            // fusion menu.
            case TutorialManager.MainSteps.BasicHero:
                {
                    // Completes every step up to SecondCreationConfirm first, so passing BasicHero
                    // alone is enough to restore a consistent state.
                    this.CompleteSteps(TutorialManager.MainSteps.SecondCreationConfirm);
                    // MenuDownload is written only here in this switch and is never set InProgress
                    // by any case, so BasicHero is the one step that completes it.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuDownload, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuMap, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.Map, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.Mission, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.RewardsHeroSelection, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.HeroSelection, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.BasicHero, out item))
                    {
                        item.status = Completed;
                    }
                    // MenuFusion stays the open step until FusionConfirm completes it.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuFusion, out item))
                    {
                        item.status = InProgress;
                    }
                    // Points ResetSteps at FusionConfirm, the next chain case.
                    this.ResetSteps(TutorialManager.MainSteps.FusionConfirm);
                    return;
                }
            // Closes all fusion steps from the menu through the confirmation and opens the
            // back-to-battle menu.
            case TutorialManager.MainSteps.FusionConfirm:
                {
                    // Recursion into BasicHero settles everything earlier before this stage's
                    // writes.
                    this.CompleteSteps(TutorialManager.MainSteps.BasicHero);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuFusion, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionMainHero, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionMainHeroInfo, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionMaterial, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.Fusion, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // MenuBackToBattle is completed by the BackToBattleConfirm case, which wraps
                    // this one.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuBackToBattle, out item))
                    {
                        item.status = InProgress;
                    }
                    this.ResetSteps(TutorialManager.MainSteps.BackToBattleConfirm);
                    return;
                }
            // Closes the back-to-battle stage and the fusion skill map step, then opens the fusion
            // skill menu.
            case TutorialManager.MainSteps.BackToBattleConfirm:
                {
                    // Recursion into FusionConfirm runs first, five CompleteSteps frames deep
                    // counting this one.
                    this.CompleteSteps(TutorialManager.MainSteps.FusionConfirm);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuBackToBattle, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MapBackToBattle, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.HeroSelectionBackToBattle, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.BackToBattleConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // FusionSkillMapToFuse is completed only by this case in the switch, as part
                    // of the back-to-battle stage rather than the fusion skill stage below.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionSkillMapToFuse, out item))
                    {
                        item.status = Completed;
                    }
                    // MenuFusionSkill stays open until FusionSkillConfirm completes it.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuFusionSkill, out item))
                    {
                        item.status = InProgress;
                    }
                    this.ResetSteps(TutorialManager.MainSteps.FusionSkillConfirm);
                    return;
                }
            // Closes the fusion skill stage and opens the third creation menu.
            case TutorialManager.MainSteps.FusionSkillConfirm:
                {
                    // Settles the chain up to BackToBattleConfirm first.
                    this.CompleteSteps(TutorialManager.MainSteps.BackToBattleConfirm);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuFusionSkill, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionSkillIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FusionSkillConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // MenuThirdCreation is closed by the ThirdCreationConfirm case.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuThirdCreation, out item))
                    {
                        item.status = InProgress;
                    }
                    this.ResetSteps(TutorialManager.MainSteps.ThirdCreationConfirm);
                    return;
                }
            // Closes the third creation stage and opens the third mission menu.
            case TutorialManager.MainSteps.ThirdCreationConfirm:
                {
                    // Pulls in every earlier checkpoint through FusionSkillConfirm.
                    this.CompleteSteps(TutorialManager.MainSteps.FusionSkillConfirm);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuThirdCreation, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ThirdCreationIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ThirdCreationConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // MenuThirdMission becomes the open step; the ThirdMissionConfirm case
                    // completes it.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuThirdMission, out item))
                    {
                        item.status = InProgress;
                    }
                    this.ResetSteps(TutorialManager.MainSteps.ThirdMissionConfirm);
                    return;
                }
            // Last chain checkpoint. It sets nothing InProgress and makes no ResetSteps call, so
            // after it no entry opened by the chain remains InProgress.
            case TutorialManager.MainSteps.ThirdMissionConfirm:
                {
                    // Completes the whole chain from the welcome steps onward. This is the call
                    // that fires all nine ResetSteps calls described above.
                    this.CompleteSteps(TutorialManager.MainSteps.ThirdCreationConfirm);
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuThirdMission, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MapThirdMission, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.HeroSelectionThirdMission, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ThirdMissionConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    // Leaving here ends the chain; no further stage is opened.
                    return;
                }
            // Standalone: completes the quest item and its confirmation without touching the
            // chain.
            case TutorialManager.MainSteps.QuestConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.QuestItem, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.QuestConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // Standalone inbox pair, finished together by the confirmation step.
            case TutorialManager.MainSteps.InboxItemConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.InboxItem, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.InboxItemConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // Only opens the evolve flow by marking EvolveMenu InProgress; nothing is completed.
            case TutorialManager.MainSteps.EvolveMenu:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveMenu, out item))
                    {
                        item.status = InProgress;
                    }
                    return;
                }
            // Completes EvolveMenu and EvolveInbox and opens EvolveMenuToHeroes. It does not
            // recurse, so the earlier keys are listed again here.
            case TutorialManager.MainSteps.EvolveMenuToHeroes:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveMenu, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveInbox, out item))
                    {
                        item.status = Completed;
                    }
                    // The EvolveHeroConfirm case later turns this InProgress into Completed.
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveMenuToHeroes, out item))
                    {
                        item.status = InProgress;
                    }
                    return;
                }
            // Completes all six evolve steps directly instead of calling the earlier evolve cases.
            // Reaching this step therefore closes the flow even if the intermediate cases never
            // ran.
            case TutorialManager.MainSteps.EvolveHeroConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveMenu, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveInbox, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveMenuToHeroes, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveCharacters, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveHeroAction, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.EvolveHeroConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // These four one-off notices share one body that looks up the incoming step itself.
            // Example: ArenaUnlocked completes only the ArenaUnlocked entry.
            case TutorialManager.MainSteps.ArenaUnlocked:
            case TutorialManager.MainSteps.TowerComplete:
            case TutorialManager.MainSteps.ArenaSeasonInfo:
            case TutorialManager.MainSteps.GymInfo:
                {
                    if (_tutorialProgress.progress.TryGetValue(step, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // First arena setup step: completes the name entry and leaves its confirmation
            // InProgress.
            case TutorialManager.MainSteps.ArenaNameConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaName, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaNameConfirm, out item))
                    {
                        item.status = InProgress;
                    }
                    return;
                }
            // Completes the name confirmation left InProgress by the previous case and the
            // defenders step, then opens the defenders confirmation.
            case TutorialManager.MainSteps.ArenaDefendersConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaNameConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaDefenders, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaDefendersConfirm, out item))
                    {
                        item.status = InProgress;
                    }
                    return;
                }
            // Finishes arena setup by completing the defenders confirmation, the safe steps and
            // ArenaBattle. It does not list ArenaName, ArenaNameConfirm or ArenaDefenders, so
            // those keep whatever status the earlier arena cases wrote.
            case TutorialManager.MainSteps.ArenaSafeConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaDefendersConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaSafe, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaSafeConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.ArenaBattle, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // A single self-completing notice, independent of every other case.
            case TutorialManager.MainSteps.FriendsUnlocked:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.FriendsUnlocked, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // A single self-completing notice, like FriendsUnlocked.
            case TutorialManager.MainSteps.Artefacts:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.Artefacts, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // Completes the nano chip reward notice and opens the nano chip menu.
            case TutorialManager.MainSteps.MenuNanoChip:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipReward, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuNanoChip, out item))
                    {
                        item.status = InProgress;
                    }
                    return;
                }
            // Writes exactly the same six keys as the NanoChipConfirm case below, so finishing
            // either step closes the whole nano chip flow, including NanoChipConfirm.
            // NanoChipReward is not among them; only MenuNanoChip completes it.
            case TutorialManager.MainSteps.NanoChipImprove:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuNanoChip, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipEquipIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipEquip, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipImprove, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // Same six writes as NanoChipImprove, so the order in which the two steps arrive does
            // not change the result.
            case TutorialManager.MainSteps.NanoChipConfirm:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.MenuNanoChip, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipEquipIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipEquip, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipImprove, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.NanoChipConfirm, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // Completes the four character sub-steps and the Characters entry itself in one go.
            case TutorialManager.MainSteps.Characters:
                {
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.CharactersIntro, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.CharactersSkills1, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.CharactersEvolve1, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.CharactersEvolve2, out item))
                    {
                        item.status = Completed;
                    }
                    if (_tutorialProgress.progress.TryGetValue(TutorialManager.MainSteps.Characters, out item))
                    {
                        item.status = Completed;
                    }
                    return;
                }
            // Unlisted steps, including the intermediate chain steps such as Map or FusionIntro
            // when passed directly, change nothing here.
            default:
                {
                    return;
                }
        }
    }
}
