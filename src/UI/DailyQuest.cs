using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	// The yard's daily quest: battles won today out of Settings.dailyTaskLimit, counted from the Achievements stats.
	// The first time today's wins reach the limit, the server's reward for the day is shown in a DailyCompletePopup.
	public class DailyQuest : NonPersistentSingleton<DailyQuest>
	{
		[SerializeField]
		private Text m_progressText;
		[SerializeField]
		private DailyCompletePopup m_dailyCompletePopupPrefab;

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
			// Faked results of the first-time flow are not the server's to reward.
			if (progress == limit && achievements.Get("DailyDone") != today && !BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
			{
				achievements.Set("DailyDone", today);
				EventManager.Attach<ServerManager.DailyRewardEvent>(OnDailyReward);
				BehaviourSingleton<ServerManager>.Instance.CashDailyReward();
			}
		}

		private void OnDestroy()
		{
			EventManager.Detach<ServerManager.DailyRewardEvent>(OnDailyReward);
		}

		private void OnDailyReward(ServerManager.DailyRewardEvent e)
		{
			EventManager.Detach<ServerManager.DailyRewardEvent>(OnDailyReward);
			if (e.success)
			{
				DailyCompletePopup popup = Instantiate(m_dailyCompletePopupPrefab);
				BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(popup, false);
				popup.SetRewards(e.hardGain, e.softGain, e.experienceGain);
				PlayerData.softCurrency = e.newSoftValue;
				PlayerData.hardCurrency = e.newHardValue;
				PlayerData.AddExperience(e.experienceGain);
			}
		}
	}
}
