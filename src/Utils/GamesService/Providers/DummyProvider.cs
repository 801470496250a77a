/*
 * Implements IGamesService without any backend. Every method writes a log line. Each method that
 * takes a callback invokes it at once, before returning, and reports success, except load, which
 * returns null data. None of the callbacks are null-checked, so callers must pass non-null
 * delegates. IsLoggedIn always returns true.
 */
using System;
using UnityEngine;

namespace Utils.GamesService.Providers
{
    public class DummyProvider : IGamesService
    {
        public DummyProvider() {}

        /// <summary>
        /// GamesServiceController compares this value with its platform tables when it resolves
        /// external ids.
        /// </summary>
        public GamesServicePlatform     Platform            { get { return GamesServicePlatform.Dummy; } }

        public void Init(Action<bool> onInitCallback)
        {
            Debug.Log("Games Service : Init");
            // The callback runs synchronously, so the controller's login happens inside its own
            // Init call.
            onInitCallback.Invoke(true);
        }

        public void Deinit()
        {
            Debug.Log("Games Service : Init");
        }

        public void Login(Action<bool> onLoginCallback)
        {
            Debug.Log("Games Service : Login");
            onLoginCallback.Invoke(true);
        }

        public void Logout() 
        {
            Debug.Log("Games Service : Logout");
        }

        public bool IsLoggedIn() 
        {
            Debug.Log("Games Service : IsLoggedIn");
            // Reports a logged-in state even though Login did nothing but invoke its callback.
            return true;
        }

        public void LoadGameProgress(string saveName, Action<byte[], String> onLoadCallback) 
        {
            Debug.Log("Games Service : Load Progress");
            // Returns null data together with a message, so callers must handle a null byte array.
            onLoadCallback.Invoke(null, "Dummy Call");
        }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, String> onSaveCallback) 
        {
            Debug.Log("Games Service : Save Progress");
            // Reports success although nothing is stored.
            onSaveCallback.Invoke(true, "Dummy Call");
        }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback) 
        {
            Debug.Log("Games Service : Report Score");
            onReportCallback.Invoke(true);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI) 
        {
            Debug.Log("Games Service : Show Leaderboard UI");
            // The close callback fires immediately, as if the UI had opened and then been closed.
            onUserCloseUI.Invoke();
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback) 
        {
            Debug.Log("Games Service : Report Achievement");
            onReportCallback.Invoke(true);
        }
            
        public void ShowAchievementsUI(Action onUserCloseUI) 
        {
            Debug.Log("Games Service : Show Achievement UI");
            onUserCloseUI.Invoke();
        }

        public void ResetAllAchievements(Action<bool> onResetCallback) 
        {
            Debug.Log("Games Service : Reset All Achievements");
            onResetCallback.Invoke(true);
        }
    }
}
