/*
 * Drives the main menu screen. It switches between mutually exclusive panels (shipyard, tech tree,
 * social, free-for-all, profile, options) and keeps the bar's button icons in step with the panel
 * that is shown. Each panel-switching GoTo method first calls DisableAll, which hides every panel
 * and resets the icons to inactive, then shows one panel and marks its button active. Start picks
 * the platform leaderboard icons, opens the shipyard, applies first-time-flow button locks, and
 * may show a retention summary and a one-time rate prompt. Update and OnApplicationPause handle
 * the back key and logging in again after a resume.
 */
namespace UI {
	using UnityEngine;
	using UnityEngine.UI;

	using Holoville.HOTween;

	using UI.Popup;

	public class PlayerMenu : NonPersistentSingleton<PlayerMenu> {

		/**
	 * Main body
	 */
		[SerializeField] private GameObject m_techTree;
		[SerializeField] private GameObject m_social;
		[SerializeField] private GameObject m_leaderboards;
		[SerializeField] private GameObject m_profile;
		[SerializeField] private GameObject m_options;
		[SerializeField] private GameObject m_menuBar;
		[SerializeField] private GameObject m_ffa;
		/// <summary>
		/// While this panel is active, the Escape key does nothing in Update.
		/// </summary>
		[SerializeField] private GameObject m_ffaBattle;

        [SerializeField] private ShipyardUI m_shipyard;

		[SerializeField] private RectTransform m_mainBarTransform;

		[SerializeField] private RetentionPopup m_retentionPopupPrefab;

		/**
	 * Main bar buttons
	 */
		[SerializeField] private Button m_profileButton;
		[SerializeField] private Button m_shipyardButton;
		[SerializeField] private Button m_socialButton;
		[SerializeField] private Button m_leaderboardButton;
		[SerializeField] private Button m_teachTreeButton;
		[SerializeField] private Button m_optionsButton;
		[SerializeField] private Button m_techTreeButton;
		[SerializeField] private Button m_ffaButton;

		/**
	 * Active icons
	 */
		[SerializeField] private Sprite m_profileActive;
		[SerializeField] private Sprite m_profileInactive;
		[SerializeField] private Sprite m_shipyardActive;
		[SerializeField] private Sprite m_shipyardInactive;
		[SerializeField] private Sprite m_socialActive;
		[SerializeField] private Sprite m_socialInactive;
		[SerializeField] private Sprite m_leaderboardActive;
		[SerializeField] private Sprite m_leaderboardInactive;

		/// <summary>
		/// These are platform-specific leaderboard icons. Start copies one pair into
		/// m_leaderboardActive and m_leaderboardInactive and overwrites whatever the inspector
		/// assigned to those two fields.
		/// </summary>
		[SerializeField] private Sprite googlePlayLeaderboardActive;
		[SerializeField] private Sprite googlePlayLeaderboardInActive;
		[SerializeField] private Sprite gameCenterLeaderboardActive;
		[SerializeField] private Sprite gameCenterLeaderboardInActive;

		[SerializeField] private Sprite m_techTreeActive;
		[SerializeField] private Sprite m_techTreeInactive;
		[SerializeField] private Sprite m_optionsActive;
		[SerializeField] private Sprite m_optionsInactive;
		[SerializeField] private Sprite m_ffaActive;
		[SerializeField] private Sprite m_ffaInactive;

		/**
	 * Locales
	 */
		[SerializeField] private PlayerMenuLocales locales;

		/**
		 * Rate us location
		 */
		[SerializeField] private string googlePlayRateURL = string.Empty;
		[SerializeField] private string appStoreRateURL = string.Empty;

		private void Start() {

			// This runs before GoToShipyard because DisableAll gives the leaderboard button
			// m_leaderboardInactive. Any platform other than iPhone uses the Google Play pair.
			switch( Application.platform ) {
			case RuntimePlatform.Android:
				m_leaderboardActive = googlePlayLeaderboardActive;
				m_leaderboardInactive = googlePlayLeaderboardInActive;
				break;
			case RuntimePlatform.IPhonePlayer:
				m_leaderboardActive = gameCenterLeaderboardActive;
				m_leaderboardInactive = gameCenterLeaderboardInActive;
				break;
			default:
				m_leaderboardActive = googlePlayLeaderboardActive;
				m_leaderboardInactive = googlePlayLeaderboardInActive;
				break;
			}

			GoToShipyard();
			SetupButtons();

			// Totals the retention battles held by ServerManager. For example, results true, true
			// and false with money 100, 50 and 0 give 2 wins, 1 loss and a softCount of 150.
			int retentionWins = 0;
			int retentionLosses = 0;
			long retentionReward = 0;
			long retentionXP = 0;
			foreach( RetentionBattleData battle in BehaviourSingleton<ServerManager>.Instance.retentionBattles ) {
				if( battle.result ) {
					retentionWins++;
				} else {
					retentionLosses++;
				}
				retentionReward += battle.rewardMoney;
				retentionXP += battle.rewardXP;
			}

			// The popup is created only when at least one retention battle exists.
			if( retentionWins > 0 || retentionLosses > 0 ) {
				var retentionPopup = Instantiate( m_retentionPopupPrefab );
				retentionPopup.wins = retentionWins;
				retentionPopup.losses = retentionLosses;
				retentionPopup.softCount = retentionReward;
				BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup( retentionPopup, false );
			}

			if(PlayerData.playerLevel >= 9){
				// The key is written before the prompt is shown, so the prompt appears at most
				// once while the PlayerPrefs key exists, whichever button the player picks.
				// OpenRateURL is passed as the accept callback.
				if( !PlayerPrefs.HasKey( "RatePopupSeen" ) ) {
					PlayerPrefs.SetInt( "RatePopupSeen", 1 );
					BehaviourSingleton<PopupManager>.Instance.ShowRateGamePopup( BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert( locales.rateTitleId ),
						BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert( locales.rateMessageId ),
						BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert( locales.rateOkId ),
						BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert( locales.rateNoId ),
						OpenRateURL );
				}
			}
		}

		/// <summary>
		/// Opens the store page for the current platform. On platforms other than Android and
		/// iPhone, or when the field for the platform is empty, nothing is opened.
		/// </summary>
		public void OpenRateURL(){
			var platformRateURL = string.Empty;
			switch( Application.platform ) {
			case RuntimePlatform.Android:
				platformRateURL = googlePlayRateURL;
				break;
			case RuntimePlatform.IPhonePlayer:
				platformRateURL = appStoreRateURL;
				break;
			}
			if (!string.IsNullOrEmpty (platformRateURL))
				Application.OpenURL(platformRateURL);
		}

        void Update()
        {
			// Counts the shared free-for-all timer down by the frame time on every frame,
			// whichever panel is shown.
			PlayerData.FFATimer -= Time.deltaTime;

            if (Input.GetKeyDown(KeyCode.Escape))
			{
			    // Escape returns to the shipyard only when the shipyard is not already showing, no
			    // loading popup is up and the free-for-all battle panel is inactive. Closable
			    // popups are closed before the switch.
			    if (m_shipyard == null || !m_shipyard.gameObject.activeSelf)
			    {
			        if (!BehaviourSingleton<PopupManager>.Instance.IsLoading() && !m_ffaBattle.activeSelf)
					{
						BehaviourSingleton<PopupManager>.Instance.CloseAllClosable ();
						GoToShipyard ();
					}
			    }
			}
		}

		void OnApplicationPause (bool pauseStatus) {
			// This acts only on resume (pauseStatus false), only once the first-time flow has
			// reached Battle5, and only when the shipyard is hidden or its build mode is off.
			// Normally the doors close and OnDoorsClosed logs in again. While the shop is open or
			// a Facebook login is running, only the timers are fetched.
			if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.Battle5) {
			    if (m_shipyard == null || !m_shipyard.gameObject.activeSelf || m_shipyard.isBuildDeactive())
			    {
			        if (!pauseStatus) {
						if (!ShopPopup.shopOpen && !BehaviourSingleton<ServerManager>.Instance.fbLoginGoingOn) {
							BehaviourSingleton<Doors>.Instance.CloseWithCallback(OnDoorsClosed);
						} else {
							BehaviourSingleton<ServerManager>.Instance.FetchTimers();
						}
			        }
			    }
			}
		}

		/// <summary>
		/// This is the callback for Doors.CloseWithCallback, so the server login starts only after
		/// the doors have finished closing.
		/// </summary>
		void OnDoorsClosed() {
			BehaviourSingleton<ServerManager>.Instance.Login();
		}

		/// <summary>
		/// Applies the first-time-flow locks from FlowData. When the main menu is not interactable,
		/// the listed buttons are disabled and the tech tree button then takes
		/// isTechTreeButtonInteractable. When the menu is not visible, the whole bar is hidden.
		/// Nothing here enables buttons, so flags that are true leave the current state unchanged.
		/// </summary>
		public void SetupButtons(){
			bool mainMenuInteractable = BehaviourSingleton<FirstTimeFlow>.Instance.data.isMainMenuInteractable;
			if ( !mainMenuInteractable ) {
				m_profileButton.interactable = false;
				m_shipyardButton.interactable = false;
				m_socialButton.interactable = false;
				m_leaderboardButton.interactable = false;
				m_teachTreeButton.interactable = false;
				m_optionsButton.interactable = false;
				m_teachTreeButton.interactable = BehaviourSingleton<FirstTimeFlow>.Instance.data.isTechTreeButtonInteractable;
			}
			if( !BehaviourSingleton<FirstTimeFlow>.Instance.data.isMainMenuVisible ) {
				m_menuBar.SetActive( false );
			}
		}

		/// <summary>
		/// ResetFrameLateHack and ModulePicker.Setup run only after the shipyard object has been
		/// activated.
		/// </summary>
		public void GoToShipyard(){
			DisableAll();
			m_shipyard.gameObject.SetActive(true);
			m_shipyard.ResetFrameLateHack ();
			NonPersistentSingleton<ModulePicker>.Instance.Setup ();

			m_shipyardButton.GetComponent<Image>().sprite = m_shipyardActive;

		}

		public void GoToTechTree(){
			DisableAll();
			m_techTree.gameObject.SetActive(true);

			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;

			// This is an optional hook from the first-time flow and is invoked each time the tech
			// tree opens.
			if (data.OnEnterTechTree != null) {
				data.OnEnterTechTree ();
			}

			m_teachTreeButton.GetComponent<Image>().sprite = m_techTreeActive;

		}

		public void GoToSocial(){
			// Requests the leaderboard data before switching to the social panel.
			BehaviourSingleton<ServerManager>.Instance.LoadLeaderboard();
			DisableAll();
			m_social.gameObject.SetActive(true);
			m_socialButton.GetComponent<Image>().sprite = m_socialActive;
		}

		public void GoToLeaderboards(){
			// This changes no panels or icons. It opens the games service achievements UI and only
			// logs when that UI closes.
			Utils.GamesService.GamesServiceManager.Instance.ShowAchievementsUI( () => {
				Debug.Log("Achievements UI Closed");
			});
		}

		public void GoToFFA(){
			DisableAll();
			m_ffa.gameObject.SetActive(true);
			m_ffaButton.GetComponent<Image>().sprite = m_ffaActive;
		}

		/// <summary>
		/// Unlike the other panels, this one marks no bar button as active.
		/// </summary>
		public void GoToFFABattle(){
			DisableAll();
			m_ffaBattle.gameObject.SetActive(true);
		}

		public void GoToProfile(){
			DisableAll();
			m_profile.gameObject.SetActive(true);
			m_profileButton.GetComponent<Image>().sprite = m_profileActive;
		}

		public void GoToOptions(){
			DisableAll();
			m_options.gameObject.SetActive(true);
			m_optionsButton.GetComponent<Image>().sprite = m_optionsActive;
		}

		public void GoToShop(){
			BehaviourSingleton<PopupManager>.Instance.ShowShop();
			BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_ShopOpen);
		}

		/// <summary>
		/// This is the shared first step of every panel switch. Ships are destroyed through the
		/// ShipyardUI singleton before the shipyard object is hidden.
		/// </summary>
		void DisableAll(){
            NonPersistentSingleton<ShipyardUI>.Instance.DestroyShips();
			m_shipyard.gameObject.SetActive(false);
			m_techTree.gameObject.SetActive(false);
			m_social.gameObject.SetActive(false);
			m_leaderboards.gameObject.SetActive(false);
			m_profile.gameObject.SetActive(false);
			m_options.gameObject.SetActive(false);
			m_ffa.gameObject.SetActive(false);
			m_ffaBattle.gameObject.SetActive(false);

			m_optionsButton.GetComponent<Image>().sprite = m_optionsInactive;
		    m_shipyardButton.GetComponent<Image>().sprite = m_shipyardInactive;
			m_teachTreeButton.GetComponent<Image>().sprite = m_techTreeInactive;
			m_socialButton.GetComponent<Image>().sprite = m_socialInactive;
			m_leaderboardButton.GetComponent<Image>().sprite = m_leaderboardInactive;
			m_profileButton.GetComponent<Image>().sprite = m_profileInactive;
			m_optionsButton.GetComponent<Image>().sprite = m_optionsInactive;
			m_ffaButton.GetComponent<Image>().sprite = m_ffaInactive;

			FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;

			// From level 3 on, a running slot-purchase highlight is stopped whenever the player
			// switches panels.
			if( PlayerData.playerLevel >= 3 ) {

				if( data.highlightSlotPurchase ) {
					NonPersistentSingleton<FTFHighlighter>.Instance.StopHighlight();
				}
			}
		}

		public void HideMenuBar(){
			// Tweens the bar over 0.5 seconds to y 200. ShowMenuBar tweens it back to y -108.5
			// over the same time.
			HOTween.To(m_mainBarTransform, 0.5f, "anchoredPosition", new Vector2(0f, 200f));
		}
		public void ShowMenuBar(){
			HOTween.To(m_mainBarTransform, 0.5f, "anchoredPosition", new Vector2(0f, -108.5f));
		}

        /// <summary>
        /// Enables the shipyard button and disables the tech tree button, leaving the other buttons
        /// as they are.
        /// </summary>
        internal void OnlyShipyardInteractable()
        {
            m_shipyardButton.interactable = true;
            m_teachTreeButton.interactable = false;
        }

        internal void DisableShipyardInteractable()
	    {
	        m_shipyardButton.interactable = false;
	    }

		[System.Serializable]
		private class PlayerMenuLocales {
			public string rateTitleId = "%RATE_TITLE%";
			public string rateMessageId = "%RATE_MESSAGE%";
			public string rateOkId = "%RATE_OK%";
			public string rateNoId = "%RATE_NO%";
		}
	}
}
