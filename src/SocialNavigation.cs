/*
 * Two-tab switcher between a leaderboard and a friends list. Each switch first resets both tab
 * sprites to inactive and hides both panels, then marks one tab active, shows its panel and calls
 * its Setup after activation. Enabling the object always opens the leaderboard tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialNavigation : MonoBehaviour
{
    [SerializeField]
    private Leaderboard m_leaderboard;
    [SerializeField]
    private FriendsList m_friends;

    [SerializeField]
    private Image m_friendsButton;
    [SerializeField]
    private Image m_leaderboardButton;

    [SerializeField]
    private Sprite m_activeButtonSprite;
    [SerializeField]
    private Sprite m_inactiveButtonSprite;

    private void OnEnable()
    {
        GoToLeaderboard();
    }

    public void GoToLeaderboard()
    {
        DisableAll();

        m_leaderboardButton.sprite = m_activeButtonSprite;

        m_leaderboard.gameObject.SetActive(true);
        m_leaderboard.Setup();
    }

    public void GoToFriends()
    {
        DisableAll();

        m_friendsButton.sprite = m_activeButtonSprite;
        
        m_friends.gameObject.SetActive(true);
        m_friends.Setup();
    }

    private void DisableAll()
    {
        m_friendsButton.sprite = m_inactiveButtonSprite;
        m_leaderboardButton.sprite = m_inactiveButtonSprite;

        m_friends.gameObject.SetActive(false);
        m_leaderboard.gameObject.SetActive(false);
    }
}
