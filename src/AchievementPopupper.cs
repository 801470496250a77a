/*
 * Spawns the popup prefab under this object; the title is set before the popup's Start localizes
 * it.
 */
using UnityEngine;

public class AchievementPopupper : BehaviourSingleton<AchievementPopupper>
{
	[SerializeField]
	private AchievementPopup m_popupPrefab;

	public void ShowPopup(string title)
	{
		var popup = Instantiate (m_popupPrefab);
		popup.transform.SetParent (transform, false);
		popup.title = title;
	}
}
