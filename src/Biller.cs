using System.Collections.Generic;
using UnityEngine;

// The game's in-app purchases over the store: prices from Settings.iap_prices; a paid purchase is validated by the server.
public class Biller : BehaviourSingleton<Biller>
{
	[SerializeField]
	private string m_currency = "USD";

	private Dictionary<string, float> m_prices;

	public void BuyItem(string sku)
	{
		InitialiseStore();
		Unibill.Store.Purchase(sku, OnPurchase);
	}

	public float GetLocalizedPrice(string sku)
	{
		InitialiseStore();
		return Unibill.Store.GetPrice(sku);
	}

	public string GetLocalizedCurrency(string sku)
	{
		InitialiseStore();
		return Unibill.Store.Currency;
	}

	// Again whenever the server's config has brought a new price list.
	private void InitialiseStore()
	{
		if (m_prices != BehaviourSingleton<Settings>.Instance.iap_prices)
		{
			m_prices = BehaviourSingleton<Settings>.Instance.iap_prices;
			Unibill.Store.Initialise(m_prices, m_currency);
		}
	}

	private void OnPurchase(string sku, bool paid)
	{
		if (paid)
		{
			BehaviourSingleton<ServerManager>.Instance.PurchaseBundle(sku);
		}
		else
		{
			// The store's own refusal (or the player's cancel), which the store has shown: nothing more to tell.
			EventManager.Send(new ServerManager.BundlePurchaseEvent { success = false, bundle = sku, playerCancel = true });
		}
	}
}
