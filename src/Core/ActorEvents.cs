using Core.Class.Heroes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ActorInstance = BattleManager.ActorInstance;
using ActorEffect = BattleManager.ActorEffect;
using BattlePickMode = BattleManager.BattlePickMode;

namespace Core
{
	/// <summary>
	/// Componente para el BattleManager
	/// <p>Controla los eventos del Actor, y permite modificar aspectos</p>
	/// </summary>
	[AddComponentMenu("[ PeltaVex ]/Actor/ActorEvents")]
	[DisallowMultipleComponent]
	public class ActorEvents : MonoBehaviour {

		protected ActorInstance meInstance;


		public bool verbose = false;

		/// <summary>
		/// Looks up the ActorInstance once and keeps it; every event calls this first because the
		/// component may get events before any Start.
		/// </summary>
		protected void cache()
		{
			if(this.meInstance != null)
				return;
			this.meInstance = GetComponentInParent<ActorInstance>();

			if(this.meInstance == null)
				Debug.LogError("El objeto 'ActorEvents' requiere ser un componente de nodo que contenga 'ActorInstance'");
		}
		/// <summary>
		/// Evento ejecutado al empezar nuevo turno
		/// </summary>
		public virtual void onSetTurn()
		{
			cache();

			//Buff - Regeneration
			ActorEffect eff = meInstance.GroupedEffect(HeroEffectID.buff_regeneration);
			if(eff  != null){
				// Heal is a percentage of max HP rounded up, e.g. maxHP 250 with power 10 gives
				// Ceil(25) = 25 HP.
				float hp = Mathf.Ceil( meInstance.stats.maxHP * eff.power * 0.01f);
				if(App.verbose)
					Debug.LogFormat("<b>[Buff] Regeneration - {0}</b>\nHP +{1}%={2} HP", meInstance.name, eff.power, hp);
				meInstance.AddHP(hp);
				
				meInstance.AddHUDText(string.Format("{0}\n{1}", "Recovery", hp), Constants.COLOR_HP_RECOVER, Vector3.zero, global::UI.HUDText.MoveClass.YUp );
			}
			//nerf - autodmg
			ActorEffect eff2 = meInstance.GroupedEffect(HeroEffectID.nerf_autodamage);
			if(eff2 != null){
				// Same formula as regeneration but subtracted, so a turn with both effects can
				// heal and hurt in the same call.
				float hp = Mathf.Ceil( meInstance.stats.maxHP * eff2.power * 0.01f);
				if(App.verbose)
					Debug.LogFormat(Constants.LOG_NERF+"AutoDamage - {0}\nHP -{1}% ={2} HP", meInstance.name, eff2.power, hp);
				meInstance.AddHP(-hp);
				
				meInstance.AddHUDText(string.Format("{0}\n{1}", "Autodamage", hp), Constants.COLOR_HP_AUTODAMAGE, Vector3.zero, global::UI.HUDText.MoveClass.ZoomOut );
			}
		}

		/// <summary>
		/// Evento ejecutado al iniciar ataque, cuando se dispara el proyectil
		/// </summary>
		/// <param name="hit">The hit.</param>
		public void onStartAttack(HeroHit hit)
		{
			cache();
		}
		/// <summary>
		/// Evento ejecutado luego del ataque
		/// </summary>
		/// <param name="hit">The hit.</param>
		public void onEndAttack(HeroHit hit)
		{
			cache();
		}
		/// <summary>
		/// Evento ejecutado antes de hacer daño - modificar el daño
		/// </summary>
		/// <param name="hit">Hit data</param>
		public void onDoAttack(ref HeroHit hit)
		{
			cache();

			//Buff - Attack
			ActorEffect eff = meInstance.HasEffect(HeroEffectID.buff_attack);
			if(eff  != null){
				if(App.verbose)
					Debug.LogFormat("<b>[Buff] Attack {0}</b>\nBonus +{1}%?", meInstance.name, eff.power);
				float prevDmg = hit.damage;
				// Damage grows by power percent, rounded up: 40 damage with power 25 becomes 50.
				hit.damage = Mathf.CeilToInt( prevDmg + (prevDmg * eff.power * 0.01f));
			}
			//nerf - attack
			ActorEffect eff2 = meInstance.HasEffect(HeroEffectID.nerf_attack);
			if(eff2 != null){
				float prevDmg = hit.damage;
				// The two nerfs apply one after another to the already reduced damage: 100 with 20
				// then 10 gives 80, then 72.
				hit.damage = Mathf.CeilToInt( Mathf.Ceil( prevDmg - (prevDmg * eff2.power * 0.01f) ));
				if(App.verbose)
					Debug.LogFormat(Constants.LOG_NERF+"Attack {0}\nDamage {1} - {2}% = {3}", meInstance.name, prevDmg, eff2.power, hit.damage);
			}
			//nerf - minime
			ActorEffect eff3 = meInstance.HasEffect(HeroEffectID.nerf_minime);
			if(eff3 != null){
				float prevDmg = hit.damage;
				hit.damage = Mathf.CeilToInt( Mathf.Ceil( prevDmg - (prevDmg * eff3.power * 0.01f) ));
				if(App.verbose)
					Debug.LogFormat(Constants.LOG_NERF+"Minime Attack {0}\nDamage {1} - {2}% = {3}", meInstance.name, prevDmg, eff3.power, hit.damage);
			}
		}
		/// <summary>
		/// Evento ejecutado antes de recibir daño. Invencibilidad - Escudos - Reflejos
		/// </summary>
		/// <param name="hit">The hit.</param>
		public virtual void onBeforeReceiveDamage(ref HeroHit hit)
		{
			cache();

			// INVENCIBILITY BUFF
			ActorEffect eff = meInstance.HasEffect(HeroEffectID.buff_invincibility);
			// Invincibility returns early, so shield, endure, reflect and weaken are all skipped
			// for this hit.
			if(eff != null){
				meInstance.SpawnGFX("GFX/Invincibility");
				meInstance.actor.cTint = Color.white * 4f;
				
				if(App.verbose)
					Debug.LogFormat("<b>[Buff] Invincibility - {0}</b>\nBlocks {1} Points", name, hit.damage);
				hit.damage = 0;
				return;
			}
			// Shield/BRAND
			ActorEffect effect = meInstance.HasEffect(HeroEffectID.buff_brand);
			if(effect  != null) //reduce shield, or kill it if shield<dmg
			{
				ShieldController shield = null;
				Transform gfxNode = meInstance.GetEffectGFX(HeroEffectID.buff_brand);
				float previous = effect.power;
				// The shield's remaining capacity is stored in effect.power and is used up by each
				// hit.
				effect.power -= hit.damage;
				if(App.verbose)
					Debug.LogFormat("<b>[Buff] Brand shield - {0}</b>\nBlocks {1} HP. Before {2} After {3}", name, hit.damage, previous, effect.power);
				if(effect.power < 0.01f)
				{
					shield = (meInstance.SpawnGFX_HUD("GFX/Shield")).GetComponent<ShieldController>();
					if(shield)
						shield.Destroy();
					
					int prevDMG = hit.damage;
					// Power is now zero or negative, so its negation is the damage the shield
					// could not absorb: capacity 30 against 50 damage leaves 20.
					hit.damage = -Mathf.CeilToInt(effect.power); //suma el exceso de daño (que no puede bloquear el shield)
					if(App.verbose)
						Debug.LogFormat("<b>[Buff] Broken shield Damage - {0}:</b>\n{1} >> {2}", name, prevDMG, hit.damage);
					
					// The effect is removed only after its leftover power has been read for the
					// overflow damage.
					meInstance.RemoveEffect(effect);

					meInstance.AddHUDText( "Shield Broken", Constants.HITCOLOR_NEGATIVE, new Vector3(Random.Range(-20f,20f), 60), global::UI.HUDText.MoveClass.Shake );
				}
				else
				{
					shield = gfxNode ? gfxNode.GetComponent<ShieldController>() : null;
					if(shield)
						shield.OnHit();
					
					hit.damage = 0; //sin daño
					meInstance.AddHUDText( string.Format("Shield Active!\n{0} HP", effect.power), Constants.HITCOLOR_POSITIVE, new Vector3(Random.Range(-20f,20f), 60), global::UI.HUDText.MoveClass.YUp );
					
				}
			} // END BRAND

			// ENDURE
			ActorEffect endurance = meInstance.HasEffect(HeroEffectID.buff_endure);
			if(endurance != null)
			{
				// With endure the hit is never marked as final, and damage is capped so at least 1
				// HP remains: HP 10 against 25 damage becomes 9.
				hit.isFinalBlow = false;
				int heroHP = Mathf.CeilToInt(meInstance.stats.HP);
				if(heroHP - hit.damage < 1)
				{
					int prevDamage = hit.damage;
					hit.damage = heroHP-1;
					
					if(App.verbose)
						Debug.LogFormat("<b>[Buff] Endure - {0}</b>\nBlocks {1} -> {2} HP", name, prevDamage, hit.damage);
					
					meInstance.SpawnGFX("GFX/Endure");
				}
			}

			// REFLECT Damage
			ActorEffect reflect = meInstance.HasEffect(HeroEffectID.buff_reflect);
			if(reflect != null && hit.attacker != null)
			{
				// Reflect runs after endure, so it takes a share of the already capped damage; 40
				// damage at 25 percent sends 10 back and the defender takes 30.
				int power = Mathf.CeilToInt(hit.damage * reflect.power*0.01f);
				hit.damage -= power;
				if(App.verbose)
					Debug.LogFormat("<b>[Buff] Reflect - {0}</b>\nBlocks {1} -> Reflect to {2}", name, power, hit.attacker.name);
				
				// Reflected damage goes straight into the attacker's HP and does not pass through
				// the attacker's own shields or endure.
				hit.attacker.AddHP(-power);
				hit.attacker.AddHUDText(string.Format("{0} {1}", -power, "reflected!"), Constants.HITCOLOR_NEUTRAL, 
				                        new Vector3( UnityEngine.Random.Range(-20f,20f),60), global::UI.HUDText.MoveClass.YUp);
				
				Transform ti = hit.attacker.SpawnGFX("GFX/ReflectDamage");
				if(ti!=null)
					ti.Translate(0,0,0);
			}

			// Nerf - Weaken
			ActorEffect weaken = meInstance.HasEffect(HeroEffectID.nerf_weakened);
			if(weaken != null)
			{
				float prevDmg = hit.damage;
				// Weaken runs last and raises damage by power percent, so it can push damage above
				// what endure allowed: 9 with power 50 becomes 14.
				hit.damage = Mathf.CeilToInt( (prevDmg) * (100 + weaken.power)*0.01f);
				
				if(App.verbose)
					Debug.LogFormat(Constants.LOG_NERF+"Weakened - {0}\n{1} DMG -> {2} DMG", name,prevDmg, hit.damage);
			}

		} // END onBeforeReceiveDamage

		/// <summary>Evento ejecutado luego de recibir daño</summary>
		/// <param name="hit">The hit.</param>
		public virtual void onAfterReceiveDamage(HeroHit hit)
		{
			cache();

			// Buff - CounterAttack - (counterAttack self onHit)
			if(hit.attacker != null && hit.attacker.isCounterAttacking == false)
			{
				ActorEffect counter =  meInstance.HasEffect( HeroEffectID.buff_counterattack );
				ActorEffect stun =  meInstance.HasEffect( HeroEffectID.nerf_stun );
				// A stunned actor does not counter even while it has the counter buff.
				if(counter != null && stun == null)
				{
					if(App.verbose)
						Debug.LogFormat("<b>[Buff] CounterAttack - {0}</b>\n", name);
					meInstance.getTurnManager().addCounterAttack( new HeroHit( meInstance, hit.attacker, null ));
				}
			}
		}

		/// <summary>
		/// Evento ejecutado cuando un aliado recibe daño
		/// </summary>
		/// <param name="hit">The hit.</param>
		public void onReceiveTeamDamage(HeroHit hit)
		{
			cache();

			// Buff - Ally CounterAttack - (counterAttack)
			if(hit.attacker != null && hit.attacker.isCounterAttacking == false)
			{
				ActorEffect revenge =  meInstance.HasEffect( HeroEffectID.buff_revenge );
				if(revenge != null)
				{
					// The chance is a percentage roll: power 30 triggers when the roll in 0 to 100
					// falls below 30.
					float roll = Random.Range(0f, 100f);
					if(App.verbose)
						Debug.LogFormat("<b>[Buff] Ally CounterAttack - {0}</b>\nR={1}<Q={2}?", meInstance.name, roll, revenge.power);
					if(roll < revenge.power)
						meInstance.getTurnManager().addCounterAttack( new HeroHit( meInstance, hit.attacker, null ));
				}
			}
		} // END onReceiveTeamDamage
		/// <summary>
		/// Evento ejecutado cuando el heroe recibe daño pero antes de entrar en HERIDO y MUERTO
		/// </summary>
		public virtual void onReceiveAfterDead(HeroHit hit)
		{
		}
		/// <summary>
		/// Selecciona la mejor skill basado en IA básica. Puede ser sobreescrito por otro script en -custom y requiere ser public
		/// </summary>
		/// <seealso cref="Core.ActorEvents"/>
		/// <remarks>
		/// <example> 
		/// You could select the worst option.
		/// <code>
		/// public IEnumerator onSelectSkillAI ()
		/// {
		/// 	EnemyEvent meEvent = GetComponent<EnemyEvent>();
		///
		///		meEvent.doSkill(2); // force SKILL 2, or selected the worst option..
		/// }
		/// </code>
		/// </example>
		/// </remarks>
		/// <param name="allies">Lista de aliados que luchan en el sitio.</param>
		/// <param name="enemies">Lista de enemigos que luchan en el sitio.</param>
		/// <returns><see cref="AttackEnum">AttackEnum</see> la posición del ataque a usar.</returns>
		public virtual AttackEnum IA_selectSkill(List<ActorInstance> allies, List<ActorInstance> enemies, ref ActorInstance bestMatch)
		{
			cache();

			// if is provoked
			var attacker = meInstance.getProvokerSafe(enemies);
			// A provoked actor always uses its basic attack.
			if(attacker!=null)
				return AttackEnum.Skill_0;

			if( meInstance.HasEffect(HeroEffectID.nerf_silence) != null)
				return AttackEnum.Skill_0;

			RandomSelect<int> pool = new RandomSelect<int>();
			for(int i =0; i < meInstance.stats.skills.Length; i++)
			{
				var sk = meInstance.stats.skills[i];
				// A special skill that is still cooling down is left out of the pool; skill 0
				// always stays in, so the pool is never empty while skills exist.
				if(i > 0 && sk.runtime.coolDown >= 1) // only main attack is recharged
					continue;
				float score = 0;
				if(i>0) // 5 puntos extra para sks ultimate
					score = 5;
				// Special skills get 5 points added to both ends of their random range, so they
				// tend to win over the basic attack.
				pool.Add( Random.Range(score+sk.IA.p0, score+sk.IA.p1), i );
			}

			// The selected index is cast straight to AttackEnum, so the enum order has to follow
			// the skills array.
			AttackEnum r = (AttackEnum)pool.DoSelect();
			return r;

		}
		
		/// <summary>
		/// Selecciona la mejor skill basado en IA básica. Puede ser sobreescrito por otro script en -custom y requiere ser public
		/// </summary>
		/// <seealso cref="Core.ActorEvents"/>
		/// <remarks>
		/// <example>
		/// Atacar al enemigo con más HP si es posible
		///
		/// <code>
		/// 	public override BattleManager.ActorInstance IA_selectEnemyTarget(List<BattleManager.ActorInstance> targets, ActorEvents.IAFocus aiMode)
		/// 	{
		///			// sorter: <c>ActorInstance.onReceiveDamage</c>
		/// 		return  onReceiveDamageSort(targets);
		/// 	}
		///
		/// </code>
		/// </example>
		/// </remarks>
		/// <param name="targets">Lista de enemigos disponibles para el objetivo.</param>
		/// <param name="aiMode">1: Target primero con menos vida, 0: target aleatorio, -1: Valor inmediato menor a 0 position(0), >1: reservado para expansión class</param>
		/// <returns><see cref="BattleManager.ActorInstance">ActorInstance</see>  Objetivo seleccionado para el ataque</returns>
		public enum IAFocus{dummy=0, lowHP, }; // dummy: generar un valor aleatorio, lowHP: target al jugador con menos HP

		/// <summary> Elige un enemigo objetivo cuando está provocado. Si no está provocado IA_selectTarget será usado </summary>
		public virtual ActorInstance IA_selectEnemyTarget(List<ActorInstance> targets, IAFocus aiMode, HeroSkill skill)
		{
			cache();

			string log = string.Empty;
			ActorInstance bestTarget = null;
			// Starting very low means the first living, visible target is taken even with a
			// negative score.
			int weight = -9999999;

			// check skills special handlers
			bool healOnly = false;
			bool snakeTower = false;
			if(skill !=null && skill.key == "ladydragon-allyHealth")
				healOnly = true;
			if(skill != null && !string.IsNullOrEmpty(skill.key) && skill.key.StartsWith("snaketower"))
				snakeTower = true;



			// if is provoked
			ActorInstance target = meInstance.getProvokerSafe(targets);

			foreach(var T in targets)
			{
				if(T.IsDead() || T.isHidden)
					continue;
				// Skills whose key starts with snaketower go straight to the first living target
				// whose class key starts with satanus, ignoring provocation.
				if(snakeTower && !string.IsNullOrEmpty(T.heroClassKey) && T.heroClassKey.StartsWith("satanus"))
					return T;
				int score = 0;

				switch(aiMode)
				{
				case IAFocus.lowHP:
					if(T!=null && T.stats!=null && T.stats.maxHP>0)
					{
						// Score is the percentage of HP lost: 30 of 120 HP gives 75, so the most
						// injured ally comes first.
						score = (int)(100f - (100f * (T.stats.HP/T.stats.maxHP)));
						// no curas si el objetivo tiene mucha vida
						if(healOnly && score < 2)
							score = -9999999;
					}
					break;

				//Dummy: Random
				case IAFocus.dummy:
					if(T!=null && T.stats!=null && meInstance!=null && meInstance.stats!=null)
					{
						// Lower HP scores higher, with up to 350 points of random noise.
						float hp = (-T.stats.HP) + Random.Range(-350,350);//random(+-350)
						// ELEMENT PRIORITY
						float lvl = HeroStats.ResolveCategoryBonus(meInstance.stats.sustance, T.stats.sustance );
						// Elemental advantage adds 30000, far more than the HP term, so element
						// decides before HP.
						if(lvl > 0.01f) hp += 30000f;
						if(lvl < -0.01f)  hp -= 30000f;
						// ROL PRIORITY - always take the sure kills
						if(T.heroClassKey != null)
						{
							if(T.heroClassKey.StartsWith("cosmus")
							   || T.heroClassKey.StartsWith("calamaron")
							   || T.heroClassKey.StartsWith("satanus") )
								hp += 1000000f;
						}

						score = (int)hp;
					}
					else
					{
						score = Random.Range(500, 1500);
					}
					break;
				}//end switch mode

				// override targets if needed
				if(target != null && T != target)
					score = -9999999; // discard possibility, force target



				// count
				if(score > weight)
				{
					weight = score;
					bestTarget = T;
				}

				log += string.Format("'{0}'({1})   ", T.name, score);
			}

			return bestTarget;
		} // END IA_SELECTTARGET
		public  virtual bool IA_doAttack(List<ActorInstance> allies, List<ActorInstance> enemies)
		{
			cache();

			// A dead or sub-1-HP actor ends its turn without attacking, so the turn still moves
			// on.
			if(meInstance.IsDead() || meInstance.stats.HP < 1)
			{
				if(App.verbose)
					Debug.Log("<b>No attack if dead<b>\nActorInstance:"+meInstance.name);
				meInstance.onEndTurn();
				return false;
			}

			ActorInstance t = null;
			AttackEnum song = IA_selectSkill(allies, enemies, ref t);
			HeroSkill sk = meInstance.stats.TryGetSkill((int)song);
			

			if(t == null)
			{
				// Skills that pick allies look for the most injured ally; everything else uses the
				// dummy enemy scoring.
				if(sk!=null && sk.pick == BattlePickMode.allies) // TIPOS DE ATAQUES - POSITIVOS - Ej: HEALS
					t = IA_selectEnemyTarget(allies, IAFocus.lowHP, sk);
				else //ataque normal, no es objetivo específico
					t = IA_selectEnemyTarget(enemies, IAFocus.dummy, sk);
			}
			// If no target is found, the basic attack is tried on the enemy list; t can still be
			// null after this when no enemies are valid.
			if(t == null) // Fail retry with normal attack on specified list
			{
				song = AttackEnum.Skill_0;
				sk = meInstance.stats.TryGetSkill((int)song);
				if(sk != null)
				{
					if(App.verbose)
						Debug.Log("SELECTED SKILL 0, DUE NO TARGET FOUND!!");
					t = IA_selectEnemyTarget(enemies, IAFocus.dummy, sk);
				}

			}

			if(App.verbose && t)
				Debug.LogFormat("<b>Process Attack AI ({0})</b>\nTarget: {1} using {2}", meInstance.name, t.name, song);

			return meInstance.onSelectEnemy(t, song);
		}

	}

}
