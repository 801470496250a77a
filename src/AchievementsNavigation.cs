/*
 * Drives the achievements tab button: enabling the object or calling GoToAchievements sets the
 * button to its active sprite and asks the games service manager to open the achievements UI,
 * logging when that UI closes.
 */
using UnityEngine;
using UI;
using Data;
using UI.Popup;
using UnityEngine.UI;
using Utils;
using Utils.GamesService;

public class AchievementsNavigation : MonoBehaviour
{
    [SerializeField]
    private AchievementView m_achievements;

    [SerializeField]
    private Image m_achievementsButton;

    [SerializeField]
    private Sprite m_activeButtonSprite;

    [SerializeField]
    private Sprite m_inactiveButtonSprite;

    private void OnEnable()
    {
        m_achievementsButton.sprite = m_activeButtonSprite;
        Utils.GamesService.GamesServiceManager.Instance.ShowAchievementsUI(delegate()
                                                                         {
                                                                             Debug.Log("Achievements UI Closed");
                                                                         }
       );
    }
    public void GoToAchievements()
    {
        // DisableAll sets the inactive sprite and hides the achievement view; the sprite is
        // switched straight back to active, so the lasting effect is only the hidden view.
        DisableAll();
            m_achievementsButton.sprite = m_activeButtonSprite;
            Utils.GamesService.GamesServiceManager.Instance.ShowAchievementsUI(delegate()
                                                                         {
                                                                             Debug.Log("Achievements UI Closed");
                                                                         }
       );
    }

    private void DisableAll()
    {
        m_achievementsButton.sprite = m_inactiveButtonSprite;
        m_achievements.gameObject.SetActive(false);

    }
}
