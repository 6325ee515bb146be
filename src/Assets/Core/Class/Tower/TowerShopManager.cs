using System;
using System.Collections.Generic;
using Core;
using Core.Class.Shop;

namespace Assets.Core.Class.Tower
{
	/// <summary>
	/// The tower shop as the server last sent it: the items on sale for tower coins and the time
	/// of the next renewal.
	/// </summary>
	[Serializable]
	public class TowerShopManager
	{
		TowerShopManager.TowerShop _towerShop;

		public TowerShopManager(TowerShopManager.TowerShop towerShop)
		{
			if (towerShop != null)
			{
				Load(towerShop);
			}
		}

		public TowerShopManager.TowerShop getTowerShop()
		{
			return _towerShop;
		}

		/// <summary>
		/// Fills in defaults on the stored items themselves: empty currency becomes tower coins and a
		/// quantity of 0 becomes 1; titles are translated from the item key as in the market.
		/// </summary>
		bool Load(TowerShopManager.TowerShop towerShop)
		{
			_towerShop = towerShop;

			if (_towerShop.list != null)
			{
				foreach (var it in _towerShop.list)
				{
					if (string.IsNullOrEmpty(it.currency)) it.currency = "towerCoins";
					if (it.quantity == 0) it.quantity = 1;

					switch (it.key)
					{
						case "token": it.title = App.T(it.key) + " - " + App.T(it.sub.Split('.')[0]); break;
						case "hero": it.title = App.T(it.key); break;
						case "crystal":
						case "cube":
						case "currency": it.title = App.T(it.sub); break;
						case "rune": it.title = App.T("nanochip"); break;
					}
				}
			}

			return true;
		}

		[Serializable]
		public class TowerShop
		{
			public int nextUpdateTS;
			public List<Shop.ShopItem> list;
			public bool renewed;
		}
	}
}
