/*
 * Popup that closes itself once m_timer, counted down each frame, drops below zero. Show only
 * activates it.
 */
using UnityEngine;

namespace UI.Popup
{
	public class TimeoutPopup : Popup
	{
		#region Variables
		[SerializeField]
		protected float	m_timer;
		#endregion



		public void	Show()
		{
			gameObject.SetActive(true);
		}

		#region MonoBehaviour functions
		private void	Update()
		{
			m_timer -= Time.deltaTime;
			if (m_timer < 0f)
				Close();
		}
		#endregion
	}
}
