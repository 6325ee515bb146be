using System;
using System.Collections.Generic;
using Assets.Core.Class.SaveGame;

namespace Core.Class.Shop
{
	/// <summary>
	/// The shop definition (not the player's shop): the real-money products and the essentials
	/// sold for gems. Market and tower shop items share ShopItem.
	/// </summary>
	[Serializable]
	public class Shop
	{
		[Serializable]
		public class Data
		{
			public List<ShopItem> IAP;
			public List<ShopItem> gems;
		}

		[Serializable]
		public class Limits
		{
			public int count;	// purchases allowed
			public int time;	// every this many days
		}

		[Serializable]
		public class ShopItem
		{
			public string uid;
			public string key;
			public string sub;
			public int tier;
			public int quantity;
			public string title;
			public UI_Text subtitle;
			public string icon;
			public string currency;
			public int cost;
			public bool hidden;
			public bool pack;
			public UI_Text packtitle;
			public List<string> openEvents;
			public Limits limits;
			public SavedRuneInfo runeInfo;
			public bool purchased;

			// Filled by the store once its products arrive (IAP.OnInitialized).
			[NonSerialized] public bool initialized;
			[NonSerialized] public string costString;
			[NonSerialized] public decimal costIAP;

			/// <summary>
			/// Turns the item into a locked market slot. lockIndex counts from the first slot past
			/// marketBaseSlots, the same number the save keeps as extra market slots.
			/// </summary>
			public void SetLock(int lockIndex)
			{
				uid = "marketSlot-" + lockIndex;
				key = "lock";
				sub = string.Empty;
				title = App.T("marketSlot");
				quantity = 0;
				currency = "gems";
				cost = App.getGameConfigData().gameData.marketSlotCostScale * (lockIndex + 1);
				purchased = false;
			}
		}

		private Data _data;
		public string md5;

		public Shop()
		{
			md5 = "0";
		}

		/// <summary>
		/// Returns false when the bundled file cannot be read. The previous data, if any, is kept.
		/// </summary>
		public bool LoadFromFile(string filename)
		{
			string result = Util.LoadBundledText(filename);
			if (result == null)
			{
				return false;
			}
			return Load(result, null);
		}

		public bool Load(string json, string _md5)
		{
			try
			{
				_data = Util.JSON_Deserialize<Data>(json);
				md5 = Util.CalculateHASH(_md5, json);
				return true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("<b><color=red>Corrupted File: Shop</color></b>\n" + e.ToString());
				return false;
			}
		}

		public Data getData()
		{
			return _data;
		}

		/// <summary>
		/// The real-money item for a store product id, given with or without the store header.
		/// </summary>
		public ShopItem getIAPItem(string uid)
		{
			if (_data == null || _data.IAP == null || string.IsNullOrEmpty(uid))
			{
				return null;
			}
			foreach (ShopItem item in _data.IAP)
			{
				if (item == null || item.uid == null)
				{
					continue;
				}
				if (item.uid.CompareTo(uid) == 0 || Constants.Add_IAP_Header(item.uid).CompareTo(uid) == 0)
				{
					return item;
				}
			}
			return null;
		}
	}
}
