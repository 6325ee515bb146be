using Core;
using Core.Class.Heroes;
using UnityEngine;

namespace BattleManager
{
	/// <summary>
	/// A buff or nerf on an actor: which effect, its strength (a percentage, or the HP left in a
	/// brand shield), the turns it still lasts, who cast it and the turn it was added in.
	/// </summary>
	public class ActorEffect
	{
		public HeroEffectID id;
		public float power;
		public int turns;
		public ActorInstance actorSource;
		public int turnID;

		/// <summary>
		/// An empty effect of this id, with no power and no turns, to sum others into.
		/// </summary>
		public ActorEffect(HeroEffectID _id)
		{
			id = _id;
			power = 0f;
			turns = 0;
			actorSource = null;
			turnID = -1;
		}

		/// <summary>
		/// The power is the effect's default value from the effects list.
		/// </summary>
		public ActorEffect(HeroEffectID _id, int _turns, ActorInstance _source = null)
		{
			id = _id;
			turns = _turns;
			actorSource = _source;
			turnID = -1;

			HeroEffectDef definition = getDefinition();
			power = (definition != null) ? definition.GetValue() : 0f;
		}

		public bool IsBuff()
		{
			HeroEffectDef definition = getDefinition();
			return definition != null && definition.IsBuff();
		}

		public bool IsAcumulable()
		{
			return HeroEffectsList.IsAcumulable(id);
		}

		public void copyFrom(ActorEffect e)
		{
			id = e.id;
			power = e.power;
			turns = e.turns;
			actorSource = e.actorSource;
			turnID = e.turnID;
		}

		/// <summary>
		/// Uses up one turn of the effect and returns false once it has none left. An effect added
		/// during the given turn keeps its turns, so it lasts until the owner's next turn ends; a
		/// turn id of -1 always uses one up.
		/// </summary>
		public bool consumeTurn(ActorInstance owner, int currentTurnID)
		{
			if(currentTurnID != -1 && currentTurnID == turnID)
			{
				return true;
			}

			turns--;
			if(App.verbose)
			{
				Debug.LogFormat("<b>[Effect] {0} - {1}</b>\nTurns left {2}", id, owner != null ? owner.name : "?", turns);
			}
			return turns > 0;
		}

		HeroEffectDef getDefinition()
		{
			HeroEffectsList list = App.getEffectsList();
			if(list == null)
			{
				return null;
			}
			return list[id];
		}
	}
}
