/*
 * Scrolls the credits text on its own and closes the popup at the end, unless StopScrolling halts
 * it.
 */
namespace UI.Popup {

	using UnityEngine;
	using UnityEngine.UI;

	public class Credits : Popup {

		[SerializeField] private ScrollRect				m_scrollRect;
		[SerializeField] private Text					m_text;

		bool	m_scrolling = true;
		float	m_scrollPos = 1.5f;
		[SerializeField] float	m_scrollTime = 2f;

		void Update(){
			if( m_scrolling ) {

				if( m_scrollPos > -1 ) {
					// The position falls by 1/m_scrollTime per second. With a time of 2 it starts
					// at 2 from StartRolling, falls 0.5 per second, and closes after about 6
					// seconds.
					m_scrollPos -= Time.deltaTime / m_scrollTime;
					m_scrollRect.normalizedPosition = new Vector2( 0, m_scrollPos );
				} else {
					Close();
				}
			}
		}

		public void StopScrolling(){
			m_scrolling = false;
		}

		internal void StartRolling()
		{
			m_text.text = Resources.Load<TextAsset>("credits").text;
			m_scrollPos = 2f;
			m_scrolling = true;
		}
	}
}
