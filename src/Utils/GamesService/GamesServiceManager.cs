/*
 * Implements IGamesService as a lazily created singleton that forwards every call to a provider
 * obtained from ProviderFactory. The provider exists only between Init and Deinit. Platform and
 * every forwarding method dereference _provider, so they need Init to have run first. Instance is
 * typed as the interface, so callers reach only IGamesService members.
 */
using System;
using Utils.GamesService.Providers;

namespace Utils.GamesService
{
    public class GamesServiceManager : IGamesService
    {
        /// <summary>
        /// Created on the first read of Instance and never replaced afterwards.
        /// </summary>
        private static IGamesService              _instance = null;
        public static IGamesService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance                     = new GamesServiceManager();
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// Null until Init and set back to null by Deinit.
        /// </summary>
        private IGamesService                     _provider = null;

        /// <summary>
        /// The constructor is private, so the Instance property is the only way to obtain the
        /// manager.
        /// </summary>
        private GamesServiceManager()
        {
        }

        public GamesServicePlatform Platform
        {
            get
            {
                return _provider.Platform;
            }
        }

        public void Init(Action<bool> onInitCallback)
        {
            // Every Init call replaces _provider with a fresh instance from the factory before
            // initializing it.
            _provider                             = ProviderFactory.Instantiate();
            _provider.Init(onInitCallback);
        }

        public void Deinit()
        {
            _provider.Deinit();
            // After Deinit, both Platform and the forwarding calls need another Init before they
            // can be used.
            _provider                             = null;
        }

        public void Login(Action<bool> onLoginCallback)
        {
            // The callback is handed to the provider unchanged. Whether it runs synchronously or
            // later depends on that provider.
            _provider.Login(onLoginCallback);
        }

        public void Logout()
        {
            _provider.Logout();
        }

        public bool IsLoggedIn()
        {
            return _provider.IsLoggedIn();
        }

        public void LoadGameProgress(string saveName, Action<byte[], string> onLoadCallback)
        {
            _provider.LoadGameProgress(saveName, onLoadCallback);
        }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, String> onSaveCallback)
        {
            _provider.SaveGameProgress(saveName, saveData, onSaveCallback);
        }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback)
        {
            _provider.ReportScore(leaderboardId, score, onReportCallback);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI)
        {
            _provider.ShowLeaderboardUI(leaderboardId, onUserCloseUI);
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback)
        {
            _provider.ReportAchievement(achievementId, progress, onReportCallback);
        }

        public void ShowAchievementsUI(Action onUserCloseUI)
        {
            _provider.ShowAchievementsUI(onUserCloseUI);
        }

        public void ResetAllAchievements(Action<bool> onResetCallback)
        {
            _provider.ResetAllAchievements(onResetCallback);
        }
    }
}
