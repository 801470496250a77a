/*
 * Handles the landing screen. Awake hides the shipyard, loading circle and tap prompt. A guest
 * login, or a Facebook login that succeeds, goes through LetsStartGame. That method marks the
 * intro as shown, closes the doors, reactivates the shipyard and continues the server login. A
 * failed Facebook login shows an error popup instead.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using UI.Popup;
using Utils.Localization;

public class IntroAnimator : MonoBehaviour
{
	[SerializeField]
	private Animator m_tapToContinue;
	[SerializeField]
	private GameObject m_loadingCircle;

	private Shipyard m_shipyard;
	private List<string> m_texts = new List<string>();

	private void Awake()
	{
		m_shipyard = BehaviourSingleton<Shipyard>.Instance;
		m_shipyard.gameObject.SetActive(false);
		m_loadingCircle.SetActive(false);
		m_tapToContinue.gameObject.SetActive(false);
	}

	public void LoginFB()
	{
		PopupManager.Instance.ShowLoadPopup();
		// Subscribing before the request ensures the result is caught; OnFBLogin detaches and
		// hides the load popup on both outcomes.
		EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
		ServerManager.Instance.FacebookLogin();
	}

	private void OnFBLogin(ServerManager.FBLoginEvent e)
	{
		EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);

		PopupManager.Instance.HideLoadPopup();
		if (e.success)
		{
			AnalyticsManager.Instance.TrackFacebookLogin("LandingScreen");
			LetsStartGame();
		}
		else
		{
			PopupManager.Instance.ShowOkPopup("%LOGIN_FAILED%", "%LOGIN_FAILED_MESSAGE%", "%OK%", null);
		}
	}

	public void LoginGuest()
	{
		PlayerPrefs.SetString("NewShip", string.Empty);
		LetsStartGame();
	}

	private void LetsStartGame()
	{
		Achievements.Instance.Set("IntroShown", 1);
		Doors.Instance.Close();
		m_shipyard.gameObject.SetActive(true);
		ServerManager.Instance.ContinueLogin();
	}
}
