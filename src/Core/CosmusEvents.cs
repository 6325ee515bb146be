/*
 * Gives the actor using it extra behaviour on death and its own skill AI. When the actor is found
 * dead after its turn is set, receives its final blow, or falls below zero HP without one, every
 * living enemy-side instance whose class key differs is killed. Its AI picks a skill by weighted
 * random choice among the eligible ones. The "cosmus-eatL" and "cosmus-eatR" skills are weighted
 * by the percentage of HP missing, and each is offered only while minion "Enemy-1" or "Enemy-2"
 * exists. Choosing one of these skills redirects BestMatch to the matching minion.
 */
using BattleManager;
using Core.Class.Heroes;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    [AddComponentMenu("[ PeltaVex ]/Actor/CosmusEvents" )]
    [DisallowMultipleComponent]
    public class CosmusEvents : ActorEvents
    {        

        public override void onSetTurn()
        {
            base.onSetTurn();

            if (meInstance == null)
                return;

            // Covers an actor that becomes dead during turn setup without passing through the
            // damage callbacks below.
            if (meInstance.ShouldBeDead())
            {
                Debug.Log("ON AFTER SET-TURN DEAD COSMUS");
                KillMinions(meInstance.heroClassKey);
            }               
        }

        public override void onReceiveAfterDead(HeroHit hit)
        {
            base.onReceiveAfterDead(hit);

            KillMinions(hit.target.heroClassKey);
        }

        public override void onAfterReceiveDamage(HeroHit hit)
        {
            bool killMinions = false;

            base.onAfterReceiveDamage(hit);

            // Negative HP without a final blow also triggers the kill, so minions do not outlive
            // an actor that died that way.
            if (hit.target.stats.HP < 0 && !hit.isFinalBlow)
            {
                Debug.Log("?? HP<0, no final blow??");
                killMinions = true;
            }

            if (hit.isFinalBlow)
                killMinions = true;

            if (killMinions)
            {
                KillMinions(hit.target.heroClassKey);
            }
        }

        private void KillMinions(string srcHeroClassKey)
        {
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();
            if (bm)
            {
                foreach (var minion in bm.iEnemies)
                {
                    if (minion == null)
                        continue;

                    if (minion.IsDead())
                        continue;

                    // Instances sharing the source's class key are exempt. Null and already-dead
                    // entries are skipped above.
                    if (minion.heroClassKey != srcHeroClassKey)
                    {
                        Debug.Log("KILL MINION.");
                        minion.KillNow();
                    }
                }
            }
        }        

        public override AttackEnum IA_selectSkill(List<BattleManager.ActorInstance> allies, List<BattleManager.ActorInstance> enemies, ref ActorInstance BestMatch)
        {
            ActorInstance enemyLeft = null;
            ActorInstance enemyRight = null;

            cache();
            BattleManager.BattleManager bm = BattleManager.BattleManager.getSceneInstance();

            var r = new RandomSelect<int>();

            //ratio HP, mientras menos vida mayor probabilidad de atacar con EAT
            float eatWeight = 0;
            if (meInstance.stats.maxHP > 0)
            {
                // HP 30 of maxHP 100 gives 70. HP 60 gives 40, which the check below sets to 0, so
                // eat skills are never picked above half health. With maxHP at 0 or below, the
                // weight stays 0 and no division happens.
                eatWeight = 100f - meInstance.stats.HP * 100 / meInstance.stats.maxHP;

                if (eatWeight < 50)
                    eatWeight = 0;
            }

            for (int i = 0; i < meInstance.stats.skills.Length; i++)
            {
                HeroSkill skill = meInstance.stats.skills[i];

                if (skill == null)
                    continue;

                // The loop breaks at the first eat skill whose minion exists, so skills after it
                // are never candidates. If the minion is missing, the loop continues instead.
                if (skill.key.CompareTo("cosmus-eatL") == 0)
                {
                    enemyLeft = FindInstanceByName("Enemy-1");
                    if (enemyLeft == null)
                        continue;

                    r.Add(eatWeight, i);
                    break;
                }
                else if (skill.key.CompareTo("cosmus-eatR") == 0)
                {
                    enemyRight = FindInstanceByName("Enemy-2");
                    if (enemyRight == null)
                        continue;

                    r.Add(eatWeight, i);
                    break;
                }
                else
                {
                    // Index 0 is always a candidate. Other skills are candidates only when their
                    // cooldown is below 1, with a random weight between IA.p0 and IA.p1.
                    if (i == 0 || skill.runtime.coolDown < 1)
                    {
                        r.Add(UnityEngine.Random.Range(skill.IA.p0, skill.IA.p1), i);
                    }
                }
            }

            // The selected skill index is cast directly to AttackEnum.
            AttackEnum idSkill = (AttackEnum)r.DoSelect();

            //match BESTMATCH
            if (idSkill == AttackEnum.Skill_3 && enemyLeft)
                BestMatch = enemyLeft;
            // BestMatch is overridden only when a Skill_3 pick has a left minion or a Skill_4 pick
            // has a right minion. Otherwise the caller's value is kept.
            if (idSkill == AttackEnum.Skill_4 && enemyRight)
                BestMatch = enemyRight;

            return idSkill;
        }

        /// <summary>
        /// Returns the first active instance whose GameObject name equals the given name, or null.
        /// Unnamed instances are skipped.
        /// </summary>
        ActorInstance FindInstanceByName(string v)
        {
            var bm = BattleManager.BattleManager.getSceneInstance();

            List<ActorInstance> allies = bm.getActiveInstances(true);
            foreach (ActorInstance a in allies)
            {
                if (!string.IsNullOrEmpty(a.name) && string.Compare(a.name, v) == 0)
                {
                    return a;
                }
            }

            return null;
        }
    }
}
