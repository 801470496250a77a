/*
 * Drives the options screen. Toggles copy their state into the Settings singleton and the matching
 * service, and buttons log in to or out of Facebook and the games service or switch the language.
 * Labels show localized connect or connected text. They are refreshed on enable, on each locale
 * change event and after each login attempt. The locale event subscription lasts only while the
 * object is enabled.
 */
using System;
using Audio;
using Facebook.Unity;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.GamesService;
using Utils.Localization;
using Utils.ReplayRecord;

public class Options : MonoBehaviour
{
    [SerializeField] private Toggle m_soundToggle;
    [SerializeField] private Toggle m_expertToggle;
    [SerializeField] private Toggle m_recordingToggle;
    [SerializeField] private Credits m_creditsPopup;
    [SerializeField] private Text m_facebookLabel;
    [SerializeField] private Text m_gamesServiceLabel;
    [SerializeField] private Image m_gamesServiceLogo;
    [SerializeField] private Sprite[] m_gamesServiceLogos;
    [SerializeField] private Text m_languagesIdLabel;
    
    [SerializeField] private OptionsLocales locales;

    private void OnEnable()
    {
        m_soundToggle.isOn = Settings.Instance.soundEnabled;
        m_expertToggle.isOn = Settings.Instance.expertModuleView;
        m_recordingToggle.isOn = Settings.Instance.recordingEnabled;
        // The platform enum's integer value indexes m_gamesServiceLogos, so the array order must
        // match that enum.
        m_gamesServiceLogo.sprite = m_gamesServiceLogos[(int) GamesServiceManager.Instance.Platform];
        UpdateLocales();
        EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleUpdated);
    }

    private void OnDisable()
    {
        EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleUpdated);
    }

    private void OnLocaleUpdated(Localizer.LocalizeTextsEvent e)
    {
        UpdateLocales();
    }

    private void UpdateLocales()
    {
        m_facebookLabel.text = Localizer.Instance.Convert(FB.IsLoggedIn ? locales.connectedId : locales.connectId);
        m_gamesServiceLabel.text = Localizer.Instance.Convert(GamesServiceManager.Instance.IsLoggedIn() ? locales.connectedId : locales.connectId);
        // The label shows the active locale code in upper case.
        m_languagesIdLabel.text = Localizer.Instance.GetActiveLocale().ToUpper();
    }

    public void ToggleSound()
    {
        Settings.Instance.soundEnabled = m_soundToggle.isOn;
        AudioManager.Instance.SetSoundEnabled(Settings.Instance.soundEnabled);
    }

    public void ShowCredits()
    {
        Credits creditsPopupInstance = (Credits) PopupManager.Instance.InstantiateCustom(m_creditsPopup);
        creditsPopupInstance.StartRolling();
    }

    public void ToggleExpertModuleView()
    {
        Settings.Instance.expertModuleView = m_expertToggle.isOn;
        AnalyticsManager.Instance.TrackExpertView(m_expertToggle.isOn);
    }

    public void ToggleRecordingEnabled()
    {
        Settings.Instance.recordingEnabled = m_recordingToggle.isOn;
        ReplayRecordManager.Instance.SetEnabled(m_recordingToggle.isOn);
    }

    public void ConnectToFB()
    {
        if (FB.IsLoggedIn)
        {
            ServerManager.Instance.Logout();
            m_facebookLabel.text = Localizer.Instance.Convert(locales.connectId);
        }
        else
        {
            // The handler is attached before the login call, so a result event raised during that
            // call still reaches OnFBLogin.
            EventManager.Attach<ServerManager.FBLoginEvent>(OnFBLogin);
            ServerManager.Instance.FacebookLogin();
        }
    }
    
    
    private void OnFBLogin(ServerManager.FBLoginEvent e)
    {
        // The handler detaches on any result; on failure the label keeps its connect text.
        EventManager.Detach<ServerManager.FBLoginEvent>(OnFBLogin);
        if (e.success)
        {
            AnalyticsManager.Instance.TrackFacebookLogin("Options");
            m_facebookLabel.text = Localizer.Instance.Convert(locales.connectedId);
        }
    }
    
    public void ConnectToGamesService()
    {
        if (GamesServiceManager.Instance.IsLoggedIn())
        {
            GamesServiceManager.Instance.Logout();
            m_gamesServiceLabel.text = Localizer.Instance.Convert(locales.connectId);
        }
        else
        {
            // The result comes back through OnGamesServiceLogin, which sets the label for either
            // outcome.
            GamesServiceManager.Instance.Login(OnGamesServiceLogin);
        }
    }

    public void SwitchLanguage()
    {
        Localizer.Instance.SwitchLocale();
    }

    private void OnGamesServiceLogin(bool result)
    {
        m_gamesServiceLabel.text = Localizer.Instance.Convert(result ? locales.connectedId : locales.connectId);
    }

    /// <summary>
    /// This class is serialized so its keys can be set on the component; the defaults are
    /// localization keys that Localizer.Convert turns into display text.
    /// </summary>
    [Serializable]
    private class OptionsLocales
    {
        public string connectId = "%CONNECT%";
        public string connectedId = "%CONNECTED%";
    }
}
