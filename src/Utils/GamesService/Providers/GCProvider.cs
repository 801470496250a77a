/*
 * Implements IGamesService for the GameCenter platform with no calls into any service. Init
 * invokes its callback unconditionally. Login, report, show-UI and reset invoke their callbacks
 * only when those callbacks are non-null, and they always report success. Deinit, Logout,
 * LoadGameProgress and SaveGameProgress do nothing and never call their callbacks. IsLoggedIn
 * always returns true.
 */
using System;

namespace Utils.GamesService.Providers
{
    public class GCProvider : IGamesService
    {
        public GCProvider() {}

        /// <summary>
        /// GamesServiceController uses this value to choose the GameCenter entries in its id
        /// tables.
        /// </summary>
        public GamesServicePlatform     Platform            { get { return GamesServicePlatform.GameCenter; } }

        public void Init(Action<bool> onInitCallback)
        {
            // Unlike the other methods, Init has no null check, so it needs a non-null callback.
            onInitCallback.Invoke(true);
        }

        public void Deinit() { }

        public void Login(Action<bool> onLoginCallback) 
        {
            // A null callback is allowed here and simply skipped.
            if (onLoginCallback != null)
            {
                onLoginCallback.Invoke(true);
            }
        }

        public void Logout() { }

        public bool IsLoggedIn() 
        {
            // Returns true whether or not Login was ever called.
            return true;
        }

        public void LoadGameProgress(string saveName, Action<byte[], String> onLoadCallback) { }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, String> onSaveCallback) { }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback) 
        {
            if (onReportCallback != null)
            {
                onReportCallback.Invoke(true);
            }
        }

        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI) 
        {
            if (onUserCloseUI != null)
            {
                onUserCloseUI.Invoke();
            }
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback) 
        {
            progress *= 100;
            
            if (onReportCallback != null)
            {
                onReportCallback.Invoke(true);
            }
        }
            
        public void ShowAchievementsUI(Action onUserCloseUI) 
        {
            if (onUserCloseUI != null)
            {
                onUserCloseUI.Invoke();
            }
        }

        public void ResetAllAchievements(Action<bool> onResetCallback) 
        {
            if (onResetCallback != null)
            {
                onResetCallback.Invoke(true);
            }
        }
    }
}
