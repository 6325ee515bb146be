// Stand-in for the deltaDNA analytics SDK (DeltaDNA): the analytics service is not rebuilt here. Events are
// accepted and dropped; an engagement request gets no engagement (its callback is called with null).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
	/// <summary>The one instance of a component, made (and kept across scenes) the first time it is asked for.</summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						var go = new GameObject(typeof(T).Name);
						DontDestroyOnLoad(go);
						instance = go.AddComponent<T>();
					}
				}
				return instance;
			}
		}
	}

	public class DDNA : Singleton<DDNA>
	{
		private string userId;

		public string ClientVersion { get; set; }

		public string Platform
		{
			get { return Application.platform.ToString(); }
		}

		/// <summary>The player's analytics id, made once.</summary>
		public string UserID
		{
			get { return userId ?? (userId = Guid.NewGuid().ToString()); }
		}

		/// <summary>
		/// Always false, since nothing is ever queued or sent; the SDK reports true while an upload
		/// of recorded events is running.
		/// </summary>
		public bool IsUploading
		{
			get { return false; }
		}

		/// <summary>
		/// Ignores the key and the collect and engage addresses, so no session starts, unlike the
		/// SDK, which starts collecting events with them.
		/// </summary>
		public void StartSDK(string envKey, string collectURL, string engageURL)
		{
		}

		public void RecordEvent(GameEvent gameEvent)
		{
		}

		public void RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> callback)
		{
			callback?.Invoke(null);
		}

		public void Upload()
		{
		}
	}

	public class GameEvent
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public GameEvent(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public GameEvent AddParam(string key, object value)
		{
			parameters[key] = value;
			return this;
		}
	}

	public class Engagement
	{
		public Engagement(string decisionPoint)
		{
			DecisionPoint = decisionPoint;
		}

		public string DecisionPoint { get; private set; }
	}

	public class Product<T> where T : Product<T>
	{
		private readonly List<object> items = new List<object>();
		private readonly List<object> virtualCurrencies = new List<object>();
		private Dictionary<string, object> realCurrency;

		public T AddItem(string name, string type, long amount)
		{
			items.Add(new Dictionary<string, object> {
				{ "item", new Dictionary<string, object> { { "itemName", name }, { "itemType", type }, { "itemAmount", amount } } }
			});
			return (T)this;
		}

		public T AddVirtualCurrency(string name, string type, long amount)
		{
			virtualCurrencies.Add(new Dictionary<string, object> {
				{ "virtualCurrency", new Dictionary<string, object> { { "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } } }
			});
			return (T)this;
		}

		public T SetRealCurrency(string type, int amount)
		{
			realCurrency = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
			return (T)this;
		}

		public Dictionary<string, object> AsDictionary()
		{
			var result = new Dictionary<string, object>();
			if (realCurrency != null) result["realCurrency"] = realCurrency;
			if (virtualCurrencies.Count > 0) result["virtualCurrencies"] = virtualCurrencies;
			if (items.Count > 0) result["items"] = items;
			return result;
		}

		/// <summary>A price in the currency's minor unit (ISO 4217), e.g. 2.20 USD gives 220, 220 JPY gives 220.</summary>
		public static int ConvertCurrency(string code, decimal value)
		{
			int exponent;
			switch ((code ?? string.Empty).ToUpperInvariant())
			{
				case "BIF": case "CLP": case "DJF": case "GNF": case "ISK": case "JPY": case "KMF": case "KRW":
				case "PYG": case "RWF": case "UGX": case "UYI": case "VND": case "VUV": case "XAF": case "XOF": case "XPF":
					exponent = 0;
					break;
				case "BHD": case "IQD": case "JOD": case "KWD": case "LYD": case "OMR": case "TND":
					exponent = 3;
					break;
				default:
					exponent = 2;
					break;
			}
			return (int)decimal.Round(value * (decimal)Math.Pow(10, exponent), MidpointRounding.AwayFromZero);
		}
	}

	public class Product : Product<Product>
	{
	}
}
