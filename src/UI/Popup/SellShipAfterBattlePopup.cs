/*
 * Offers to sell the ship in BattleManager's sellable slot for a hard-currency reward. SellShip
 * subscribes to the sale event, sends the request and logs the choice. OnShipSold then logs the
 * currency gain, updates both balances, clears the ship from the shipyard UI and closes. OnError
 * only unsubscribes and closes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class SellShipAfterBattlePopup : Popup
	{
		#region Variables
		[SerializeField]
		private	Text	m_hardReward;
		[SerializeField]
		private	Text	m_text;

		private	string	m_blueprintName;
		private	int		m_hardCount;
		#endregion



		#region Functions
		public void		SetValues(int hardReward, string shipName, string blueprintName)
		{
			m_hardReward.text = hardReward.ToString();
			m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%SELL_MODULES_A%") + " " + shipName + " " + BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%SELL_MODULES_B%");
			m_hardCount = hardReward;
			m_blueprintName = blueprintName;
		}

		public void		SellShip()
		{
			// The listener is attached before sending, so the event is handled even if it is
			// raised during the SellShip call. Close and OnError detach it again.
			EventManager.Attach<ServerManager.ShipSellEvent>(OnShipSold);
			BehaviourSingleton<ServerManager>.Instance.SellShip(BehaviourSingleton<BattleManager>.Instance.canSellSlot, OnError);
			BehaviourSingleton<AnalyticsManager>.Instance.TrackCigarDude(1, m_hardCount, m_blueprintName);
		}

		private void	OnError(string result)
		{
			EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
			Close();
		}

		private void	OnShipSold(ServerManager.ShipSellEvent e)
		{
			Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(BehaviourSingleton<Shipyard>.Instance.GetMainShipData(BehaviourSingleton<BattleManager>.Instance.canSellSlot));
			DebugWrapper.Log("selling " + (string)data["blueprint"]);
			// The gain is computed before hardCurrency is overwritten below. For example, a new
			// value of 120 against 100 held logs a gain of 20.
			BehaviourSingleton<AnalyticsManager>.Instance.TrackHardGain("SellShip", (string)data["blueprint"], e.newHardValue - PlayerData.hardCurrency);
			PlayerData.softCurrency = e.newSoftValue;
			PlayerData.hardCurrency = e.newHardValue;
			NonPersistentSingleton<ShipyardUI>.Instance.ClearShip(BehaviourSingleton<BattleManager>.Instance.canSellSlot);
			Close();
		}

		public override void	Close()
		{
			EventManager.Detach<ServerManager.ShipSellEvent>(OnShipSold);
			// Every way of closing, including DontSell and errors, resets canSellLastShip.
			BehaviourSingleton<BattleManager>.Instance.canSellLastShip = false;
			base.Close();
		}

		public void		DontSell()
		{
			BehaviourSingleton<AnalyticsManager>.Instance.TrackCigarDude(0, m_hardCount, m_blueprintName);
			Close();
		}
		#endregion
	}
}
