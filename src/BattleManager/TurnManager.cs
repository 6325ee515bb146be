/*
 * Runs the turn order of a battle on an attack-bar basis. Constructor must be called first to set
 * the owning BattleManager and the selector. startNextTurn schedules iNextTurn, which plays
 * pending counterattacks one at a time and then calls nextTurn. nextTurn ends the battle when a
 * side has no living members; otherwise it ticks every bar until an eligible instance reaches 100,
 * marks it with the selector, highlights its targets through SelectPickables and gives it the
 * turn. The team queries read the same active-instance list from BattleManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using UI;
using UnityEngine;

namespace BattleManager
{
    public class TurnManager : MonoBehaviour
    {
        /// <summary>
        /// Pending counterattacks in arrival order. addCounterAttack keeps at most one per
        /// attacker, and consumeCounterAttack takes from the front.
        /// </summary>
        List<HeroHit> mCounterAttacks;
        ActorInstance mActiveInstance;
        BattleManager mBattleManager;
        ActorSelection mActorSelector;
        public int TurnID;
        /// <summary>
        /// Set by Abandon and cleared by no method here, so once set, every later iNextTurn stops
        /// before choosing a turn.
        /// </summary>
        bool abandon;

        /// <summary>
        /// Must run before any other call, since the methods rely on the battle manager, the queue
        /// or the selector set here. A selector object without ActorSelection only logs an error
        /// and leaves the field null.
        /// </summary>
        public void Constructor(BattleManager m, GameObject selector)
        {
            mActiveInstance = null;
            mBattleManager = m;
            mCounterAttacks = new List<HeroHit>();

            mActorSelector = selector.GetComponent<ActorSelection>();
            if (mActorSelector == null)
            {
                Debug.LogError("Error en <b>TurnManager</b>\nEl actor selector es inválido (No tiene el script ActorSelection)");
            }
        }

        public void Abandon()
        {
            abandon = true;
        }

        /// <summary>
        /// Rejects a hit from an attacker that is already queued and returns false, so each
        /// attacker counterattacks at most once per drain. Accepted hits go to the back of the
        /// queue.
        /// </summary>
        public bool addCounterAttack(HeroHit i)
        {
            if (mCounterAttacks != null)
                for (int c = 0; c < mCounterAttacks.Count; c++)
                {
                    HeroHit hc = mCounterAttacks[c];
                    if (hc != null && hc.attacker == i.attacker)
                    {
                        return false;
                    }
                }

            mCounterAttacks.Add(i);
            return true;
        }

        /// <summary>
        /// Removes the oldest queued hit, spends the attacker's counterattack buff and starts its
        /// counterattack on the stored target. It returns the attacker so the caller can wait for
        /// it; an empty queue returns null.
        /// </summary>
        public ActorInstance consumeCounterAttack()
        {
            if (mCounterAttacks.Count < 1)
                return null;

            HeroHit hc = mCounterAttacks[0];
            mCounterAttacks.RemoveAt(0);
            if (hc.attacker == null) return null;

            hc.attacker.ConsumeEffect(HeroEffectID.buff_counterattack);
            hc.attacker.onDoCounterAttack(hc.target);
            return hc.attacker;
        }

        public void startNextTurn(float t)
        {
            StartCoroutine(iNextTurn(t));
        }

        /// <summary>
        /// Waits one frame and then t scaled seconds, then plays queued counterattacks strictly one
        /// after another. Each is polled every 0.05 real seconds until it finishes or its attacker
        /// dies, with a further 0.05 s pause before the next. Realtime waits keep the polling going
        /// even when the time scale is zero.
        /// </summary>
        IEnumerator iNextTurn(float t)
        {
            yield return null;

            yield return new WaitForSeconds(t);
            while (true)
            {
                ActorInstance n = this.consumeCounterAttack();

                if (n == null) break;

                while (!n.IsDead() && n.isCounterAttacking)
                {
                    yield return new WaitForSecondsRealtime(0.05f);
                }

                yield return new WaitForSecondsRealtime(0.05f);
            }
            // Checked only after the queue is drained, so counterattacks already queued still play
            // out after Abandon.
            if (abandon)
            {
                yield break;
            }
            // next!
            nextTurn();
        }

        public void HideActorSelection()
        {
            mActorSelector.SetTarget(null, Color.white);
        }

        /// <summary>
        /// Picks and starts the next turn. It is also where victory or defeat is detected, so
        /// callers need no separate check.
        /// </summary>
        public void nextTurn()
        {
            // get all active instances
            List<ActorInstance> instances = mBattleManager.getActiveInstances(true);

            // count live teams
            int heroesTeam, enemiesTeam;
            countTeams(instances, out heroesTeam, out enemiesTeam);

            // Enemies are checked first, so if both sides are empty at once, the heroes are
            // reported as winners.
            if (enemiesTeam < 1)
            {
                mActorSelector.SetTarget(null, Color.white);
                mBattleManager.OnBattleFinished(TeamEnum.heroes);
                return;
            }

            if (heroesTeam < 1)
            {
                mActorSelector.SetTarget(null, Color.white);
                mBattleManager.OnBattleFinished(TeamEnum.enemies);
                return;
            }

            // Each pass ticks every bar once, then keeps the highest bar among instances valid for
            // a turn; ties keep the earlier instance because the comparison is strict. Example:
            // bars of 60 and 90 after a pass give no turn, so another pass runs; if it brings them
            // to 75 and 105, the second instance takes the turn.
            ActorInstance inst = null;
            while (true)
            {
                for (int i = 0; i < instances.Count; i++)
                {
                    if (instances[i] != null)
                        instances[i].DoAttackTick();
                }
                for (int i = 0; i < instances.Count; i++)
                {
                    if (inst == null || instances[i].attackBar > inst.attackBar)
                    {
                        if (instances[i] != null)
                            if (!instances[i].onCheckValidForTurn())
                                continue;


                        inst = instances[i];
                    }
                }

                if (inst.attackBar >= 100)
                {
                    break;
                }
            }

            TeamEnum tinst = inst.teamID;
            // Heroes and enemies get different circle colors; a boss gets a clear color, so its
            // circle is not visible.
            Color c = tinst == TeamEnum.heroes ? Constants.SELECTION_CIRCLE_HERO : Constants.SELECTION_CIRCLE_ENEMY;
            if (inst.IsBoss())
            {
                c = Color.clear;
            }
            mActorSelector.SetTarget(inst.actor.transform, c);

            // Defaults to highlighting enemy targets. Every actor's turn status is reset only
            // after the new active instance is known.
            SelectPickables(inst, BattlePickMode.enemies);
            foreach (ActorInstance i in instances)
            {
                if (i != null)
                {
                    i.resetTurnStatus();
                }
            }

            // TurnID counts started turns. The active instance is stored before onBeginSetTurn, so
            // getActiveInstance already returns it inside that callback.
            TurnID++;
            mActiveInstance = inst;
            inst.onBeginSetTurn();
        }

        /// <summary>
        /// Forces current to act next. A bar of 999999 beats every other bar and passes the 100
        /// threshold on the first pass, provided onCheckValidForTurn accepts it.
        /// </summary>
        public void SetTurnNow(ActorInstance current)
        {
            current.attackBar = 999999;
            nextTurn();
        }

        /// <summary>
        /// Returns every instance to layer 8 and hides its HUD arrow. With no list given, it
        /// fetches the active instances itself.
        /// </summary>
        public void DeselectPickables(List<ActorInstance> instances = null)
        {
            if (instances == null)
                instances = mBattleManager.getActiveInstances(true);

            foreach (ActorInstance i in instances)
            {
                if (i == null) continue;

                i.SetLayer(8);
                if (i.HUD)
                {
                    i.HUD.ShowArrow(false, Color.gray);
                }
            }
        }

        /**
		 * @param IGAME::ActorInstance
		 * @param BattlePickMode
		 */
        public void SelectPickables(ActorInstance current, BattlePickMode pickMode)
        {
            // get all active instances
            List<ActorInstance> instances = mBattleManager.getActiveInstances(true);
            // Starts from a clean state, so only the instances chosen below end on layer 9 with a
            // visible arrow.
            DeselectPickables(instances);

            TeamEnum attackerTeam = current.teamID;
            bool selfBlocked = current.IsTurnBlocked();

            // resolve valid provoke
            ActorInstance opponent = current.getProvokerSafe(instances);

            // For each living instance, the pick mode decides eligibility. A turn-blocked actor
            // may pick only itself, and a provoker found for current restricts enemy picks to that
            // provoker alone. Eligible instances go to layer 9; all others stay on 8.
            foreach (ActorInstance i in instances)
            {
                if (i.IsDead())
                {
                    continue;
                }

                int pick_layer = 8;
                bool enable_pick = false;
                switch (pickMode)
                {
                    case BattlePickMode.enemies: enable_pick = i.teamID != attackerTeam; break;
                    case BattlePickMode.allies: enable_pick = i.teamID == attackerTeam; break;
                    case BattlePickMode.myself: enable_pick = i == current; break;
                }

                // If is blocked try to overload the next target
                if (selfBlocked && i != current)
                    enable_pick = false;

                if (enable_pick)
                {
                    // force valid provokers
                    bool apply_pick = true;

                    if (opponent != null && i != opponent && pickMode == BattlePickMode.enemies)
                    {
                        apply_pick = false;
                    }

                    if (apply_pick)
                    {
                        pick_layer = 9;

                        // Arrows are shown only when a hero is choosing. The color comes from
                        // current's category bonus against the target: above 0.01 is positive,
                        // below -0.01 is negative, anything else is neutral. Allies are always
                        // shown as positive.
                        if (i.HUD != null && attackerTeam == TeamEnum.heroes)
                        {
                            float deltaDamage = HeroStats.ResolveCategoryBonus(current.stats.sustance, i.stats.sustance);

                            Color c = Constants.SELECTION_NEUTRAL;
                            if (deltaDamage > 0.01f)
                            {
                                c = Constants.SELECTION_POSITIVE;
                            }
                            else if (deltaDamage < -0.01f)
                            {
                                c = Constants.SELECTION_NEGATIVE;
                            }

                            if (i.teamID == attackerTeam)
                            {
                                c = Constants.SELECTION_POSITIVE;
                            }
                            i.HUD.ShowArrow(true, c);
                        }
                    }
                }

                // Every living instance also has its current attack bar pushed to its HUD, so
                // turn-order displays refresh on each selection.
                i.SetLayer(pick_layer);
                if (i.HUD != null)
                    i.HUD.nextTurn = i.attackBar;
            }
        }


        public ActorInstance getActiveInstance()
        {
            return mActiveInstance;
        }

        /// <summary>
        /// Both team queries look only at heroes and enemies, so instances of any other team are
        /// never returned.
        /// </summary>
        public List<ActorInstance> getInstanceEnemies(ActorInstance active)
        {
            List<ActorInstance> rs = new List<ActorInstance>();
            List<ActorInstance> instances = this.mBattleManager.getActiveInstances(true);
            foreach (ActorInstance p in instances)
            {
                if (p.teamID != active.teamID)
                {
                    if (p.teamID == TeamEnum.heroes || p.teamID == TeamEnum.enemies)
                        rs.Add(p);
                }
            }
            return rs;
        }
        /// <summary>
        /// The result includes active itself when it belongs to heroes or enemies.
        /// </summary>
        public List<ActorInstance> getInstanceAllies(ActorInstance active)
        {
            List<ActorInstance> rs = new List<ActorInstance>();
            List<ActorInstance> instances = this.mBattleManager.getActiveInstances(true);
            foreach (ActorInstance p in instances)
            {
                if (p.teamID == active.teamID)
                {
                    if (p.teamID == TeamEnum.heroes || p.teamID == TeamEnum.enemies)
                        rs.Add(p);
                }
            }
            return rs;
        }

        /// <summary>
        /// Counts living members per side, skipping null and dead entries. A team other than heroes
        /// or enemies adds to neither count.
        /// </summary>
        public void countTeams(List<ActorInstance> instances, out int heroesTeam, out int enemiesTeam)
        {
            heroesTeam = 0;
            enemiesTeam = 0;

            foreach (ActorInstance i in instances)
            {
                if (i == null || i.IsDead())
                {
                    continue;
                }

                if (i.teamID == TeamEnum.heroes)
                {
                    heroesTeam++;
                }

                if (i.teamID == TeamEnum.enemies)
                {
                    enemiesTeam++;
                }
            }
        }

        /// <summary>
        /// Returns only the fixed prefix, with no turn state.
        /// </summary>
        public override string ToString()
        {
            string s = "TurnManager: ";
            return s;
        }
    }
}
