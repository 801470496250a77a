/*
 * A popup with a title, a message and one button. Pressing the button runs the optional callback
 * and then closes the popup.
 */
namespace UI.Popup {

	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class GenericPopup : Popup {

		private Action	m_callback;
		public string title {
			get { return m_titleText.text; }
			set { m_titleText.text = value; }
		}

		public string message {
			set { m_messageText.text = value; }
		}

		public string buttonText {
			set { m_buttonText.text = value; }
		}
		
		public Action callback {
			get { return m_callback; }
			set { m_callback = value; }
		}
		
		[SerializeField] 
		private Text m_titleText;

		[SerializeField] 
		private Text m_messageText;

		[SerializeField] 
		private Text m_buttonText;

		/// <summary>
		/// The callback runs before Close. With a null callback, the button only closes the popup.
		/// </summary>
		public void OnButton() {
			if ( m_callback != null ) {
				m_callback();
			}
			Close();
		}
	}
}
