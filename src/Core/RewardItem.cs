using System;
using UnityEngine;
using Assets.Core.Class.SaveGame;

namespace Core
{
	/// <summary>
	/// One reward line as the server sends it: key (hero, token, crystal, cube, currency, rune...),
	/// sub (which one of that key), quantity and, for some keys, the extra data below.
	/// </summary>
	[Serializable]
	public class RewardItem
	{
		public string uid;
		public string key;
		public string sub;
		public int quantity;

		// Hero rewards
		public int tier;
		public int evolve;

		// Rune rewards
		public SavedRuneInfo runeInfo;

		// Timed rewards (XP boosters): duration in seconds
		public int time;

		public RewardItem()
		{
		}

		public RewardItem(string _uid, string _key, string _sub, int _quantity)
		{
			uid = _uid;
			key = _key;
			sub = _sub;
			quantity = _quantity;
		}

		/// <summary>
		/// Copy of this reward, the rune info included.
		/// </summary>
		public RewardItem Clone()
		{
			RewardItem copy = (RewardItem)MemberwiseClone();
			if (runeInfo != null && runeInfo.o != null)
			{
				copy.runeInfo = runeInfo.Clone();
			}
			return copy;
		}

		public Sprite getSprite()
		{
			return Util.getItemSprite(key, sub);
		}

		/// <summary>
		/// Heroes, premium cubes and special tokens open with the premium animation.
		/// </summary>
		public bool isPremium()
		{
			if (key == Constants.ITEM_HERO) { return true; }
			if (key == Constants.ITEM_CURRENCY_CUBE && sub == "XPremium") { return true; }
			if (key == Constants.ITEM_TOKEN && sub == "special") { return true; }
			return false;
		}
	}
}
