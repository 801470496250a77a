/*
 * Shop screen that pairs its ShopButton children with bundle ids in list order and handles a
 * purchase round trip. BuyPackage listens for the purchase event, shows a load popup and asks
 * Biller to buy. OnBundlePurchased hides the load popup. On success it shows the hard-currency
 * gain, updates balances and reports revenue and gain to analytics. On failure it shows a notice
 * unless the player cancelled. A static flag tells other code whether the shop is open.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class ShopPopup : Popup
	{
		#region Variables
		[System.Serializable]
		public class BundlePicPair
		{
			[SerializeField]
			public string	bundle;
			[SerializeField]
			public	Sprite	picture;
		}
		[SerializeField]
		private	List<BundlePicPair>	m_bundlePicPair;
		[SerializeField]
		private	ScrollRect	m_scrollRect;
		[SerializeField]
		private	HardCurrencyGainPopup	m_hardGainPopup;

		public static bool		shopOpen = false;
		private string			m_bundleId;
		#endregion



		#region MonoBehaviour functions
		private void		Start()
		{
			shopOpen = true;
			// On opening, the list scrolls to its left end over 0.7 seconds.
			HOTween.To(m_scrollRect, 0.7f, "horizontalNormalizedPosition", 0f);
			ShopButton[] buttons = GetComponentsInChildren<ShopButton>();
			// Initialize all buttons with their bundles
			int count = Mathf.Min(buttons.Length, m_bundlePicPair.Count);
			for (int i = 0; i < count; i++)
				buttons[i].Init(m_bundlePicPair[i].bundle, this);
		}
		#endregion



		#region Functions
		public void		BuyPackage(string id)
		{
			// The handler detaches itself on the first purchase event, whether it succeeded or
			// failed.
			EventManager.Attach<ServerManager.BundlePurchaseEvent>(OnBundlePurchased);
			BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
			BehaviourSingleton<Biller>.Instance.BuyItem(id);
			m_bundleId = id;
		}

		private void	OnBundlePurchased(ServerManager.BundlePurchaseEvent e)
		{
			EventManager.Detach<ServerManager.BundlePurchaseEvent>(OnBundlePurchased);
			BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
			if (e.success == true)
			{
				// This is read before hardCurrency is overwritten below, so it holds the amount
				// gained.
				var hardGain = e.newHardValue - PlayerData.hardCurrency;
				HardCurrencyGainPopup popup = Instantiate(m_hardGainPopup);
				popup.amount = hardGain;
				popup.icon = this.GetBundleIcon(e.bundle);
				BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(popup, false);
				PlayerData.softCurrency = e.newSoftValue;
				PlayerData.hardCurrency = e.newHardValue;
				float price = BehaviourSingleton<Biller>.Instance.GetLocalizedPrice(e.bundle);
				string currency = BehaviourSingleton<Biller>.Instance.GetLocalizedCurrency(e.bundle);
				BehaviourSingleton<AnalyticsManager>.Instance.TrackRevenue(e.bundle, price, currency, e.bundle);
				BehaviourSingleton<AnalyticsManager>.Instance.TrackHardGain("shop", m_bundleId, hardGain);
				BehaviourSingleton<AnalyticsManager>.Instance.TrackBundlePurchase(m_bundleId);
			}
			else
			{
				if (e.playerCancel == false)
					BehaviourSingleton<PopupManager>.Instance.ShowOkPopup("%NOTICE%", "%THANK_PURCHASE%", "OK", null);
			}
		}

		private Sprite	GetBundleIcon(string bundleId)
		{
			for (int i = 0; i < m_bundlePicPair.Count; ++i)
				if (m_bundlePicPair[i].bundle == bundleId)
					return m_bundlePicPair[i].picture;
			// Returns null when no pair matches, and the first matching pair wins.
			return null;
		}
		
		public override void	Close()
		{
			shopOpen = false;
			BehaviourSingleton<PopupManager>.Instance.ShopClosed();
			base.Close();
		}
		#endregion
	}
}
