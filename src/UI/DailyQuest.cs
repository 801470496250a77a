using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	// The yard's daily quest: battles won today out of Settings.dailyTaskLimit, counted from the Achievements stats.
	public class DailyQuest : NonPersistentSingleton<DailyQuest>
	{
		[SerializeField]
		private Text m_progressText;

		private void OnEnable()
		{
			Achievements achievements = BehaviourSingleton<Achievements>.Instance;
			int today = (int)(achievements.UnixTimeNow() / 86400);
			if (achievements.Get("DailyDay") != today)
			{
				achievements.Set("DailyDay", today);
				achievements.Set("DailyStart", achievements.Get("BattlesWon"));
			}
			int limit = BehaviourSingleton<Settings>.Instance.dailyTaskLimit;
			int progress = Mathf.Min(achievements.Get("BattlesWon") - achievements.Get("DailyStart"), limit);
			m_progressText.text = progress + "/" + limit;
			BehaviourSingleton<AnalyticsManager>.Instance.TrackDailyQuest(progress);
		}
	}
}
