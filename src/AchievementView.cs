using UnityEngine;

// The in-game achievements tab; AchievementsNavigation hides it and opens the games service's own list instead.
public class AchievementView : MonoBehaviour
{
}
