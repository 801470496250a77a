/*
 * Trade confirmation popup. The reward setter shows the amount rounded down, and Yes shows a new
 * ship-cleared popup, asks ShipyardUI to trade the ship and closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class TradeShipPopup : Popup
	{
		#region Variables
		[SerializeField]
		private	Text	m_hardReward;
		[SerializeField]
		private	Popup	m_shipClearedPopup;
		public float	rewardAmount
		{
			set
			{
				m_hardReward.text = Mathf.FloorToInt(value).ToString();
			}
		}
		#endregion



		#region Functions
		public void		Yes()
		{
			BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(Instantiate(m_shipClearedPopup), false);
			NonPersistentSingleton<ShipyardUI>.Instance.TradeShip();
			Close();
		}
		#endregion
	}
}
