/*
 * Handles actor events for the Calamaron boss. Whenever the boss is found dead, through its turn
 * check, a post-death hit or a damage result, every other living enemy whose hero class key
 * differs from the boss's is killed. Its AI picks a skill by weighted random choice. The spawn
 * skill is offered only when the active enemy side is down to one, and other skills only when they
 * are ready.
 */
using Core;
using Core.Class.Heroes;
using System.Collections.Generic;
using UnityEngine;
using BattleManager;
using System;
using Core.Class.Level;

namespace Core
{
    [AddComponentMenu("[ PeltaVex ]/Actor/CalamaronEvents"),
    DisallowMultipleComponent]
    public class CalamaronEvents : ActorEvents
    {

        #region Actor Events

        /// <summary>
        /// Catches a boss that should be dead when its turn is set, covering deaths not reported
        /// through a hit.
        /// </summary>
        public override void onSetTurn()
        {
            base.onSetTurn();
            if (meInstance == null)
            {
                return;
            }

            if (meInstance.ShouldBeDead())
            {
                Debug.Log("ON AFTER SET-TURN DEAD CALAMARON");
                KillMinions(meInstance.heroClassKey);
            }
           
        }

        public override void onReceiveAfterDead(HeroHit hit)
        {
            Debug.Log("ON AFTER RECEIVE DAMAGE CALAMARON (AFTER DEAD)");
            base.onReceiveAfterDead(hit);
            KillMinions(hit.target.heroClassKey);
        }

        public override void onAfterReceiveDamage(Core.Class.Heroes.HeroHit hit)
        {
            Debug.Log("ON AFTER RECEIVE DAMAGE CALAMARON.");
            bool ended = false;
            base.onAfterReceiveDamage(hit);
            // Negative HP without a final blow also counts as a death and is logged. KillMinions
            // can therefore run more than once for one death; on later runs it skips actors
            // already dead.
            if (hit.target.stats.HP < 0 && !hit.isFinalBlow)
            {
                Debug.Log("?? HP<0, no final blow??");
                ended = true;
            }
            if (hit.isFinalBlow)
            {
                ended = true;
            }
            if(ended)
            {
                KillMinions(hit.target.heroClassKey);
            }
        }

        void KillMinions(string srcHeroClassKey)
        {
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
            if (bm)
            {
                // Enemies sharing the boss's class key are spared, so the boss and any copies of
                // it stay alive; every other live enemy is killed at once.
                foreach (ActorInstance inst in bm.iEnemies)
                {
                    if (inst == null)
                    {
                        continue;
                    }

                    if (inst.IsDead())
                    {
                        continue;
                    }

                    if (inst.heroClassKey != srcHeroClassKey)
                    {
                        Debug.Log("KILL MINION.");
                        inst.KillNow();
                    }
                }
            }
        }


        public override AttackEnum IA_selectSkill(List<ActorInstance> allies, List<ActorInstance> enemies, ref ActorInstance BestMatch)
        {
            cache();
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();

            RandomSelect<int> rand = new RandomSelect<int>();
            for (int indexSkill = 0; indexSkill < meInstance.stats.skills.Length; ++indexSkill)
            {
                HeroSkill skill = meInstance.stats.skills[indexSkill];
                if (skill == null)
                {
                    continue;
                }

                // The spawn skill is offered at weight 100 only when at most one active enemy
                // remains, such as the boss alone; with two or more it is skipped.
                if (skill.key.CompareTo("calamaron-spawn") == 0)
                {
                    List<ActorInstance> instances = bm.getActiveInstances(true);
                    int heroNum, enemyNum;
                    bm.getTurnManager().countTeams(instances, out heroNum, out enemyNum);
                    if (enemyNum > 1)
                    {
                        continue;
                    }
                    rand.Add(100, indexSkill);
                }
                else
                {
                    // Skill 0 is always offered; other skills only when their cooldown is below 1,
                    // each weighted by a random value drawn between its IA p0 and p1.
                    if (indexSkill == 0 || skill.runtime.coolDown < 1)
                    {
                        rand.Add(UnityEngine.Random.Range(skill.IA.p0, skill.IA.p1), indexSkill);
                    }
                }
            }

            // The chosen entry is the skill's index in stats.skills, cast straight to AttackEnum.
            AttackEnum selection = (AttackEnum)rand.DoSelect();
            return selection;
        }

        #endregion
    }
}
