using System;
using Core.Class.Market;

namespace Assets.Core.Class.Tower
{
	/// <summary>
	/// The tower shop as the server last sent it: a market (same items, defaults and titles) whose
	/// items cost tower coins unless they name another currency.
	/// </summary>
	[Serializable]
	public class TowerShopManager : MarketManager
	{
		public TowerShopManager(TowerShopManager.TowerShop towerShop) : base(WithTowerCoins(towerShop))
		{
		}

		public TowerShopManager.TowerShop getTowerShop()
		{
			return (TowerShopManager.TowerShop)getMarket();
		}

		static TowerShopManager.TowerShop WithTowerCoins(TowerShopManager.TowerShop towerShop)
		{
			if (towerShop != null && towerShop.list != null)
			{
				foreach (var it in towerShop.list)
				{
					if (string.IsNullOrEmpty(it.currency)) it.currency = "towerCoins";
				}
			}
			return towerShop;
		}

		[Serializable]
		public class TowerShop : MarketManager.Market
		{
		}
	}
}
