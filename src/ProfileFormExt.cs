/*
 * Fills a profile panel from static player data: name, title, gender sprite, league name, icon,
 * progress bar and a text block of localized stat lines. Awake subscribes to the localization
 * event and OnDestroy unsubscribes, so UpdateStats rebuilds the panel at Start and again whenever
 * texts are re-localized. The league is found by scanning league data against the rating, and the
 * same index picks the logo from settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileFormExt : MonoBehaviour
{
    [SerializeField]
    private Text m_playerName = null;
    [SerializeField]
    private Text m_playerTitle = null;
    [SerializeField]
    private Image m_character = null;
    [SerializeField]
    private Sprite m_maleSprite = null;
    [SerializeField]
    private Sprite m_femaleSprite = null;
    [SerializeField]
    private Text m_text = null;
    [SerializeField]
    private Text m_leagueName = null;
    [SerializeField]
    private Image m_leagueProgress = null;
    [SerializeField]
    private Image m_leagueIcon = null;

    [SerializeField]
    private ProfileFormLocales locales;
    /// <summary>
    /// Single-value lines put the localized label in {0} and the value in {1}; the double form adds
    /// {2} for the next-level experience requirement.
    /// </summary>
    [SerializeField]
    private string profileStringFormat = "{0} : {1}\n";
    [SerializeField]
    private string profileDoubleStringFormat = "{0} : {1} / {2}\n";

    /// <summary>
    /// Holds localization keys; each is passed through the localizer to get the label shown before
    /// a stat.
    /// </summary>
    [System.Serializable]
    private class ProfileFormLocales
    {
        public string levelId = "%LEVEL%";
        public string experienceId = "%EXPERIENCE%";
        public string ratingId = "%RATING%";
        public string leagueId = "%LEAGUE%";
        public string victoriesId = "%VICTORIES%";
        public string defeatsId = "%DEFEATS%";
        public string techsUnlockedId = "%TECHS_UNLOCKED%";
        public string shipsDestroyedId = "%SHIPS_DESTROYED%";
    }

    void Start()
    {
        UpdateStats();
    }

    void Awake()
    {
        // Attached in Awake, before Start's first refresh, and detached in OnDestroy so a
        // destroyed panel is not called back.
        EventManager.Attach <Utils.Localization.Localizer.LocalizeTextsEvent>(OnLocaleChanged);
    }

    void OnDestroy()
    {
        EventManager.Detach<Utils.Localization.Localizer.LocalizeTextsEvent>(OnLocaleChanged);
    }

    void OnLocaleChanged(Utils.Localization.Localizer.LocalizeTextsEvent e)
    {
        UpdateStats();
    }

    private void UpdateStats()
    {
        m_playerTitle.text = PlayerData.title;
        m_playerName.text = PlayerData.nickname;

        PlayerData.LeagueData nextLeagueData = null, currentLeagueData = null;

        int leagueLogoIndex = -1;
        // Walks from the highest league down, so leagueData must be in ascending minRating;
        // nextLeagueData ends as the league just above the current one.
        for (int i = PlayerData.leagueData.Count - 1; i >= 0; i--)
        {
            if (PlayerData.leagueData[i].minRating <= PlayerData.rating)
            {
                leagueLogoIndex = i;
                currentLeagueData = PlayerData.leagueData[i];

                break;
            }

            nextLeagueData = PlayerData.leagueData[i];
        }

        m_leagueName.text = Utils.Localization.Localizer.Instance.Convert(currentLeagueData.name);

        // An unknown gender keeps whatever sprite the image already has.
        if (PlayerData.gender != PlayerData.Genders.Unknown)
        {
            m_character.sprite = GetProgressionSprite(PlayerData.gender);
            m_character.SetNativeSize();
        }

        // No league above the current one, meaning the top league, leaves the bar empty.
        if(nextLeagueData == null)
        {
            m_leagueProgress.fillAmount = 0f;
        }
        else
        {
            // Fraction of the way from the current league's minimum to the next one's: minimums
            // 100 and 300 with rating 200 give (200-100)/(300-100) = 0.5.
            float currentLeagueProgress = (float)(PlayerData.rating - currentLeagueData.minRating) / (nextLeagueData.minRating - currentLeagueData.minRating);
            m_leagueProgress.fillAmount = currentLeagueProgress;
        }

        if (leagueLogoIndex != -1)
        {
            // The league index doubles as an index into the settings logo list, so both lists must
            // keep the same order.
            m_leagueIcon.sprite = Resources.Load<Sprite>("LeagueLogos/" + Settings.Instance.leagueLogos[leagueLogoIndex]);
        }
            
        // Experience is shown against the requirement for the level after the current one.
        var requirementForNextLevel = Settings.Instance.GetXPRequirementForLevel((PlayerData.playerLevel + 1));
        var currentLeague = PlayerData.GetLeagueForRating(PlayerData.rating);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.levelId), PlayerData.playerLevel));
        sb.Append(string.Format(profileDoubleStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.experienceId), PlayerData.playerExperience, requirementForNextLevel));
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.leagueId), Utils.Localization.Localizer.Instance.Convert(currentLeague.name)));
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.ratingId), PlayerData.rating));
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.victoriesId), (Achievements.Instance.Get("BattlesWon"))));
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.defeatsId), (Achievements.Instance.Get("BattlesLost"))));
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.techsUnlockedId), (Achievements.Instance.Get("TechsUnlocked"))));
        sb.Append(string.Format(profileStringFormat, Utils.Localization.Localizer.Instance.Convert(locales.shipsDestroyedId), (Achievements.Instance.Get("ShipsDestroyed"))));

        m_text.text = sb.ToString();
    }

    /// <summary>
    /// Any gender other than Female, including Unknown if passed, gets the male sprite.
    /// </summary>
    private Sprite GetProgressionSprite(PlayerData.Genders gender)
    {
        return gender == PlayerData.Genders.Female ? m_femaleSprite : m_maleSprite;
    }
}
