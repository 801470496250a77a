using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	// The shipyard's panel listing why the ship cannot be saved.
	public class BuildHelper : NonPersistentSingleton<BuildHelper>
	{
		[SerializeField]
		private GameObject m_panel;
		[SerializeField]
		private Text m_text;

		public void Show(string message)
		{
			m_text.text = message;
			m_panel.SetActive(true);
		}

		// Button hook of the panel.
		public void Hide()
		{
			m_panel.SetActive(false);
		}
	}
}
