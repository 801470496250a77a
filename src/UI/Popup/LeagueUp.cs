/*
 * Announces entry into a new league and offers a Facebook share of it.
 */
namespace UI.Popup {

	using UnityEngine;
	using UnityEngine.UI;

	public class LeagueUp : Popup {

		[SerializeField] private Image m_logo;
		[SerializeField] private Text m_leagueText;
		[SerializeField] private Animator m_animator;
		[SerializeField] private Button m_shareButton;

		private PlayerData.LeagueData m_league;

		public LeagueUp() {
		}

		/// <summary>
		/// A null logo keeps the current sprite. The share button is hidden when the player is not
		/// logged in to Facebook. data is stored for ShareInFB, so this must be called first.
		/// </summary>
		public void EnterLeague(string league, Sprite logo, PlayerData.LeagueData data) {
			if (logo != null) {
				m_logo.sprite = logo;
			}
			m_leagueText.text = league;
			m_league = data;

			if ( !Facebook.Unity.FB.IsLoggedIn )
				m_shareButton.gameObject.SetActive(false);

		}

		/// <summary>
		/// Shares the league's image URL and name, then hides the button so the share cannot be
		/// repeated from this popup. The league name is passed as the caption to analytics.
		/// </summary>
		public void ShareInFB() {
			string link = m_league.shareImageUrl;
			string message = "I have entered " + m_league.name;
			string caption = m_league.name;
			
			BehaviourSingleton<ServerManager>.Instance.ShareInFacebook(message, link, caption);

			m_shareButton.gameObject.SetActive(false);

			BehaviourSingleton<AnalyticsManager>.Instance.TrackFacebookShare(caption);
		}
	}
}
