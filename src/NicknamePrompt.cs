/*
 * Checks a new player's nickname and gender before sending the name to the server. Start loads two
 * word lists from a JSON resource. TryName rejects names by length, spaces, banned substrings and
 * banned whole names. Every rejection goes through NameFailed, which fades in an error that Update
 * fades out two seconds later. A name that passes stores the gender, records it as an achievement
 * value, shows a loading popup and submits the name.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;
using DG.Tweening;
public class NicknamePrompt : NonPersistentSingleton<NicknamePrompt> {
    [SerializeField]
    GameObject m_promptWindow;

    [SerializeField]
    GameObject m_question;

    [SerializeField]
    GameObject m_confirmButton;

    Button m_confirmScript;
    InputField m_inputField;

    [SerializeField]
    Text m_errorText;

    [SerializeField]
    CanvasGroup m_errorGroup;
    float m_errorTimer;

    List<string> m_blackList = new List<string>();
    List<string> m_brownList = new List<string>();

    PlayerData.Genders m_chosenGender;
    // Use this for initialization
    void Start() {
        m_confirmScript = m_confirmButton.GetComponent<Button>();
        m_inputField = m_promptWindow.GetComponent<InputField>();

        // The resource must be a JSON object holding "BlackList" and "BrownList" arrays. A missing
        // key makes the dictionary lookup throw KeyNotFoundException.
        TextAsset asset = Resources.Load<TextAsset>("NickFilter");

        Dictionary<string, List<string>> blacklists = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(asset.text);
        m_blackList = blacklists["BlackList"];
        m_brownList = blacklists["BrownList"];
        // These extra words are matched only against the whole filtered name, so a name like "nil"
        // is refused while a longer name containing it is not.
        m_brownList.Add("default");
        m_brownList.Add("null");
        m_brownList.Add("training drone");
        m_brownList.Add("nil");

        BehaviourSingleton<FirstTimeFlow>.Instance.ShowDialog();
    }

    /// <summary>
    /// Calling again while an error is shown replaces the text and restarts the two-second timer.
    /// </summary>
    public void NameFailed(string error) {
        m_errorText.text = error;
        m_errorTimer = 2;
        m_errorGroup.DOFade(1, 0.3f);
    }

    void Update() {
        if(m_errorTimer > 0) {
            m_errorTimer -= Time.deltaTime;
            // The fade-out starts only on the frame the timer crosses zero, so it is not started
            // again on later frames.
            if(m_errorTimer <= 0) {
                m_errorGroup.DOFade(0, 0.3f);
            }
        }
    }

    public void SetGender(PlayerData.Genders gender) {
        m_chosenGender = gender;
    }

    public void TryName() {
        // A gender must be chosen first through SetGender. The value starts as Nothing, assuming
        // that is the enum's default.
        if(m_chosenGender == PlayerData.Genders.Nothing) {
            NameFailed("Choose gender");
            return;
        }
        string name = m_inputField.text;

        // Lengths of 3 to 16 characters are accepted, checked on the raw input before any
        // filtering.
        if(name.Length <= 2) {
            NameFailed("Name too short!");
            return;
        }
        if(name.Length > 16) {
            NameFailed("Name too long!");
            return;
        }
        if(name.Contains(" ")) {
            NameFailed("Name cannot contain a space!");
            return;
        }
        // Lowercases the name and maps look-alike digits to letters, so "T35t" becomes "test"
        // before the list checks. List entries therefore only match if written in lowercase.
        string filtered = name.ToLower();
        filtered = filtered.Replace("1", "i");
        filtered = filtered.Replace("3", "e");
        filtered = filtered.Replace("4", "a");
        filtered = filtered.Replace("5", "s");
        filtered = filtered.Replace("7", "t");

        // Blacklist entries are refused anywhere inside the name, while brown-list entries below
        // are refused only on an exact match.
        for(int n = 0; n < m_blackList.Count; n++) {
            if(filtered.Contains(m_blackList[n])) {
                NameFailed("Name must not contain " + m_blackList[n]);
                return;
            }
        }
        for(int i = 0; i < m_brownList.Count; i++) {
            if(filtered.Equals(m_brownList[i])) {
                NameFailed("Name must not be " + m_brownList[i]);
                return;
            }
        }

        // Gender is stored and recorded before the server call, and the unfiltered name is what
        // gets sent.
        PlayerData.gender = m_chosenGender;
        Achievements.Instance.Set("gender", (int)m_chosenGender);


        UI.Popup.PopupManager.Instance.ShowLoadPopup();
        ServerManager.Instance.SetNickname(name);
    }
}
