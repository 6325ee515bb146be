using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Core.Class.SaveGame;
using Core.Class.Heroes;

namespace Core.Class.SaveGame
{
	/// <summary>
	/// A hero the player owns, as the save game and the server keep it (keyed by hero UID).
	/// </summary>
	[Serializable]
	public class SavedHeroInfo
	{
		public string key;
		public int level;
		public int xp;
		public int tier;
		public int evolve;
		public int locked;                  // 1 = locked by the player
		public int training;                // Training start time (s), 0 when not training
		public int[] skills;
		public SavedRuneInfo[] runes;
		public Dictionary<string, int> artefacts;   // Arena defenders: artefact levels

		public Sprite getIcon()
		{
			HeroDefinition def = App.getHeroList()[key];
			if (def == null)
			{
				return Resources.Load<Sprite>("Icons/missing.icon");
			}
			return def.getIcon(Constants.ICON, evolve);
		}
	}
}
