/*
 * Two-stage popup shown when a ship's slot is emptied. SetValues clears the slot, picks the
 * first-time or regular text and stores any positive hard reward. The first Close then switches to
 * a cigar view that grants and logs that reward. Only a later Close resets
 * BattleManager.shipEmptied and really closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class ShipEmptiedPopup : Popup
	{
		#region Variables
		[SerializeField]
		private	Text		m_hardReward;
		[SerializeField]
		private	Text		m_text;
		[SerializeField]
		private	Image		m_cigar;
		[SerializeField]
		private	Image		m_engineer;
		[SerializeField]
		private Transform	m_hardContainer;

		private	int			m_hardRewardAmount;
		private	bool		m_showCigarOnClose;
		private string		m_blueprintId;
		#endregion



		#region Functions
		public void		SetValues(int hardReward, int slot)
		{
			ShowEngineer();
			BehaviourSingleton<Shipyard>.Instance.ClearSlot(slot);
			NonPersistentSingleton<ShipyardUI>.Instance.ClearShip(slot);
			Ship ship = NonPersistentSingleton<ShipyardUI>.Instance.GetShip(slot);
			m_blueprintId = ship.blueprintId;
			// The shipEmptySeen counter is set to 1 at once, so the first-time text appears only
			// while it is still 0.
			if (BehaviourSingleton<Achievements>.Instance.Get("shipEmptySeen") == 0)
			{
				BehaviourSingleton<Achievements>.Instance.Set("shipEmptySeen", 1);
				m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%SHIP_EMPTY_FIRST_TIME%");
			}
			else
				m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%SHIP_EMPTY%");
			m_hardContainer.gameObject.SetActive(false);
			// A zero or negative reward skips the cigar stage, so the first Close closes the
			// popup.
			if (hardReward > 0)
			{
				m_hardRewardAmount = hardReward;
				m_showCigarOnClose = true;
			}
		}

		private void		ShowEngineer()
		{
			m_engineer.gameObject.SetActive(true);
			m_cigar.gameObject.SetActive(false);
		}

		private void		ShowCigar()
		{
			m_hardContainer.gameObject.SetActive(true);
			m_engineer.gameObject.SetActive(false);
			m_cigar.gameObject.SetActive(true);
			BehaviourSingleton<AnalyticsManager>.Instance.TrackHardGain("ShipEmptied", m_blueprintId, m_hardRewardAmount);
			// The reward reaches the balance only when the cigar view is shown, not in SetValues.
			PlayerData.hardCurrency += m_hardRewardAmount;
			m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%SHIP_EMPTY_CIGAR%");
			m_hardReward.text = TextNumberDotDivider.Convert(m_hardRewardAmount.ToString());
		}

		public override void	Close()
		{
			if (m_showCigarOnClose)
			{
				m_showCigarOnClose = false;
				ShowCigar();
			}
			else
			{
				BehaviourSingleton<BattleManager>.Instance.shipEmptied = false;
				base.Close();
			}
		}
		#endregion
	}
}
