/*
 * Shows an expandable info panel with the selected ship's name, class and description, or a
 * slot-empty or slot-locked label. Tapping it toggles between a collapsed height of 121 and an
 * expanded height of 1304 with HOTween size tweens. A tap opens or closes the panel only when
 * canOpen is set, the first-time flow has reached AllDone (checked every frame in Update), and the
 * active locale appears in shipDescriptionAvailableLocales. Texts are rebuilt when ship is
 * assigned and on each LocalizeTextsEvent, so isEmpty and isLocked take effect only at the next of
 * these.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils.Localization;
using System;

public class ShipInfoPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool m_isOpen;
    private bool m_canOpen = true;

    [SerializeField]
    private Text m_shipNameText;
    [SerializeField]
    private Text m_shipClassText;
    [SerializeField]
    private Text m_shipDescription;
    [SerializeField]
    private GameObject infoIcon;
    private bool isAvailable;

    [SerializeField]
    private GameObject m_content;
    [SerializeField]
    private Text m_text;

    [SerializeField]
    private string shipClassStringFormat = "{0} - {1}";

    [SerializeField]
    private string shipDescriptionAvailableLocales = "en";

    [SerializeField]
    ShipInfoLocales locales;
    [System.Serializable]
    class ShipInfoLocales
    {
        /// <summary>
        /// Localizer keys that are converted to the shown texts.
        /// </summary>
        public string slotEmptyId = "%SLOT_EMPTY%";
        public string slotLockedId = "%SLOT_LOCKED%";
        public string classId = "%CLASS%";
    }

    Ship m_ship;
    bool m_isEmpty;
    bool m_isLocked;

    private void Start()
    {
        // This is a substring check on one string. With the default "en", only a locale contained
        // in "en" enables the info icon.
        isAvailable = shipDescriptionAvailableLocales.Contains(Localizer.Instance.GetActiveLocale());
        infoIcon.SetActive(isAvailable);
        EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocalize);
    }
    private void OnDestroy()
    {
        EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocalize);
    }

    void OnLocalize(Localizer.LocalizeTextsEvent e)
    {
        SetTexts();
        isAvailable = shipDescriptionAvailableLocales.Contains(Localizer.Instance.GetActiveLocale());
        infoIcon.SetActive(isAvailable);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Taps are ignored while opening is blocked, the first-time flow is unfinished, or no
        // description exists for the active locale.
        if (!m_canOpen || !m_canShow || !isAvailable)
            return;

        RectTransform panel = (RectTransform)transform;
        // Running tweens are killed so a new open or close does not fight one that is still in
        // progress.
        HOTween.Kill(panel);

        if (!m_isOpen)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    public void OnPointerUp(PointerEventData eventData) { }

    public void Close()
    {
        m_isOpen = false;

        float w = ((RectTransform)transform).sizeDelta.x;
        HOTween.To(transform as RectTransform, 0.2f, "sizeDelta", new Vector2(w, 121));
    }

    public void Open()
    {
        float w = ((RectTransform)transform).sizeDelta.x;
        HOTween.To(transform as RectTransform, 0.2f, "sizeDelta", new Vector2(w, 1304));
        m_isOpen = true;
    }

    public bool canOpen
    {
        get { return m_canOpen; }
        set { m_canOpen = value; }
    }

    internal void MoveUp()
    {
        // Moves the panel to anchored y -113; MoveDown moves it to -317.
        HOTween.To(transform as RectTransform, 0.5f, "anchoredPosition", new Vector2(0, -113));
    }

    internal void MoveDown()
    {
        HOTween.To(transform as RectTransform, 0.5f, "anchoredPosition", new Vector2(0, -317));
    }

    bool m_canShow = false;
    private void Update()
    {
        m_canShow = FirstTimeFlow.Instance.GetCurrentState() >= FirstTimeFlow.FlowState.AllDone;
        m_content.SetActive(m_canShow);
    }

    private void SetTexts()
    {
        // Class and description are cleared first, so empty and locked slots show only a name.
        m_shipClassText.text = m_shipDescription.text = string.Empty;
        if (m_isEmpty)
        {
            m_shipNameText.text = Localizer.Instance.Convert(locales.slotEmptyId);
        }
        else if (m_isLocked)
        {
            m_shipNameText.text = Localizer.Instance.Convert(locales.slotLockedId);
        }
        else if (m_ship != null)
        {
            m_shipNameText.text = Localizer.Instance.Convert(m_ship.GetName());
            // With the default format this reads as the localized class label, a dash, then the
            // ship's class name.
            m_shipClassText.text = string.Format(shipClassStringFormat, Localizer.Instance.Convert(locales.classId), m_ship.GetClassName());
            m_shipDescription.text = Localizer.Instance.Convert(m_ship.GetDescription());
        }
    }

    public Ship ship
    {
        set
        {
            m_ship = value;
            SetTexts();
        }
    }

    /// <summary>
    /// Setting this does not refresh the texts; it is read by the next SetTexts.
    /// </summary>
    public bool isEmpty { set { m_isEmpty = value; } }

    public bool isLocked { set { m_isLocked = value; } }
}
