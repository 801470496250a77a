/*
 * Two-button confirmation popup. Write-only properties set the title, message and button labels,
 * and each button runs its optional callback and then closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class YesNoPopup : Popup
	{
		#region Variables
		private Action			m_yesCallback;
		private Action			m_noCallback;
		[SerializeField]
		private Text			m_titleText;
		[SerializeField]
		private Text			m_messageText;
		[SerializeField]
		private Text			m_okButtonText;
		[SerializeField]
		private Text			m_noButtonText;
		#endregion



		#region Properties
		public string			title
		{
			set { m_titleText.text = value; }
		}
		public string			message
		{
			set { m_messageText.text = value; }
		}
		public string			okButtonText
		{
			set { m_okButtonText.text = value; }
		}
		public string			noButtonText
		{
			set { m_noButtonText.text = value; }
		}
		public Action			yesCallback
		{
			get { return m_yesCallback; }
			set { m_yesCallback = value; }
		}
		public Action			noCallback
		{
			get { return m_noCallback; }
			set { m_noCallback = value; }
		}
		#endregion



		#region Functions
		public void	OnYesButton()
		{
			// A null callback is skipped, so either button still closes the popup.
			if (m_yesCallback != null)
				m_yesCallback();
			Close();
		}

		public void OnNoButton()
		{
			if (m_noCallback != null)
				m_noCallback();
			Close();
		}
		#endregion
	}
}
