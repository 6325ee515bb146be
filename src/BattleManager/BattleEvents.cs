using System.Collections.Generic;
using Core;
using Core.Class.Heroes;
using Core.Class.Level;
using BattleManager.UI;
using UnityEngine;

namespace BattleManager
{
	/// <summary>
	/// Hooks that a level component (online, tower, Atlantis, Cosmus, Calamaron...) gives the
	/// BattleManager on the same object. Each base body is the plain battle: it changes nothing and
	/// lets the battle go on, so a level overrides only what it alters.
	/// </summary>
	public class BattleEvents : MonoBehaviour
	{
		public virtual void Awake()
		{
		}

		/// <summary>
		/// Called once when the battle starts its initial setup, before caching and hero spawn.
		/// </summary>
		public virtual void Init()
		{
		}

		/// <summary>
		/// True makes BattleManager build the scene heroes in debug mode when the level has no
		/// hero data.
		/// </summary>
		public virtual bool GetHeroDebugMode()
		{
			return false;
		}

		/// <summary>
		/// False keeps the scene's extra hero instances that BattleManager would hide otherwise.
		/// </summary>
		public virtual bool OnShouldHideExtraPlayers()
		{
			return true;
		}

		public virtual void OnInitialSetup(BattleManager bm)
		{
		}

		/// <summary>
		/// The wave data may be changed or replaced before its enemies spawn.
		/// </summary>
		public virtual void OnGetBattleData(BattleManager bm, int battleID, ref BattleData bd)
		{
		}

		/// <summary>
		/// An actor whose stats are left with no HP here is not spawned.
		/// </summary>
		public virtual void OnBeforeActorSpawn(ref ActorInstance instance)
		{
		}

		public virtual void OnAfterActorSpawn(ref ActorInstance instance)
		{
		}

		/// <summary>
		/// False leaves the instance out of the turn order.
		/// </summary>
		public virtual bool IsInstanceValidForTurn(ActorInstance instance)
		{
			return true;
		}

		public virtual void OnStartActorTurn(ActorInstance instance)
		{
		}

		public virtual void OnBeginActorTurn(ActorInstance instance)
		{
		}

		/// <summary>
		/// False tells BattleManager that the level starts the next turn itself.
		/// </summary>
		public virtual bool OnEndActorTurn(ActorInstance instance)
		{
			return true;
		}

		public virtual void OnBeforeActorDoDamage(ref HeroHit hit)
		{
		}

		/// <summary>
		/// False refuses the chosen target.
		/// </summary>
		public virtual bool OnSelectEnemy(ActorInstance instance, ActorInstance target, AttackEnum skillID)
		{
			return true;
		}

		public virtual void OnShowBattleButtons(List<BattleButton> buttons)
		{
		}

		public virtual void OnShowBattleButtonsTips()
		{
		}

		/// <summary>
		/// False refuses the chosen skill button.
		/// </summary>
		public virtual bool OnSelectBattleButton(ActorInstance instance, AttackEnum skillID)
		{
			return true;
		}

		/// <summary>
		/// False keeps BattleManager from finishing the battle (the level goes on by itself, e.g.
		/// with another wave).
		/// </summary>
		public virtual bool OnBattleFinished(TeamEnum winnerTeam)
		{
			return true;
		}

		public virtual void OnAllyDead()
		{
		}

		public virtual void OnEnemyDead()
		{
		}

		public virtual void OnBeforeAction(string v, GameObject sender)
		{
		}

		/// <summary>
		/// False keeps the configuration window closed on the back key.
		/// </summary>
		public virtual bool OnAskOpenConfig()
		{
			return true;
		}

		public virtual string OnBeforeOpenPrizes(string prizesJSON)
		{
			return prizesJSON;
		}

		public virtual void OnSkipAnim()
		{
		}

		public virtual void OnOpenNPC(bool start, bool win = true)
		{
		}

		public virtual void OnCloseNPC()
		{
		}
	}
}
