/*
 * Collects the spawn slot transforms under one origin, splitting its children into enemy and hero
 * arrays by their name prefix, and returns a slot by index.
 */
using UnityEngine;

namespace BattleManager
{

	public class BattleSpawnNodes
	{
		//-------------------------------------
		//-- VARIABLES
		public int id;
		public Transform[] mEnemySlots;
		public Transform[] mHeroSlots;

		//-------------------------------------
		//-- CORE
		public BattleSpawnNodes (int _id, Transform _origin)
		{
			id = _id;
			mEnemySlots = Core.Util.findChildArray (_origin, "enemy-");
			mHeroSlots = Core.Util.findChildArray (_origin, "hero-");
		}

		//-------------------------------------
		//-- METHODS
		public Transform getHeroSlot (int id)
		{
			// An index outside the array returns null rather than throwing, so callers must check
			// the result.
			if (id < 0 || id >= mHeroSlots.Length) {
				return null;
			}
			return mHeroSlots [id];
		}

		public Transform getEnemySlot (int id)
		{
			if (id < 0 || id >= mEnemySlots.Length) {
				return null;
			}
			return mEnemySlots [id];
		}

	}
}
