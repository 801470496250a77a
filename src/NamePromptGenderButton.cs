/*
 * One of a pair of gender buttons that behave like radio buttons.
 */
using UnityEngine;
using UnityEngine.UI;
public class NamePromptGenderButton : MonoBehaviour {
    [SerializeField]
    PlayerData.Genders m_gender;

    [SerializeField]
    NicknamePrompt m_namePromprt;

    [SerializeField]
    NamePromptGenderButton m_pair;

    [SerializeField]
    PortraitSelector m_portraitSelector;

    [SerializeField]
    Image m_image;

    [SerializeField]
    Sprite m_activeSprite;
    [SerializeField]
    Sprite m_inactiveSprite;

    /// <summary>
    /// Tells the prompt and the portrait selector about the gender, shows this button as active and
    /// resets its partner. This works because each button's m_pair points at the other.
    /// </summary>
    public void Choose() {
        m_namePromprt.SetGender(m_gender);
        m_image.sprite = m_activeSprite;
        m_pair.RemoveHighlight();
        m_portraitSelector.Choose(m_gender);
    }

    public void RemoveHighlight() {
        m_image.sprite = m_inactiveSprite;
    }
}
