/*
 * Drives one combatant in a turn-based battle: it holds the combatant's stats, active effects and
 * their graphics, attack bar, chosen target and turn flags, and forwards animation, camera and HUD
 * requests for it. Setup binds it lazily to the actor script found under it, that actor's Animator
 * and Rigidbody, and the BattleManager on the scene's "/Battles" node, so most helpers call Setup
 * before using the animator. A turn starts in onBeginSetTurn, whose coroutine ticks skill
 * cooldowns and then either loses the turn to a stun or hands control to the AI or to the player
 * (onBattleButton, then onSelectEnemy). Each hit then goes through onDoAttack and calculateDamage
 * into the target's onReceiveDamage. onEndTurn consumes effects and asks the turn manager to start
 * the next turn after delayNextTurn. Lethal damage runs iProcessDead, which plays the death
 * animation and, for enemies, spawns loot drops and reports the defeat to quests.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using Objects;

namespace BattleManager 
{
	/// <summary>
	/// Only one of these may sit on a GameObject; the ActorScript it drives is found with
	/// GetComponentInChildren or handed in through SwapActor.
	/// </summary>
	[DisallowMultipleComponent]
	[AddComponentMenu("[ PeltaVex ]/BattleManager/ActorInstance", 2)]
	public class ActorInstance : MonoBehaviour 
	{
		/// <summary>
		/// Bound by Setup or SwapActor and set to null in OnDestroy; IsBoss and the graphics
		/// helpers read it as the sign that the instance is live.
		/// </summary>
		public Core.ActorScript actor;
        /// <summary>
        /// Start deactivates a hidden instance once Setup has run, and RespawnNow is what shows it
        /// again; while hidden it is skipped by doNavigate and onCheckValidForTurn, and it gets no
        /// team-damage notifications.
        /// </summary>
        [Tooltip("Si está oculto, no es mostrado hasta que se indique")]
        public bool isHidden;

        [Header("Properties")]
        public HeroStats stats;
        /// <summary>
        /// AddEffect inserts new entries at index 0, so the first match found by HasEffect is
        /// always the most recently added effect with that id.
        /// </summary>
        public List<ActorEffect> effects;
        /// <summary>
        /// Holds at most one graphic per effect id, so stacked effects of one id share a single
        /// graphic; RemoveEffectGFX destroys it as soon as any one of those effects is removed.
        /// </summary>
        public Dictionary<HeroEffectID, Transform> hudEffects;
        /// <summary>
        /// A minion drops no rewards when it dies in iProcessDead.
        /// </summary>
        public bool isMinion;
        public bool isMiniBoss;
        
        [Header("Runtime - Debug")]
        public string UID;
		/// <summary>
		/// Slot index of this instance: it sets the idle animation phase in PlayAnimationIdle, the
		/// animation speed factor in setTimeScale, and the hero slot used by RespawnNow.
		/// </summary>
		public int index = -1;
        /// <summary>
        /// Decides the render layer, whether the AI always takes the turn (enemies), whether loot
        /// drops on death, and which instances GetTeamList treats as allies.
        /// </summary>
        public TeamEnum teamID;
        /// <summary>
        /// Set in onSelectEnemy; while it is non-null a second selection is refused. It is cleared
        /// at the start of each turn and counter attack, and when the instance it points to is
        /// removed.
        /// </summary>
        public ActorInstance target;

        public global::UI.ActorHUD HUD;
        /// <summary>
        /// Seconds to wait, plus 0.25, before onEndTurn starts the next turn; iSetTurn sets it to
        /// 0.05, an attacking bullet can override it, and death effects raise it on the active
        /// instance.
        /// </summary>
        public float delayNextTurn;

        public bool isCounterAttacking;
        /// <summary>
        /// Set to -1 by resetTurnStatus and afterwards holds the highest damageID whose reaction
        /// was recorded. onReceiveDamage plays a hit animation only for a larger damageID, and it
        /// notifies teammates only while the value is still negative.
        /// </summary>
        public int didReceiveDamageThisTurn;

        /// <summary>
        /// Key into App.getHeroList(), the drop table and the quest "defeat" event.
        /// </summary>
        public string heroClassKey;
        /// <summary>
        /// Grows by speed * 0.1 on each DoAttackTick. At turn end it is set to minus one tick, so
        /// the next tick brings it back to exactly 0; with speed 120 the tick is 12 and the reset
        /// value is -12.
        /// </summary>
        public float attackBar;
        
		/// <summary>
		/// Only checked for presence in Setup; nothing else here reads it.
		/// </summary>
		Rigidbody actorRB;
		Animator actorAnimator;
        /// <summary>
        /// Animator on this object rather than on the actor; iNavigate disables it once the actor
        /// has reached its battle position.
        /// </summary>
        Animator cutSceneAnimator;

        /// <summary>
        /// Found once in Setup by looking for the "/Battles" node; it stays null if Setup stopped
        /// early.
        /// </summary>
        BattleManager battleManager;
        /// <summary>
        /// Skill slot picked in onSelectEnemy; onDoAttack hands it to the bullet's plugins and
        /// onEndTurn uses it to close the panoramic view.
        /// </summary>
        int selectedSkillID;

        /// <summary>
        /// mIsDead is set only by iProcessDead and mIsDestroyed only by OnDestroy; IsDead reads
        /// both.
        /// </summary>
        bool mIsAttacking,mIsTurnFinished,isInitialized,mIsDead,mIsDestroyed,mIsMovingToBattle;

        /// <summary>
        /// Built from the animator in Setup; a null trigger name means the animator has no such
        /// state, and the animation helpers fall back to other triggers in that case.
        /// </summary>
        [HideInInspector]
        public ActorAnimIDs animIDs;
        /// <summary>
        /// Running screen offset that stacks the HUD texts of hits sharing a damage line;
        /// damageLine 0 starts a new stack.
        /// </summary>
        private Vector3 damageLineVector;
        # region UTIL

        /// <summary>
        /// Returns false while no actor is bound; otherwise it looks up the hero definition for
        /// heroClassKey on every call.
        /// </summary>
        public bool IsBoss() {
            if(actor) {
                HeroDefinition heroDef = App.getHeroList()[heroClassKey];
                if(heroDef != null) {
                    return heroDef.isBoss;
                }
            }
            return false;
        }

        /// <summary>
        /// Active only while the turn is not marked finished and the turn manager's active instance
        /// is this one; a counter attack outside its own turn therefore reads as inactive.
        /// </summary>
        public bool IsTurnActive() {
			if (mIsTurnFinished) { return false; }
            if(getTurnManager().getActiveInstance() != this) { return false; }
            return true;
		}

        public bool IsMovingToBattle() { return mIsMovingToBattle; }

        /// <summary>
        /// Multiplies by the z scale, so for a mirrored instance with a z scale of -1,
        /// MirrorScale(2) returns -2.
        /// </summary>
        public float MirrorScale(float s) {
            return (transform.localScale.z * s);
        }

        /// <summary>
        /// Linear search that returns the newest effect with this id, or null if there is none.
        /// </summary>
        public ActorEffect HasEffect(HeroEffectID id) {
            for(int e=0; e<effects.Count; e++) {
                if(effects[e].id == id) {
                    return effects[e];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds a new effect whose power is the sum of all effects with this id, for example
        /// powers 10 and 15 give 25. Source and turnID come from the last match in the list, which
        /// is the oldest one. Returns null if none match and leaves the list unchanged.
        /// </summary>
        public ActorEffect GroupedEffect(HeroEffectID id) {
            ActorEffect effect = null;
            for(int e=0; e<effects.Count; e++) {
                if(effects[e].id == id) {
                    if(effect == null) {
                        effect = new ActorEffect(id);
                    }

                    effect.power += effects[e].power;
                    effect.actorSource = effects[e].actorSource;
                    effect.turnID = effects[e].turnID;
                }
            }
            return effect;
        }

        /// <summary>
        /// Removes this exact instance together with its shared graphic, and refreshes only the
        /// HUD's effect icons.
        /// </summary>
        public void RemoveEffect(ActorEffect e) {
            if(effects == null || e == null) {
                return;
            }

            RemoveEffectGFX(e);
            effects.Remove(e);
            UpdateHUD(false);    
        }
        
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries it has not yet checked; the HUD
        /// is not refreshed here.
        /// </summary>
        public void RemoveEffects(HeroEffectID id) {
            for(int i=effects.Count-1; i>=0; i--) {
                var _effect = effects[i];
                if(_effect.id == id) {
                    RemoveEffectGFX(_effect);
                    effects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// true removes every buff, false removes every nerf, decided by each effect's IsBuff.
        /// </summary>
        public void RemoveEffectsByClass(bool deleteBuffs) {
            for(int i=effects.Count-1; i>=0; i--) {
                var _effect = effects[i];
                if(_effect.IsBuff() == deleteBuffs) {
                    RemoveEffectGFX(_effect);
                    effects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Undoes only the visuals of an effect: it destroys the graphic kept for its id, clears
        /// the stun animation and restores the scale shrunk by minime. The effects list is left to
        /// the caller.
        /// </summary>
        public void RemoveEffectGFX(ActorEffect e) {
            Transform gfxPointer = null;
            if(effects == null || e == null) { return; }
            hudEffects.TryGetValue(e.id, out gfxPointer);
            if(gfxPointer != null) {
                hudEffects.Remove(e.id);
                Destroy(gfxPointer.gameObject);
            }

            switch(e.id) {
                case HeroEffectID.nerf_stun: {
                    SetAnimBool("stun", false);
                    break;
                }
                case HeroEffectID.nerf_minime: {
                    DoScale(1);
                    break;
                }
            }
        }
        
        /// <summary>
        /// The checks run in a set order: the dead check, regeneration blocked by unrecoverable,
        /// unrecoverable clearing regeneration, boss immunities, the on-apply visuals, then the
        /// merge or insert, and finally the immunity and buff-strip sweeps.
        /// </summary>
        public void AddEffect(ActorEffect e) {
            bool expandEffect = true;
            if(IsDead()) { return; }
            if(effects == null || e == null) { return; }
			// Stamps the effect with the current turn ID, which ConsumeEffects later passes back
			// to the effect through consumeTurn.
			e.turnID = getTurnManager().TurnID;

            if(e.id == HeroEffectID.buff_regeneration) {
                if(HasEffect(HeroEffectID.nerf_unrecoverable) != null) {
                    // Blocked
                    AddHUDText("BLOCKED!", Constants.HITCOLOR_NEGATIVE, Vector3.zero, global::UI.HUDText.MoveClass.ZoomOut);
                    return;
                }
            }

            // Cancels any regeneration already present, so the two effects never coexist.
            if(e.id == HeroEffectID.nerf_unrecoverable) {
                RemoveEffects(HeroEffectID.buff_regeneration);
            }

            // Bosses reject minime and stun before any visual or list change, so neither the
            // shrink nor the stun graphic is ever applied to them.
            if(IsBoss()) {
                switch(e.id) {
                    case HeroEffectID.nerf_minime:
                    case HeroEffectID.nerf_stun: {
                        AddHUDText("BLOCKED!", Constants.HITCOLOR_NEGATIVE, Vector3.zero, global::UI.HUDText.MoveClass.ZoomOut);
                        return;
                    }
                }
            }

            // These visuals run before the accumulate check, so reapplying minime to an actor that
            // already has it sets the scale to 0.7 again.
            switch(e.id) {
                case HeroEffectID.nerf_autodamage: {
                    SpawnGFX_HUD("GFX/NerfAutoDamage");
                    break;
                }
                case HeroEffectID.nerf_minime: {
                    DoScale(0.7f);
                    break;
                }
            }

            // A non-accumulable effect that is already present is refreshed in place through
            // copyFrom instead of being added a second time.
            if(!e.IsAcumulable()) {
                ActorEffect buffedEffect = HasEffect(e.id);
                if(buffedEffect != null) {
                    expandEffect = false;

                    if(e.id == HeroEffectID.buff_brand) {
                        Transform gfxPointer = GetEffectGFX(HeroEffectID.buff_brand);
                        if(gfxPointer) {
                            ShieldController component = gfxPointer.GetComponent<ShieldController>();
                            if(component) {
                                component.OnHit();
                            }
                        }

                        // Brand power is a percentage of max HP that becomes the shield amount;
                        // power 20 on a 1500 max HP actor gives 300.
                        e.power *= stats.maxHP * 0.01f;
                        if(App.verbose) {
                            Debug.LogFormat("<b>[Buff] Shield Brand(Refill) - {0}</b>\nwith HP {1}", name, e.power);
                        }
                    }
                    buffedEffect.copyFrom(e);
                }
            }

            // A new entry goes to the front of the list. The delayed stun or shield graphic starts
            // only when no graphic exists yet for that id.
            if(expandEffect) {
                if(e.id == HeroEffectID.buff_brand) {
                    e.power *= stats.maxHP * 0.01f;
                    if(App.verbose) {
                        Debug.LogFormat("<b>[Buff] Shield Brand - {0}</b>\nwith HP {1}", name, e.power);
                    }
                }

                Transform gfxPointer = null;
                hudEffects.TryGetValue(e.id, out gfxPointer);

                effects.Insert(0, e);
                if(gfxPointer == null) {
                    switch(e.id) {
                        case HeroEffectID.nerf_stun: {
                            StartCoroutine(iApplyStunGFX(e, 0.5f));
                            break;
                        }
                        case HeroEffectID.buff_brand: {
                            StartCoroutine(iApplyShieldGFX(e, 0.25f));
                            break;
                        }
                    }
                }
            }

            // Checked after the insert, so a freshly added immunity strips all nerfs at once, and
            // any nerf added while immunity is present is removed again straight away.
            if(HasEffect(HeroEffectID.buff_immunity) != null) {
                RemoveEffectsByClass(false);
            }
            if(HasEffect(HeroEffectID.nerf_buffs) != null) {
                RemoveEffectsByClass(true);
            }
            UpdateHUD(false);
        }

        /// <summary>
        /// The sound plays at once, but the graphic and stun pose are applied after the delay and
        /// only if the actor is still alive and still stunned, since any damage taken in between
        /// clears the stun.
        /// </summary>
        IEnumerator iApplyStunGFX(ActorEffect e, float t) {
            App.PlayUI(AudioCommon.sfx_shw_gp_enemy_stun, 0);
            yield return new WaitForSeconds(t);
            if(IsDead()) { yield break; }
            if(HasEffect(HeroEffectID.nerf_stun) == null) { yield break; }
            hudEffects.Add(e.id, SpawnGFX_HUD("GFX/Stun"));
            SetAnimBool("stun", true);
        }
        
        /// <summary>
        /// Same delayed pattern as the stun graphic; the graphic is added only if no shield graphic
        /// has appeared in the meantime.
        /// </summary>
        IEnumerator iApplyShieldGFX(ActorEffect e, float t) {
            yield return new WaitForSeconds(t);
            if(IsDead()) { yield break; }
            if(HasEffect(HeroEffectID.buff_brand) == null) { yield break; }

            Transform xform;
			if(!hudEffects.TryGetValue(e.id, out xform)) {
				hudEffects.Add(e.id, SpawnGFX_HUD("GFX/Shield"));
			}
        }

        /// <summary>
        /// Returns null when no graphic is kept for this id.
        /// </summary>
        public Transform GetEffectGFX(HeroEffectID key) {
            Transform gfxPointer;
            if(hudEffects.TryGetValue(key, out gfxPointer)) {
                return gfxPointer;
            }
            return null;
        }

		/// <summary>
		/// Also used with negative values for damage. Only the upper bound is clamped, so HP can
		/// fall below zero, which ShouldBeDead treats as dead once HP is under 1.
		/// </summary>
		public void AddHP(float hp) {
			stats.HP += hp;
            if(stats.HP > stats.maxHP) {
                stats.HP = stats.maxHP;
            }
            if(HUD) {
                HUD.SetHealth(stats.HP);
            }
		}
		# endregion

        // ###################################################################################################################################	
		// BEGIN ACTOR INIT							
		// ###################################################################################################################################	

		void Start () {
            // Setup with null looks for the actor under this object; a hidden instance is
            // deactivated only after this binding.
            isInitialized = false;
            Setup(null);

            if(isHidden) {
                gameObject.SetActive(false);
            }
		}

        /// <summary>
        /// Reparents the new actor under this instance with the same tag, clears isInitialized and
        /// actor so that Setup rebinds everything to the new one, then resets its local transform
        /// and initialises it.
        /// </summary>
        public void SwapActor(ActorScript newActor) {
            GameObject oldGameObject = actor != null ? actor.gameObject : null;
            newActor.tag = tag;
            newActor.transform.parent = transform;

            isInitialized = false;
            actor = null;
            Setup(newActor);
            if(actor) {
                actor.meInstance = this;
                actor.transform.localPosition = Vector3.zero;
                actor.transform.localEulerAngles = Vector3.zero;
                actor.Init(false);
            }
            // The previous actor's object is destroyed after the new actor has been bound.
            if(oldGameObject != newActor) {
                Destroy(oldGameObject);
            }
        }

        /// <summary>
        /// Runs at most once while it succeeds. If no actor can be found it clears isInitialized so
        /// a later call retries. Once an actor is bound, the flag stays set even when a later check
        /// logs an error and returns, so those later steps are not retried.
        /// </summary>
        void Setup(ActorScript newActor) {
            if(isInitialized) { return; }
            isInitialized = true;
            mIsMovingToBattle = false;

            if(actor == null) { actor = newActor; }
            if(actor == null) {
                actor = GetComponentInChildren<ActorScript>();
                if(actor == null) {
                    isInitialized = false;
                    return; // can't load yet
                }
            }

            actorRB = actor.GetComponent<Rigidbody>();
            actorAnimator = actor.GetComponent<Animator>();
            cutSceneAnimator = GetComponent<Animator>();
            if(actorAnimator == null) {
                Debug.LogError("No se ha encontrado 'ActorAnimator' hijo de <b>" + name + "</b>, necesario para el script.");
                return;
            }
            if(actorRB == null) {
                Debug.LogError("No se ha encontrado 'Actor/RigidBody' hijo de <b>" + name + "</b>, necesario para el script.");
                return;
            }

            animIDs = new ActorAnimIDs(actorAnimator);

            // Absolute path, so the BattleManager must sit on a root object named "Battles".
            GameObject rootBM = GameObject.Find("/Battles");
            if(rootBM) {
                battleManager = rootBM.GetComponent<global::BattleManager.BattleManager>();
            }
            if(battleManager==null) {
                Debug.LogError("No se puede encontrar en la escena el nodo 'Battles' o no tiene el script 'BattleManager', necesario para el script.");
                return;
            }

            // Tuning for battle movement: high acceleration and a 0.5 stopping distance, which
            // iNavigate's arrival check relies on.
            UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            if(agent) {
                agent.radius = 1;
                agent.angularSpeed = 360;
                agent.stoppingDistance = 0.5f;
                agent.acceleration = 5000;
                agent.autoBraking = true;
                agent.autoRepath = true;
                agent.autoTraverseOffMeshLink = true;
                agent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.MedQualityObstacleAvoidance;
            }

            // The collections are created only if they do not exist yet, so serialized or earlier
            // entries are kept.
            SetLayer((int)Utils.LAYERS.MovingCharacter);
            if(effects == null) {
                effects = new List<ActorEffect>();
            }
            if(hudEffects == null) {
                hudEffects = new Dictionary<HeroEffectID, Transform>();
            }

			actor.Init(false);
        }

        /// <summary>
        /// Does nothing when heroClassKey has no hero definition; only the heroes team receives the
        /// in-game icon for its evolve level.
        /// </summary>
        public void ApplySustanceGFX() {
            HeroDefinition _caller = App.getHeroList()[heroClassKey];
            if(_caller == null) {
                Debug.LogWarningFormat("<b>ActorInstance - {0} not found {1}</b>\nSkipping ApplySustanceGFX()...",name,heroClassKey);
                return;
            }
            actor.ApplySustanceGFX(heroClassKey,stats.evolveLevel);
			if(teamID == TeamEnum.heroes) {
				actor.heroIcon = _caller.getIcon("ingame", stats.evolveLevel);
            }
        }

        /// <summary>
        /// Destroying the HUD and the battle-origin helper is delayed by one second, and the
        /// references are cleared so that later calls to IsDead see mIsDestroyed.
        /// </summary>
        public void OnDestroy() {
            mIsDestroyed = true;
            if(battleManager) { battleManager.OnInstanceRemoved(this); }
            if(HUD) {
                Destroy(HUD.gameObject, 1);
            }
            if(actor && actor.battleOrigin && actor.battleOrigin.gameObject) {
                Destroy(actor.battleOrigin.gameObject, 1);
            }
            HUD = null;
            actor = null;
            actorAnimator = null;
            actorRB = null;
        }

        /// <summary>
        /// Called when another instance goes away: it drops that instance as the target and lifts a
        /// provoke it had cast on this one.
        /// </summary>
        public void OnInstanceRemoved(ActorInstance instance) {
            if(target == instance) {
                target = null;
            }

            ActorEffect provokedEffect = HasEffect(HeroEffectID.nerf_provoke);
            if(provokedEffect != null && provokedEffect.actorSource == instance) {
                Debug.LogFormat("<b>[Nerf Eliminado] Provoke en {0}</b>\nDebido a muerte del target {1}", name, instance.name);
                RemoveEffect(provokedEffect);
            }
        }

        /// <summary>
        /// Any exception, such as a missing actor, is turned into the returned text instead of
        /// being thrown.
        /// </summary>
        public string LogInfo() {
            try {
                return string.Format("<b>{0} [{1}, Level {2}]</b>\n  en {3}\n",
                    name, heroClassKey, stats.level,
                    actor.transform.position.ToString()
                );
            } catch(Exception ex) {
                return "Invalid Instance Data:"+ex.ToString();
            }
        }
        
        // ###################################################################################################################################	
        // END ACTOR INIT							
        // ###################################################################################################################################	

        # region GAMEPLAY DYNAMIC

        public void doNavigate(Vector3 p, float angle) {
            // Hidden instances never move.
            if(isHidden) { return; }
            StartCoroutine(iNavigate(p, angle));
        }

        /// <summary>
        /// Setup runs first so the animator is bound even if this is called before Start.
        /// </summary>
        public void SetAnimBool(string name, bool status) {
            Setup(null);
            actorAnimator.SetBool(name, status);
        }
        
        public void SetAnimTrigger(string name) {
            Setup(null);
            actorAnimator.SetTrigger(name);
		}

        public void RunAnim() {
            SetAnimBool("running", true);
        }
        
        public void WinAnim() {
            SetAnimBool("win", true);
        }

        public void IdleAnim() {
            SetAnimBool("running", false);
        }

        /// <summary>
        /// id 1 uses damaged1 and every other id uses damaged0; the trigger fires only if the
        /// animator has that state, and Idle is restarted first so the hit starts from a neutral
        /// pose.
        /// </summary>
        public void DamageAnim(int id) {
            Setup(null);

            if(IsDead()) { return; }
            this.PlayAnimationIdle();

            switch(id) {
                case 1:
                    if(animIDs.damaged1 != null) {
                        actorAnimator.SetTrigger("damaged1");
                    }
                    break;
                default:
                    if(animIDs.damaged0 != null) {
                        actorAnimator.SetTrigger("damaged0");
                    }
                    break;
            }
        }

        /// <summary>
        /// The phase that takes effect is a quarter of the slot index in normalized time, so index
        /// 2 starts Idle halfway through its cycle and neighbouring actors do not move in step.
        /// </summary>
        public void PlayAnimationIdle() {
            float offset = UnityEngine.Random.Range(0.0f, (1.0f / 2.0f));
            offset = (1.0f/4.0f) * index;
            actorAnimator.Play("Idle", -1, offset);
        }

        /// <summary>
        /// Unlike DamageAnim it neither checks for death nor checks animIDs before firing damaged0.
        /// </summary>
        public void ForceDamageAnim() {
            Setup(null);
            this.PlayAnimationIdle();
            actorAnimator.SetTrigger("damaged0");
        }

        /// <summary>
        /// Aplica la animación de muerte y devuelve TRUE si es finishing (no se pueden aplicar FXs).  
        /// </summary>
        public bool DeadAnim(FatalityFX fx, int id = 0) {
            Setup(null);
            this.PlayAnimationIdle();
            // Burn and x-ray use their fatality trigger when the animator has it; otherwise they
            // fall back to dead0 and return false so that the normal death effects run.
            switch(fx) {
                case FatalityFX.burn: {
                    actorAnimator.SetTrigger(animIDs.fatalityBurn == null ? "dead0" : animIDs.fatalityBurn);
                    return animIDs.fatalityBurn != null;
                }
                case FatalityFX.xray: {
                    actorAnimator.SetTrigger(animIDs.fatalityXRay == null ? "dead0" : animIDs.fatalityXRay);
                    return animIDs.fatalityXRay != null;
                }
                default: {
                    switch(id) {
                        case 1:
                            actorAnimator.SetTrigger(animIDs.dead1);
                            break;
                        default:
                            actorAnimator.SetTrigger(animIDs.dead0);
                            break;
                    }
                    return false;
                }
            }
        }
        
        /// <summary>
        /// These scale effects do nothing when the actor or its FlatScale helper is missing.
        /// </summary>
        public void DoSplash(float waitTime) {
            if(actor == null || actor.mFlatScale == null) { return; }
            actor.mFlatScale.DoSplash(waitTime);
        }
        
        public void DoBounceX(float t, bool doSound) {
            if(actor == null || actor.mFlatScale == null) { return; }
            actor.mFlatScale.DoBounceX(t,doSound);
        }

        public void DoBounceY(float t = 0, bool doSound = false) {
            if(actor == null || actor.mFlatScale == null) { return; }
            actor.mFlatScale.DoBounceY(t,doSound);
        }

        public void DoScale(float scale) {
            if(actor == null || actor.mFlatScale == null) { return; }
            actor.mFlatScale.DoScale(scale);
        }
        
        /// <summary>
        /// Animation-event form: the time comes from floatParameter and the intensity from
        /// intParameter in thousandths, so an intParameter of 250 gives 0.25.
        /// </summary>
        public void ShakeCamera(AnimationEvent e) {
            ShakeCamera(e.floatParameter, (float)e.intParameter * 0.001f);
        }

        public void ShakeCamera(float time, float intensity) {
            battleManager.nodeCamera.Shake(time, intensity);
        }

        /// <summary>
        /// mode 0 hides the progress display and any other value shows it; the battle UI is cleared
        /// in both cases.
        /// </summary>
        public void ShowProgress(int mode) {
            UI.LevelCanvas cnvs = battleManager.nodeCanvas;
            cnvs.ShowProgress((mode==0)?false:true);
            cnvs.ShowBattleUI(null);
        }

        /// <summary>
        /// The light fades to the given hex color over 0.5 seconds only when a color is passed.
        /// </summary>
        public void ShowPanoramic(int mode = 1, string hexColor = null) {
            UI.LevelCanvas cnvs = battleManager.nodeCanvas;
            LevelCamera cam = battleManager.nodeCamera;

            cnvs.ShowPanoramic((mode==0)?false:true);
            if(hexColor != null) {
                cam.FadeLight(MathUtil.hexToColor(hexColor), 0.5f);
            }
        }
        
		/// <summary>
		/// Requests shorter than 0.5 seconds are ignored; FocusCameraUnsafe has no such limit.
		/// </summary>
		public void FocusCamera(float time, int targetID, float speed) {
			if(time < 0.5f) { return; }
            FocusCameraUnsafe(time, targetID, speed);
		}

        /// <summary>
        /// targetID 1 focuses the current target if one is set, 2 focuses this instance with the
        /// time passed in the other SetFocus slot, and any other value focuses this instance.
        /// </summary>
        public void FocusCameraUnsafe(float time, int targetID = 0, float _speedScale=1) {
			LevelCamera cam = battleManager.nodeCamera;
			if(targetID == 1 && target) {
                cam.SetFocus(target, time, 0, _speedScale);
			} else if(targetID == 2) {
                cam.SetFocus(this, 0, time, _speedScale);
			} else {
                cam.SetFocus(this, time, 0, _speedScale);
			}
        }

        /// <summary>
        /// Creates the helper object once and afterwards only moves it to the given position;
        /// OnDestroy removes it.
        /// </summary>
        public void SetOrigin(Transform t) {
            if(actor.battleOrigin == null) {
                actor.battleOrigin = new GameObject().transform;
                actor.battleOrigin.name = "Helper - Battle Origin - " + name;
            }
            actor.battleOrigin.transform.position = MathUtil.NewVector3(t.position);
        }

        /// <summary>
        /// Only enemies and heroes get a layer; any other team is left unchanged.
        /// </summary>
        public void SetTeamRenderLayer() {
            if(actor == null) { return; }

            switch(this.teamID) {
                case TeamEnum.enemies: { actor.SetRendererLayer((int)Utils.LAYERS.ENEMIES); break; }
                case TeamEnum.heroes: { actor.SetRendererLayer((int)Utils.LAYERS.HEROES); break; }
            }
        }

		/// <summary>
		/// Creates the HUD at most once, picking the boss prefab when asked, anchored to the
		/// actor's "HUD" node and primed with level, max HP, HP and color.
		/// </summary>
		public void CreateHUD(Transform canvas, bool isBoss = false) {
            if(HUD) { return; }
            string path = "UI/HUD/ActorHUD";
            if(isBoss) {
                path = "UI/HUD/ActorHUD_Boss";
            }

			GameObject n = Instantiate<GameObject>(VResources.Load<GameObject>(path));
			n.name = name;
			n.transform.SetParent(canvas, false);

			HUD = n.GetComponent<global::UI.ActorHUD>();
			HUD.target = actor.getNode("HUD");
			HUD.SetLevelText(stats.level);
			HUD.SetMaxHealth(stats.maxHP);
			HUD.SetHealth(stats.HP);
			HUD.SetColor(stats.sustance);
		}
		
		/// <summary>
		/// The effect icons are always refreshed; color and health are pushed only when fullSync is
		/// true.
		/// </summary>
		public void UpdateHUD(bool fullSync) {
			if(HUD == null) { return; }
            HUD.UpdateEffects(effects);
			if(fullSync) {
				HUD.SetColor(stats.sustance);
				HUD.SetMaxHealth(stats.maxHP);
				HUD.SetHealth(stats.HP);
			}
		}

        # region UTIL
		/// <summary>
		/// Returns null with a warning when the HUD is gone; the caller's offset is lowered by a
		/// further 60 units before the text is placed.
		/// </summary>
		public global::UI.HUDText AddHUDText(string _text, Color _color, Vector3 offset, global::UI.HUDText.MoveClass _move) {
            if(HUD == null) {
                Debug.LogWarningFormat("No se puede modificar el HUD, porque ya no existe.\nInstancia:{0}", name);
                return null;
            }

            offset.y -= 60f;
            GameObject kvGo = Instantiate<GameObject>(battleManager.nodeCacheManager.GetResource("UI/HUD/HUDText"));
            global::UI.HUDText kv = kvGo.GetComponent<global::UI.HUDText>();
            kv.Setup(HUD.transform, _text, _color, _move, offset);
            return kv;
        }

        /// <summary>
        /// A category bonus above 0.1 shows the strong row and one below -0.1 shows the weak row,
        /// both with the attacker's sustance sprite. Anything in between shows nothing. It returns
        /// true only when a row was shown, which onReceiveDamage uses to shift its text stack.
        /// </summary>
        public bool AddHUDBonus(HeroHit hit, Vector3 offset) {
            HeroSustance atkSustance;
            HeroSustance tarSustance;

            if(hit == null) { return false; }

            if(hit.attacker != null && hit.attacker.stats != null) {
                atkSustance = hit.attacker.stats.sustance;
            } else { return false; }
            
            if(hit.target != null && hit.target.stats != null) {
                tarSustance = hit.target.stats.sustance;
            } else { return false; }

            float multBonus = HeroStats.ResolveCategoryBonus(atkSustance, tarSustance);
            if(multBonus > 0.1f) {
                global::UI.HUDText showText = this.AddHUDText(string.Empty, Constants.HITCOLOR_POSITIVE, offset, global::UI.HUDText.MoveClass.Static);
                if(showText == null) { return false; }

                showText.strongRow.gameObject.SetActive(true);
                showText.strongRow.sprite = Util.getSustanceSprite(atkSustance, string.Empty);
                return true;
            } else if(multBonus < -0.1f) {
                global::UI.HUDText showText = this.AddHUDText(string.Empty, Constants.HITCOLOR_NEGATIVE, offset, global::UI.HUDText.MoveClass.Static);
                if(showText == null) { return false; }

                showText.weakRow.gameObject.SetActive(true);
                showText.weakRow.sprite = Util.getSustanceSprite(atkSustance, string.Empty);
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Shows the damage number in the hit's color, rising upwards.
        /// </summary>
        public void AddHUDText(HeroHit _hit, Vector3 _offset) {
            this.AddHUDText(_hit.damage.ToString(), _hit.HUDcolor, _offset, global::UI.HUDText.MoveClass.YUp);
		}

        # endregion

		/// <summary>
		/// Both this object and the actor move to the layer; the actor must already be bound.
		/// </summary>
		public void SetLayer(int layerMask) {
			gameObject.layer = layerMask;
			actor.gameObject.layer = layerMask;
		}

		public int GetLayer(int layerMask) {
			return actor.gameObject.layer;
		}

        #endregion

        // ###################################################################################################################################	
        // BEGIN BATTLE LOGIC								
        // ###################################################################################################################################	

        public BattleManager getBattleManager() { return battleManager; }
        /// <summary>
        /// Both accessors need Setup to have found the battle manager.
        /// </summary>
        public TurnManager getTurnManager() { return battleManager.getTurnManager(); }
        public UI.LevelCanvas getLevelCanvas() { return battleManager.nodeCanvas; } 

        /// <summary>
        /// Skipped when there are no stats or no HUD; the HUD shows the bar clamped to 0..100,
        /// while attackBar itself can grow past 100.
        /// </summary>
        public void DoAttackTick() {
            if(stats == null) { return; }
            if(HUD == null) { return; }

            attackBar += stats.speed * 0.1f;
            HUD.nextTurn = Mathf.Clamp(attackBar, 0, 100);
        }

        /// <summary>
        /// Negative values are raised to 0.
        /// </summary>
        public void SetAttackBar(float value) {
            if(value < 0) {
                value = 0;
            }
            this.attackBar = value;
			if(HUD) {
				HUD.nextTurn = Mathf.Clamp(attackBar, 0, 100);
			}            
        }

        public void SetEndTurnAttackBar() {
            attackBar = -(stats.speed * 0.1f);
        }

        /// <summary>
        /// Puts itself first when asked and then adds living allies on the same team, never adding
        /// itself twice; hidden allies are included.
        /// </summary>
        public List<ActorInstance> GetTeamList(bool includeSelf = true) {
			List<ActorInstance> pool = new List<ActorInstance>();
            if(includeSelf) { pool.Add(this); }
			List<ActorInstance> instances = battleManager.getActiveInstances(false);
			foreach(ActorInstance _caller in instances) {
				if(_caller.teamID == this.teamID) {
                    if(_caller == this) { continue; }
                    if(_caller.IsDead()) { continue; }
					pool.Add(_caller);
				}
			}
            return pool;
        }
		
        # region HERO STATUS

        /// <summary>
        /// Reflects only the flags set by iProcessDead and OnDestroy, so an actor at 0 HP whose
        /// death coroutine has not run yet is not dead here.
        /// </summary>
        public bool IsDead() {
            if(mIsDestroyed) { return true; }
            if(mIsDead) { return true; }
            return false;
        }

		/// <summary>
		/// Also true when HP is below 1, which covers the gap between lethal damage and
		/// iProcessDead.
		/// </summary>
		public bool ShouldBeDead() {
			if(mIsDestroyed) { return true; }
			if(mIsDead) { return true; }
			if(stats != null && stats.HP < 1) { return true; }
			return false;
		}

		public bool IsTurnBlocked() {
            if(HasEffect(HeroEffectID.nerf_stun) != null) {
                return true;
            }
			return false;
		}

        /// <summary>
        /// Tracks the graphic rather than the effect, and that graphic appears 0.5 seconds after
        /// the stun is applied.
        /// </summary>
        public bool HasStunGFX() {
            Transform stunned = null;
            return hudEffects.TryGetValue(HeroEffectID.nerf_stun, out stunned);
        }

        # endregion

        /// <summary>
        /// Dead or hidden instances are refused before the battle manager is asked.
        /// </summary>
        public bool onCheckValidForTurn() {
            if(IsDead() || isHidden) { return false; }
            return battleManager.isInstanceValidForTurn(this);
		}

        public void onBeginSetTurn() {
            if(actor) { actor.iAlreadyGoingBack = false; }
			getBattleManager().OnStartActorTurn(this);
            StartCoroutine(iSetTurn());
        }

        /// <summary>
        /// Polls every 0.05 seconds of real time until the actor plays Idle or Stun, so the turn
        /// never begins in the middle of another animation.
        /// </summary>
        public IEnumerator iSetTurn() {
            int idleHash, stunHash;

            if(actor) { actor.iAlreadyGoingBack = false; }
			if(name != null && battleManager != null && heroClassKey != null && battleManager != null && battleManager.battleLog != null) {
				battleManager.AddBattleLog("TURN " + battleManager.battleLog.getActorInfo(this));
			}

			idleHash = Animator.StringToHash("Idle");
            stunHash = Animator.StringToHash("Stun");
			while(actor != null) {
				if(actor.IsPlayingAnimation(idleHash) || actor.IsPlayingAnimation(stunHash)) { break; }
				yield return new WaitForSecondsRealtime(0.05f);
			}

            ActorEvents ev = actor.meEvents;
            
			mIsAttacking = false;
			mIsTurnFinished = false;
            isCounterAttacking = false;
            mIsMovingToBattle = false;

            this.delayNextTurn = 0.05f;
            SetOrigin(actor.transform);
            target = null;

			// Every skill slot's cooldown goes down by one turn, even on a turn that is then lost
			// to a stun.
			for(int i=0; i<stats.skills.Length; i++) {
				HeroSkill _sk = stats.TryGetSkill(i);
                if(_sk != null) {
                    _sk.changeRuntimeCoolDown(-1);
                }
			}

			// A stunned actor loses its turn: the UI is hidden, the delay is set to zero and the
			// turn ends straight away.
			if(IsTurnBlocked()) {
                if(ev) { ev.onSetTurn(); }
                this.UpdateHUD(false);
                battleManager.nodeCanvas.ShowBattleUI(null);
                AddHUDText("TURN LOST!", Constants.HITCOLOR_NEUTRAL, Vector3.zero, global::UI.HUDText.MoveClass.YUp);

                this.delayNextTurn = 0;
                onEndTurn();
                yield break;
			}

            UpdateHUD(false);
            battleManager.nodeCanvas.ShowBattleUI(this);
            if(ev) {
                ev.onSetTurn();
                TurnManager _tm = getTurnManager();
                ActorInstance ac = _tm.getActiveInstance();

                // The AI attacks when this is an enemy, when autoplay is on, or when the active
                // instance is provoked by a living enemy; otherwise the battle UI waits for player
                // input.
                if(teamID == TeamEnum.enemies || battleManager.isAutoPlaying() || ac.getProvokerSafe(_tm.getInstanceEnemies(ac)) != null) {
					List<ActorInstance> _ins_a = _tm.getInstanceAllies(ac);
					List<ActorInstance> _ins_e = _tm.getInstanceEnemies(ac);
					ev.IA_doAttack(_ins_a, _ins_e);
                }
            }

			// Last Check, because END TURN can be defered
			if(stats.HP < 1f && !IsDead()) {
				if(App.verbose) { Debug.Log("END TURN due to is Dead"); }
				delayNextTurn = 0;
				onEndTurn();
			}

            // The battle manager is told the turn has begun only after any AI attack has been
            // started.
            getBattleManager().OnBeginActorTurn(this);
        }
		
		/// <summary>
		/// False while no actor is bound.
		/// </summary>
		internal bool isMovingActive() {
			if(actor == null) { return false; }
			return actor.iMovingActive;
		}

		/// <summary>
		/// Returns the provoker only if it is in the given enemy list and still alive; otherwise
		/// the provoke does not force a target.
		/// </summary>
		public ActorInstance getProvokerSafe(List<ActorInstance> enemies) {
			ActorEffect provoker = HasEffect(HeroEffectID.nerf_provoke);
			var potentialTarget =  (provoker != null && enemies.Contains(provoker.actorSource)) ? provoker.actorSource : null;
			if(potentialTarget) {
				if(potentialTarget.IsDead()) {
					return null;
				}
                if(App.verbose) {
                    Debug.LogFormat("<b>[Buff] Provoked - {0}</b>\nForce attack {1}", name, potentialTarget.name);
                }
				return potentialTarget;
			}
			return null;
		}

		/// <summary>
		/// Refused when dead, invalid for a turn or stunned. Otherwise it always uses Skill_0 on
		/// the given target with a green tint, and returns true even if the selection fails, in
		/// which case only the counter flag is cleared.
		/// </summary>
		public bool onDoCounterAttack(ActorInstance selectTarget) {
			if(IsDead()) { return false; }
			if(!onCheckValidForTurn()) { return false; }
            if(HasEffect(HeroEffectID.nerf_stun) != null) { return false; }

			mIsAttacking = false;
			mIsTurnFinished = false;
            isCounterAttacking = true;
            if(actor) { actor.iAlreadyGoingBack = false; }

            this.delayNextTurn = 0;
            SetOrigin(actor.transform);
            target = null;

            battleManager.nodeCanvas.ShowBattleUI(null);
            AddHUDText("COUNTER ATTACK!", Constants.COLOR_COUNTERATTACK, Vector3.zero, global::UI.HUDText.MoveClass.YUp);
            
            if(actor) {
                actor.cTint = new Color(0, 2, 0);
            }
            SpawnGFX("GFX/CounterAttack", null);

            if(!onSelectEnemy(selectTarget, AttackEnum.Skill_0)) {
                isCounterAttacking = false;
            }
            return true;
		}

		/// <summary>
		/// The bar is reset first. When this is not the active turn, as in a counter attack or a
		/// late event, it cleans up the counter-attack UI and returns false without advancing the
		/// turn.
		/// </summary>
		public bool onEndTurn() {
			SetEndTurnAttackBar();
			if(!IsTurnActive()) {
                if(isCounterAttacking) {
                    actor.ShowHUD(1);
                    getTurnManager().HideActorSelection();
                    ShowTrailAttack(false);
                    isCounterAttacking = false;
                }
				SetEndTurnAttackBar();
                if(App.verbose) { Debug.LogFormat("<b>onEndTurn</b>\nSe ha recibido el evento, pero ya no es el turno de {0}", name); }
                return false;
			}
            actor.ShowHUD(1);
            mIsTurnFinished = true;
			getTurnManager().HideActorSelection();

			// The panoramic view is closed only when the selected slot maps to a skill.
			HeroSkill skill = stats.TryGetSkill(selectedSkillID);
            if(skill != null) {
				ShowPanoramic(0, null);
			}
			battleManager.nodeCamera.FadeLight(battleManager.nodeCamera.baseLight,0.5f);
			
			ShowTrailAttack(false);
            isCounterAttacking = false;
			// An actor below 1 HP that has not died yet starts its death here, with no hit data.
			if(stats.HP < 1f && !IsDead()) {
                if(App.verbose) {
                    Debug.Log("HP<1 AND DEAD??" + name);
                }
				StartCoroutine(iProcessDead(null, 0));
			}

            // Consume Effects
            ConsumeEffects();
			
            this.UpdateHUD(false);
			// The battle manager can stop the next turn from starting, and true is returned either
			// way. With the default delay of 0.05 the next turn starts 0.3 seconds later.
			if(!getBattleManager().OnEndActorTurn(this)) {
				return true;
			}
            getTurnManager().startNextTurn(delayNextTurn + 0.25f);
			SetEndTurnAttackBar();
			return true;
        }

        /// <summary>
        /// Walks backwards; each effect whose consumeTurn returns false is removed with its
        /// graphic. The HUD is not refreshed here, onEndTurn does that afterwards.
        /// </summary>
        public void ConsumeEffects() {
            int turnID = getTurnManager().TurnID;
            for(int e=effects.Count-1; e>=0; e--) {
                ActorEffect _effect = effects[e];
                if(_effect != null) {
                    if(_effect.consumeTurn(this, turnID) == false) {
                        RemoveEffectGFX(_effect);
                        effects.RemoveAt(e);
                    }
                }
            }
        }

        /// <summary>
        /// Consumes only effects of one id and passes -1 instead of the current turn ID.
        /// </summary>
        public void ConsumeEffect(HeroEffectID fxID) {
            for(int e=effects.Count-1; e>=0; e--) {
                ActorEffect _effect = effects[e];
                if(_effect.id == fxID) {
                    if(_effect != null) {
                        if(_effect.consumeTurn(this, -1) == false) {
                            RemoveEffectGFX(_effect);
                            effects.RemoveAt(e);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets didReceiveDamageThisTurn back to -1, so the next damaging hit notifies teammates
        /// again.
        /// </summary>
        public void resetTurnStatus() {
            this.UpdateHUD(false);
            didReceiveDamageThisTurn = -1;
        }

		/// <summary>
		/// The battle manager can veto the button. The attack that the buttons actually select
		/// decides the pick mode, and targets default to enemies when that slot has no skill.
		/// </summary>
		public bool onBattleButton(AttackEnum id, UI.BattleButton btt) {
			var cnvs = battleManager.nodeCanvas;
            if(!battleManager.OnSelectBattleButton(this, id)) {
                return false;
            }

			// selection
			AttackEnum selfAttack = cnvs.battleButtons.SetSelection(id, false);
			HeroSkill _sk =  stats.TryGetSkill((int)selfAttack);
			getTurnManager().SelectPickables(this, (_sk == null ? BattlePickMode.enemies : _sk.pick) );
			return true;
		}

		/// <summary>
		/// Refused while an attack is running or a target is already chosen.
		/// </summary>
		public bool onSelectEnemy(ActorInstance enemy, AttackEnum skillID) {
			if(mIsAttacking || target /*ya tiene enemigo seleccionado*/) {
				if(App.verbose) {
					Debug.LogFormat("EXIT DUE ME({0}) IS ATTACKING({1} OR TARGET NULL({2})", name, mIsAttacking, (!target ? "no-target" : target.name) );
				}
				return false;
			}
            // The target is set before the battle manager is asked, so the manager can inspect it,
            // and it is cleared again if the manager vetoes.
            target = enemy;
            if(!battleManager.OnSelectEnemy(this, enemy, skillID)) {
                actor.targetActor = null;
                target = null;
                return false;
            }
            
            if(enemy == null) {
                Debug.Log("<b>onSelectEnemy</b>\nNo se ha encontrado enemigo");
                actor.targetActor = null;
                return false;
            }
			actor.targetActor = target;
			if(actor.targetActor == null) {
				Debug.LogWarning("<b>onSelectEnemy</b>\n No se ha encontrado nodo 'Attacker' en " + enemy.name);
				return false;
			}

			mIsAttacking = true;
			selectedSkillID = (int)skillID;

            // A missing skill falls back to slot 0 without setting any cooldown; only a skill that
            // is found has its runtime cooldown set.
            HeroSkill _sk =  stats.TryGetSkill((int)skillID);
            if(_sk != null) {
                _sk.setRuntimeCoolDown();
            } else {
                if(App.verbose) {
                    Debug.LogWarningFormat("<b>{0} - onSelectEnemy Error</b>\nNo se ha encontrado el skill {1}", name, skillID);
                }
                selectedSkillID = 0;
                _sk = stats.TryGetSkill(selectedSkillID);
            }
            // The trigger name comes from the skill template, so idTemplate 2 fires "skill2"; the
            // same index picks the skill sound below if the actor has one.
            actorAnimator.SetTrigger("skill" + _sk.idTemplate);

			if(actor.meEvents) {
				HeroHit hit = new HeroHit(_sk);
				hit.attacker = this;
				hit.target = target;
				actor.meEvents.onStartAttack(hit);
			}

			ShowTrailAttack(true);

            if(actor && actor.soundSkills != null && _sk.idTemplate < actor.soundSkills.Count) {
                AudioEvent soundInfo = actor.soundSkills[_sk.idTemplate];
                App.PlaySound(soundInfo.clip, soundInfo.delay, false);
            }

            battleManager.nodeCanvas.ShowBattleUI(null);
            battleManager.getTurnManager().DeselectPickables(null);
			return true;
        }

        # region ENGINE

        public HeroSkill GetSelectedSkill() {
            return stats.TryGetSkill(selectedSkillID);
        }
        
        public int GetSelectedSkillID() {
            return selectedSkillID;
        }
        
        # endregion

        /// <summary>
        /// The modifiers multiply in turn, each using the newest effect of its id. Defense 200 with
        /// a 30% buff gives 260, a 20% nerf brings it to 208, and a 10% minime to 187.2.
        /// </summary>
        public float getDefenseWithBonus() {
            float customDefense = stats.defense;
            
            ActorEffect buff = HasEffect(HeroEffectID.buff_defense);
            if(buff != null) {
                float prv = customDefense;
                customDefense *= (buff.power + 100f) * 0.01f;
                if(App.verbose) {
                    Debug.LogFormat("<b>[Buff] Defense - {0}</b>\nD {1} + {2}% = {3}", name, prv, buff.power, customDefense);
                }
            }

            ActorEffect nerf = HasEffect(HeroEffectID.nerf_defense);
            if(nerf != null) {
                float prv = customDefense;
                customDefense *= (100f - nerf.power) * 0.01f;
                if(App.verbose) {
                    Debug.LogFormat(Constants.LOG_NERF + "Defense - {0}\nD {1} - {2}% = {3}", name, prv, nerf.power, customDefense);
                }
            }

            ActorEffect miniFX = HasEffect(HeroEffectID.nerf_minime);
            if(miniFX != null) {
                float prv = customDefense;
                customDefense *= (100f - miniFX.power) * 0.01f;
                if(App.verbose) {
                    Debug.LogFormat(Constants.LOG_NERF + "Minime Defense - {0}\nD {1} - {2}% = {3}", name, prv, miniFX.power, customDefense);
                }
            }

            return customDefense;
        }
        
        /// <summary>
        /// Damage from a seal rather than an attacker: it uses the same defense curve and is always
        /// marked critical. Damage 500 against defense 200 is multiplied by 1000/1600 = 0.625,
        /// giving 312, and it is a final blow if HP is at most that.
        /// </summary>
        public HeroHit applyDamageSeal(int damage) {
            // Nullify skill is invalid
            HeroHit hit = new HeroHit(null);

            float _dmg = (float)damage;
            float _dfs = this.getDefenseWithBonus();

            float _defense = (1000 / (1000 + (3 * _dfs))); // Defense Formula!

            _dmg *= _defense;
            hit.damage = (int)_dmg;
            hit.attacker = null;
            hit.isCritical = true;
            hit.isFinalBlow = false;
            hit.target = this;

            if(stats.HP <= _dmg) {
                hit.isFinalBlow = true;
            }

            return hit;
        }

        /// <summary>
        /// The stats parameter, not the field, is the attacker's adjusted stats. The critical-rate
        /// buff is still read from this instance's own effects, and the critical protection from
        /// the target's.
        /// </summary>
        public HeroHit calculateDamage(HeroStats stats, ActorInstance target, HeroSkill mySkill) {
            if(stats == null || target == null) { Debug.LogError("BUG: CalculateDamage without Target"); }
            if(mySkill == null) { Debug.LogError("BUG: Impacto sin Skill Info"); }

            float _dmg = 0;
            float _dfs = 0;

            HeroStats tarStats = target.stats;
            HeroHit hit = new HeroHit(mySkill);
            
            // Calculo del Skill Power
            _dmg = mySkill.getPower(stats);

            // Lógica del Impacto, en base a la defensa del objetivo
            _dfs = target.getDefenseWithBonus();

            // Defense 100 gives 1000/1300, about 0.77, so a skill power of 400 becomes about 308.
            float _defense = (1000 / (1000 + (3 * _dfs))); // Defense Formula!
            _dmg *= _defense;

            // Lógica de Impacto Critico.
            float _critical = stats.critical;
            ActorEffect critRateFX = HasEffect(HeroEffectID.buff_CRI_rate);
            if(critRateFX != null) {
                _critical += critRateFX.power;
                if(App.verbose) {
                    Debug.LogFormat("<b>[Buff] CRITICAL rate - {0}</b>\n+{1}% = {2}%", name, critRateFX.power, _critical);
                }
            }

            ActorEffect targetCritProtFX = target.HasEffect(HeroEffectID.buff_CRI_protection);
            if(targetCritProtFX != null) {
                float prv = _critical;
                _critical -= targetCritProtFX.power;
                if(App.verbose) {
                    Debug.LogFormat("<b>[Buff] CRITICAL protection - {0}</b>\nCRI {1}% - {2}% = {3}%", target.name, prv, targetCritProtFX.power, _critical);
                }
            }

            // Vantaje de Categoria
            float reativeBonus = HeroStats.ResolveCategoryBonus(stats.sustance, tarStats.sustance);
            // The roll is out of 100 against the crit rate scaled by 1 + category bonus, and a
            // critical multiplies damage by 1 + criticalBonus/100, so a criticalBonus of 50 gives
            // 1.5 times.
            if( UnityEngine.Random.Range(0.0f, 100f) <= _critical * (1 + reativeBonus) ) {
                hit.isCritical = true;
                _dmg *= 1f + (stats.criticalBonus * 0.01f);
            }
            // Ceil rounds the category factor up: a bonus of 0.25 doubles damage, a bonus of 0 or
            // -0.25 leaves it unchanged, and 1.5 triples it.
            _dmg *= Mathf.Ceil(1 + reativeBonus);
            hit.damage = (int)_dmg;

            // The same 0.1 thresholds as AddHUDBonus pick the color of the damage text.
            if(reativeBonus < -0.1f) {
                hit.HUDcolor = Constants.HITCOLOR_NEGATIVE;
            } else if(reativeBonus > 0.1f) {
                hit.HUDcolor = Constants.HITCOLOR_POSITIVE;
            } else {
                hit.HUDcolor = Constants.HITCOLOR_NEUTRAL;
            }
            return hit;
        }
        
        /// <summary>
        /// Called for each hit of an attack. The bullet can override delayNextTurn, its plugins
        /// adjust a new HeroStats built from stats, and the actor's events and the battle manager
        /// can change the hit by reference before the target receives it.
        /// </summary>
        public HeroHit onDoAttack(FXNode bullet, ActorInstance customTarget, int damageID, int damageLine = 0, FatalityFX fatalityFX = FatalityFX.none) {
            if(IsDead()) { return null; }
            
            if(bullet) {
                delayNextTurn = bullet.config.nextTurnDelay;
                if(delayNextTurn > 0.01f && App.verbose) {
                    Debug.LogFormat("<b>onDoAttack {0}</b>\ndelayNextTurn: {1}\n", bullet.name, delayNextTurn);
                }
            }

            HeroStats customStats = new HeroStats(stats);
            bullet.applyPluginsStats(this.selectedSkillID, ref customStats);

            // Re-applies the current bar, which raises a negative value to 0 and refreshes the
            // HUD.
            SetAttackBar(attackBar);

            HeroHit hit = this.calculateDamage(customStats, customTarget, bullet.parentSkill);
            hit.attacker = this;
            hit.target = customTarget;
            hit.fatalityFX = fatalityFX;
            hit.damageLine = damageLine;

            if(actor.meEvents) { actor.meEvents.onDoAttack(ref hit); }
            // The final-blow flag is decided after the attacker's events have had a chance to
            // change the damage.
            if(customTarget != null && customTarget.stats != null && customTarget.stats.HP <= hit.damage) {
                hit.isFinalBlow = true;
            }

            getBattleManager().OnBeforeActorDoDamage(ref hit);

            customTarget.onReceiveDamage(hit, damageID, damageLine);
            bullet.applyPluginsPostAttack(hit);

            return hit;
        }
		
		/// <summary>
		/// Sets the name on the cached prefab itself, so every spawned copy is named after the key
		/// plus Unity's clone suffix.
		/// </summary>
		public Transform SpawnGFX(string key, Texture overrideTexture = null) {
            GameObject prefab = battleManager.nodeCacheManager.GetResource(key);
            if(prefab == null) {
                Debug.LogWarningFormat("ActorInstance SpawnGFX Error!\nHero {0}, no se ha encontrado el GFX {1}", name, key);
                return null;
            } else if(prefab != null) {
                prefab.name = "SpawnGFX - " + key;
            }
			return SpawnGFX(prefab, overrideTexture);
		}

		/// <summary>
		/// Spawned at the actor's "HitPoint" node and moved 3.5 units towards the main camera so it
		/// draws in front of the actor; it is not parented. An override texture goes onto the
		/// particle renderer's material.
		/// </summary>
		public Transform SpawnGFX(GameObject prefab, Texture overrideTexture) {
            Transform hitPoint = actor.getNode("HitPoint");
            GameObject n = Instantiate<GameObject>(prefab, hitPoint.position, Quaternion.identity);
            Vector3 normal = (Camera.main.transform.position - n.transform.position).normalized;

            n.transform.Translate(3.5f * normal, Space.World);

            if(overrideTexture) {
                ParticleSystemRenderer p = n.GetComponent<ParticleSystemRenderer> ();
                if (p != null)
                    p.material.SetTexture ("_MainTex", overrideTexture);
            }

            return n.transform;
		}

        /// <summary>
        /// Parented to this instance at the "HUD" node, so it follows the actor and is destroyed
        /// along with it.
        /// </summary>
        public Transform SpawnGFX_HUD(string key) {
            GameObject prefab = battleManager.nodeCacheManager.GetResource(key);
            if(prefab == null) {
                Debug.LogWarningFormat("ActorInstance SpawnGFX Error!\nHero {0}, no se ha encontrado el GFX {1}", name, key);
                return null;
            }

            Transform hitPoint = actor.getNode("HUD");
            GameObject n = Instantiate<GameObject>(prefab, hitPoint.position, Quaternion.identity);
            n.transform.SetParent(transform);

            return n.transform;
		}

        /// <summary>
        /// The hit is logged even when the target is already dead, in which case it only goes to
        /// onReceiveAfterDead.
        /// </summary>
        public bool onReceiveDamage(HeroHit hit, int damageID = 0, int damageLine = 0) {
            float deltaY_CRI = -18;
            float deltaY_ATK = -22;
            float deltaY_FIX = -10;
            
			BattleManager battleManager = getBattleManager();
			if(battleManager) { battleManager.AddBattleLog(hit); }

            if(IsDead()) {
                if(actor.meEvents) { actor.meEvents.onReceiveAfterDead(hit); }
                return true;
            }

            if(damageLine == 0) {
                damageLineVector = new Vector3 (0, 0, 0);
            }
            // The integer overload of Random.Range gives a horizontal jitter of -20 to 19 for each
            // hit.
            damageLineVector.x = UnityEngine.Random.Range(-20, 20);

            if(actor.meEvents) { actor.meEvents.onBeforeReceiveDamage(ref hit); }
            // damageID -1 applies the damage without any hit or death animation.
            bool skipAnimation = (damageID == -1);

            // Example of the text stack: with a category bonus and a critical, CRITICAL! is drawn
            // at y -10, the damage number at -28, and the stack ends at -50 for the next hit on
            // the line.
            if(hit.damage > 0) {
                AddHP(-hit.damage);

                // Sustance Logic
                if(damageLine == 0) {
                    if(AddHUDBonus(hit, Vector3.zero)) {
                        damageLineVector.y += deltaY_FIX;
                    }
                }

                if(hit.isCritical) {
                    AddHUDText("CRITICAL!", Constants.HITCOLOR_CRITICAL, damageLineVector, global::UI.HUDText.MoveClass.YUp);
                    getBattleManager().nodeCamera.Shake(0.5f, 2f);

                    actor.cTint = Color.white * 32f;
                    SpawnGFX("GFX/CriticalHit", null);
                    damageLineVector.y += deltaY_CRI;
                } else {
                    actor.cTint = Color.white * 4f;
                }

				if(hit.isFinalBlow && !skipAnimation) {
					StartCoroutine (iProcessDead (hit, damageID));
                    didReceiveDamageThisTurn = damageID;
                    damageLineVector.y += deltaY_CRI;
				} else if(didReceiveDamageThisTurn < damageID && !skipAnimation) {
					DamageAnim (damageID);
					if ((actor != null) && (actor.soundReceive != null)) {
						App.PlaySound (actor.soundReceive);
					}
				}

                AddHUDText(hit, damageLineVector);
            } else {
                actor.cTint = Color.white * 4f;
            }

            if(actor.meEvents) { actor.meEvents.onAfterReceiveDamage(hit); }
            // Any hit, including one that does no damage, clears a stun.
            if(HasEffect(HeroEffectID.nerf_stun) != null) {
                RemoveEffects(HeroEffectID.nerf_stun);
            }

            // Teammates are told only about the first damaging hit since resetTurnStatus, and only
            // living, visible ones whose actor has events.
            if(hit.damage > 0 && didReceiveDamageThisTurn < 0) {
                didReceiveDamageThisTurn = Math.Max(didReceiveDamageThisTurn, damageID);
                List<ActorInstance> instancesInTeam = GetTeamList(false);
                
                foreach(ActorInstance _caller in instancesInTeam) {
                    if(_caller.isHidden) { continue; }

                    if(_caller.actor == null || _caller.actor.meEvents == null) {
                        continue;
                    }
                    _caller.actor.meEvents.onReceiveTeamDamage(hit);
                }
            }

            damageLineVector.y += deltaY_ATK;
            return true;
        }

        /// <summary>
        /// Runs once per instance because of the mIsDead guard. The dead flag is set even for
        /// bosses, which only change animation, and every effect is then stripped.
        /// </summary>
        IEnumerator iProcessDead(HeroHit hit, int damageID) {
            bool isFatality = false;

            if(mIsDead) { yield break; }

            if(IsBoss()) {
                // Boss never dies. Just change the animation
                if(animIDs.fatalityBoss == null) {
                    DamageAnim(0);
                } else {
                    actorAnimator.SetTrigger(animIDs.fatalityBoss);
                }
            } else {
                isFatality = DeadAnim(hit == null ? FatalityFX.none : hit.fatalityFX, damageID);
            }

            mIsDead = true;
            SetLayer((int)Utils.LAYERS.MovingCharacter);
            if(HUD) {
                HUD.ShowOverlay(false);
            }

            RemoveEffectsByClass(true);
            RemoveEffectsByClass(false);
            ActorInstance currentInstance = battleManager.getTurnManager().getActiveInstance();
            // Fatality effects lengthen the delay of whichever instance is currently taking its
            // turn, to at least 1.5 seconds for burn and 0.5 for x-ray.
            if(isFatality) {
                switch(hit.fatalityFX) {
                    case FatalityFX.burn: {
                        if(actor) {
                            App.PlaySound(actor.soundReceive);
                        }
                        App.PlayUI(AudioCommon.sfx_shw_gp_enemy_onfire, 0);
                        currentInstance.delayNextTurn = Mathf.Max(currentInstance.delayNextTurn, 1.5f);
                        break;
                    }
                    case FatalityFX.xray: {
                        currentInstance.delayNextTurn = Mathf.Max(currentInstance.delayNextTurn, 0.5f);
                        break;
                    }
                }
            }

            // DROP POINTS!
            if(teamID == TeamEnum.enemies) {
                bool isOnlineDrop = false;
                if(!IsBoss()) {
                    yield return new WaitForSeconds(0.125f); // <-- Delay Drop pickables
                    string resourceName = null;
                    GameObject gp = null;
                    global::UI.HUDCoinCounter counter = null;

                    string levelKey;
                    Core.Class.Level.LevelSetup levelData = Core.App.GetSharedLevelData();
                    List<RewardItem> drops = App.getGameConfigData().getHeroDrop(heroClassKey, stats.level, stats.tier);

                    if(levelData != null) {
                        levelData.killsCount++;
                    }
                    // The drop list is still fetched and the kill still counted; only the rewards
                    // are emptied.
                    if(isMinion) { // Minions no dropean corazones
                        drops = new List<RewardItem>();
                    }
                    
                    if(levelData != null) {
                        levelKey = levelData.levelKey;
                        isOnlineDrop = Util.isLevelOnline(levelKey);
                    }

                    foreach(RewardItem _caller in drops) {
                        resourceName = null;
                        if(_caller.sub == "gems") {
                            if(isOnlineDrop) { continue; }
                            // The cap is checked before adding, so the first gem drop of a battle
                            // can add more than one: with the counter at 0, a quantity of 3 brings
                            // it to 3 and later gem drops are skipped.
                            if(battleManager.mDroppedGems >= 1) { continue; } // 1 gema maximo por battle
                            battleManager.mDroppedGems += _caller.quantity;
                        }
                        if(_caller.sub == "energy") {
                            if(isOnlineDrop) { continue; }
                            if(battleManager.mDroppedEnergy >= 1) { continue; } // 1 energy maximo por battle
                            battleManager.mDroppedEnergy += _caller.quantity;
                        }
                        if(_caller.sub == "gold") {
                            if(isOnlineDrop) { continue; }
                        }

                        // Every reward that passes the filters is recorded in the level data, even
                        // one with no spawn prefab below.
                        if(levelData != null) {
                            levelData.AddDrop(_caller.sub, _caller.quantity);
                        }

                        switch(_caller.sub) {
                            case "gold": {
                                resourceName = "Objects/drops/coinSpawn";
                                counter = battleManager.nodeCanvas.goldCounter;
                                break;
                            } case "gems": {
                                resourceName = "Objects/drops/gemSpawn";
                                counter = battleManager.nodeCanvas.gemCounter;
                                break;
                            } case "energy": {
                                resourceName = "Objects/drops/energySpawn";
                                counter = battleManager.nodeCanvas.energyCounter;
                                break;
                            }
                        }
                        if(resourceName != null) {
                            gp = Instantiate<GameObject>(getBattleManager().nodeCacheManager.GetResource(resourceName), this.transform.position, Quaternion.identity);
                            if(gp == null) {
                                Debug.LogErrorFormat("<b>ActorInstance - iProcessDead</b>\nNo puedo instanciar el premio tipo {0}.\n", _caller.key.ToString());
                                continue;
                            }

                            coinSpawner cs = gp.GetComponent<coinSpawner>();
                            if(cs) {
                                cs.Setup(_caller.quantity, counter);
                            }
                        }
                    }

                    // Every non-boss enemy death reports a "defeat" quest event for its class and
                    // saves progress.
                    App.getQuests().OnEvent("defeat", heroClassKey, 1, null, true);
                    App.getQuests().SaveProgress(false);
                } else {
                    Debug.Log("TODO: XP de Boss");
                }
            }

            if(actor && actor.soundDead) {
                App.PlaySound(actor.soundDead, actor.soundDeadDelay);
            }
            // Without a fatality the actor runs its own death effects and the active turn waits at
            // least 0.5 seconds; with one, those effects are removed and this object is destroyed
            // after 5 seconds.
            if(!isFatality) {
                // No dead FX to show, skip it
                StartCoroutine(actor.iProcessDeadFX());
                currentInstance.delayNextTurn = Mathf.Max(currentInstance.delayNextTurn, 0.5f);
            } else {
                actor.RemoveDeadFXs();
                actorDestroyCallback(5f);
            }

            // A boss death sets the delay to exactly 0.5, replacing any longer delay set above.
            if(IsBoss()) {
                currentInstance.delayNextTurn = 0.5f;
            }

            yield return null;
        }

        public void actorDestroyCallback(float t) {
            UnityEngine.Object.Destroy(this.gameObject, t);
        }

        # region BOSS LOGIC

        /// <summary>
        /// Works only on a hidden instance: it places it at the hero slot for its index, turned 90
        /// degrees, reactivates it, and runs Setup and Init(true).
        /// </summary>
        public void RespawnNow() {
            if(!isHidden) {
                Debug.LogWarningFormat("SpawnNow no aplicado en el actor {0}\nYa estaba mostrado", name);
                return;
            }

            BattleSpawnNodes bn = battleManager.getBattleSpawnNodes();
            Transform pNode = bn.getHeroSlot(index);

            Quaternion vUp = new Quaternion();
            vUp.eulerAngles = new Vector3(0, 90, 0);
            transform.localRotation = vUp;
            transform.localPosition = pNode.position;

            isHidden = false;
            gameObject.SetActive(true);
            Setup(null);
            if(actor) {
                actor.Init(true);
            }

            mIsMovingToBattle = false;
            Debug.LogFormat("<b>SpawnNow {0}</b>\nat {1}",name, pNode.position);
        }

        /// <summary>
        /// HP is set to -1 so ShouldBeDead holds, then death runs through the same coroutine as
        /// lethal damage.
        /// </summary>
        public void KillNow() {
            SetLayer((int)Utils.LAYERS.MovingCharacter);
            HeroHit hit = new HeroHit(null, this, null);
            hit.damage = 99999;
            hit.target = this;
            hit.isFinalBlow = true;

            stats.HP = -1;
            StartCoroutine(iProcessDead(hit, 0));
            this.delayNextTurn = 0.5f;
        }

        # endregion

        # region TRAILS / FX'S

        /// <summary>
        /// Any bound actor is required; 1 shows the attack trails and 0 hides them.
        /// </summary>
        public void ShowTrailAttack (bool m) {
			actor.ShowTrails((m) ? 1 : 0);
		}

        #endregion
   
        # region OTHERS

        /// <summary>
        /// The speed multiplier depends on the slot index, so index 1 with v of 1 sends 0.8;
        /// indexes above 3 pass v through unchanged, and nothing is set until the animator is
        /// initialized.
        /// </summary>
        internal void setTimeScale(float v) {
            Setup(null);
            if(actorAnimator == null) {
                return;
            }
			switch(index) {
				case 0: { v *= 1.15f; break; } // Warrior as Heavy
				case 1: { v *= 0.80f; break; } // Archer as Control
				case 2: { v *= 0.90f; break; } // Cassandra as Nuke
				case 3: { v *= 0.90f; break; } // Dark Knight as Light
			}
            if(actorAnimator.isInitialized) {
                actorAnimator.SetFloat("timeScale", v);
            }
        }

        # endregion

        /// <summary>
        /// Clears any stun, then spreads the steps over separate frames: enable the agent, set the
        /// destination, then switch from idle to running.
        /// </summary>
        IEnumerator iNavigate(Vector3 p, float angle) {
            Setup(null);
            if(actor) {
                actor.iMovingActive = false;
            }
            if(HasEffect(HeroEffectID.nerf_stun) != null) {
                RemoveEffects(HeroEffectID.nerf_stun);
            }

            PlayAnimationIdle();
			ShowTrailAttack(false);
			
            UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            if(agent == null) {
                Debug.LogWarningFormat("<b>ActorInstance {0}</b>\nUnable to navigate.", name);
                yield break;
            }
			
            yield return null;

            agent.enabled = true;
            yield return null;
            agent.SetDestination(p);

            yield return null;

            IdleAnim();

            yield return null;
            RunAnim();
            yield return null;
            mIsMovingToBattle = true;

            float t0 = Time.time;
            // The loop ends when no path is left, when the agent is within stopping distance and
            // slow (squared speed of 1 or less), or after 12 seconds.
            while(mIsMovingToBattle) {
                if(!agent.pathPending && !agent.hasPath) {
                    agent.ResetPath();
                    break;
                }
                
                if (!agent.pathPending)
                {
                    if(agent.remainingDistance <= agent.stoppingDistance) {
                        if (!agent.hasPath || agent.velocity.sqrMagnitude <= 1.0f)
                        {
                            agent.ResetPath();
                            break;
                        }
                    }
                }

                float t1 = Time.time;
                if(Math.Abs(t0-t1) > 12)
                {
                    Debug.LogWarning("<b>ActorInstance - Target Navigation timeout.</b>\nContinue game");
                    agent.Stop();
                    agent.ResetPath();
					break;
                }                

                yield return null;
            }

            // Ease in position, for precise end position
            Vector3 pn = agent.transform.position;
            // Snaps to the exact destination while keeping the agent's current height.
            p.y = pn.y;
            agent.Warp(p);
            agent.Stop();
            IdleAnim();

            Quaternion qorientation = new Quaternion();
            qorientation.eulerAngles = new Vector3(0, angle, 0);
            // Twenty frames that each close a quarter of the remaining rotation leave roughly
            // 0.75^20, about 0.3%, of the starting angle.
            for(int i=0; i<20; i++) {
                transform.rotation = Quaternion.Lerp(transform.rotation, qorientation, 0.25f);
                yield return null;
            }

            agent.enabled = false;
            yield return new WaitForSeconds(0.075f);

            if(cutSceneAnimator != null) {
                cutSceneAnimator.enabled = false;
            }
            // Cleared last, so IsMovingToBattle stays true until the actor has settled and the
            // agent is disabled.
            mIsMovingToBattle = false;
        }

    }
}
