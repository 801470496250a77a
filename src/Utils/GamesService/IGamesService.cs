/*
 * Declares a games service backend identified by Platform: setup, login, cloud saves of byte data
 * under a name, leaderboard scores and achievement progress with their UIs, with results handed to
 * callbacks.
 */
using System;

namespace Utils.GamesService
{
	public interface IGamesService
	{
		GamesServicePlatform Platform { get; }
		void Init(Action<bool> onInitCallback);
		void Deinit();
		void Login(Action<bool> onLoginCallback);
		void Logout();
		bool IsLoggedIn();
		void LoadGameProgress(string saveName, Action<byte[], string> onLoadCallback);
		void SaveGameProgress(string saveName, byte[] saveData, Action<bool, string> onSaveCallback);
		void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback);
		void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI);
		void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback);
		void ShowAchievementsUI(Action onUserCloseUI);
		void ResetAllAchievements(Action<bool> onResetCallback);
	}
}
