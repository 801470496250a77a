// Stands in for the app store's purchase plug-in (Unibill) under the game's Biller: prices from the game's product list; no purchase is ever paid.
using System;
using System.Collections.Generic;
using Plugins;

namespace Unibill
{
	public static class Store
	{
		private static readonly Dictionary<string, float> s_prices = new Dictionary<string, float>();

		public static string Currency { get; private set; }

		public static void Initialise(IDictionary<string, float> prices, string currency)
		{
			CallLog.Add("Unibill", "Initialise", prices, currency);
			s_prices.Clear();
			foreach (KeyValuePair<string, float> price in prices)
			{
				s_prices[price.Key] = price.Value;
			}
			Currency = currency;
		}

		public static float GetPrice(string sku)
		{
			return s_prices.TryGetValue(sku, out float price) ? price : 0f;
		}

		// Answers (sku, paid) at once; paid is always false.
		public static void Purchase(string sku, Action<string, bool> onResult)
		{
			CallLog.Add("Unibill", "Purchase", sku, "not paid");
			onResult(sku, false);
		}
	}
}
