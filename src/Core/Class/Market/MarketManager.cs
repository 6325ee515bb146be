/*
 * Keeps the shop's current market and prepares its items for display: Load fills a missing
 * currency with gold and a zero quantity with one, then builds each item's title from translations
 * chosen by its key. UpdateTS copies only a positive next-update timestamp.
 */
using System;
using System.Collections.Generic;

namespace Core.Class.Market
{
	[Serializable]
	public class MarketManager
	{
		MarketManager.Market _market;

		public MarketManager(MarketManager.Market market)
		{
			if (market != null)
			{
				Load(market);
			}
		}

		public MarketManager.Market getMarket()
		{
			return _market;
		}

		public bool Load(MarketManager.Market market)
		{
			if (market == null) return false;
			_market = market;

			if (_market.list != null)
			{
				foreach (var it in _market.list)
				{
					if (string.IsNullOrEmpty(it.currency)) it.currency = "gold";
					if (it.quantity == 0) it.quantity = 1;

					switch (it.key)
					{
						// Tokens join the translated key with the translation of the sub's part
						// before its first dot; keys not listed here keep the title they came
						// with.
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

		public void UpdateTS(MarketManager.Market market)
		{
			if (market == null) return;
			if (market.nextUpdateTS < 1) return;
			if (_market == null) _market = new Core.Class.Market.MarketManager.Market();
			_market.nextUpdateTS = market.nextUpdateTS;
		}

		[Serializable]
		public class Market
		{
			public int nextUpdateTS;
			public List<Shop.Shop.ShopItem> list;
			public bool renewed;
		}
	}
}
