/*
 * Summary popup for retention battles that shows wins, losses and soft currency through write-only
 * properties. ShowDetails replaces it with a RetentionDetailPopup. m_clear keeps Close from
 * clearing ServerManager's battle list in that case, because the detail popup reads that list and
 * clears it itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class RetentionPopup : Popup
	{
		#region Variables
		[SerializeField]
		private	RetentionDetailPopup	m_retentionDetailPopupPrefab;
		[SerializeField]
		private	Text		m_softGainText;
		[SerializeField]
		private	Text		m_summaryWins;
		[SerializeField]
		private	Text		m_summaryLosses;

		public int		wins
		{
			set { m_summaryWins.text = value.ToString(); }
		}
		public int		losses
		{
			set { m_summaryLosses.text = value.ToString(); }
		}
		public long		softCount
		{
			set { m_softGainText.text = value.ToString(); }
		}
		private bool	m_clear = true;
		#endregion



		#region Functions
		public void		ShowDetails()
		{
			m_clear = false;
			Close();
			RetentionDetailPopup popup = Instantiate(m_retentionDetailPopupPrefab);
			BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(popup, false);
		}

		public override void	Close()
		{
			base.Close();
			if (m_clear)
				BehaviourSingleton<ServerManager>.Instance.retentionBattles.Clear();
		}
		#endregion
	}
}
