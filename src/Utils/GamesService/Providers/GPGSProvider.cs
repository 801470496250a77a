#if UNITY_ANDROID
using System;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace Utils.GamesService.Providers
{
    public class GPGSProvider : IGamesService
    {
        public GPGSProvider() {}

        public GamesServicePlatform     Platform            { get { return GamesServicePlatform.GooglePlayGames; } }

        public void Init(Action<bool> onInitCallback)
        {
            PlayGamesClientConfiguration config         = new PlayGamesClientConfiguration.Builder().Build();

            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
            PlayGamesPlatform.Activate();

            if (onInitCallback != null)
            {
                onInitCallback.Invoke(true);
            }
        }

        public void Deinit() { }

        public void Login(Action<bool> onLoginCallback) 
        {
            PlayGamesPlatform.Instance.Authenticate(onLoginCallback);
        }

        public void Logout()
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        public bool IsLoggedIn() 
        {
            return PlayGamesPlatform.Instance.IsAuthenticated();
        }

        public void LoadGameProgress(string saveName, Action<byte[], String> onLoadCallback) 
        {
            ISavedGameClient client                     = PlayGamesPlatform.Instance.SavedGame;
            
            OpenSavedGame(saveName, delegate(ISavedGameMetadata saveMeta, String errorDesc)
            {
                if (saveMeta == null)
                {
                    Debug.Log("GamesService: Error while open game save : " + errorDesc);
                    onLoadCallback.Invoke(null, errorDesc);
                    return;
                }

                client.ReadBinaryData(saveMeta, delegate(SavedGameRequestStatus status, byte[] data)
                {
                    onLoadCallback.Invoke(data, Enum.GetName(typeof(SavedGameRequestStatus), status));
                });
            });
        }

        public void SaveGameProgress(string saveName, byte[] saveData, Action<bool, String> onSaveCallback) 
        {
            ISavedGameClient client                     = PlayGamesPlatform.Instance.SavedGame;

            OpenSavedGame(saveName, delegate(ISavedGameMetadata saveMeta, String errorDesc)
            {
                if (saveMeta == null)
                {
                    Debug.Log("GamesService: Error while open game save : " + errorDesc);
                    onSaveCallback.Invoke(false, errorDesc);
                    return;
                }

                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                builder                                 = builder.WithUpdatedPlayedTime(TimeSpan.FromSeconds(Time.time)).WithUpdatedDescription("Saved gate at " + DateTime.Now);

                client.CommitUpdate(saveMeta, builder.Build(), saveData, delegate(SavedGameRequestStatus status, ISavedGameMetadata commitMeta)
                {
                    if (status == SavedGameRequestStatus.Success)
                    {
                        onSaveCallback.Invoke(true, string.Empty);
                    }
                    else
                    {
                        onSaveCallback.Invoke(false, Enum.GetName(typeof(SavedGameRequestStatus), status));
                    }
                });
            });
        }

        private void OpenSavedGame(string saveName, Action<GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata, String> onOpenSaveCallback)
        {
            ISavedGameClient client                                         = PlayGamesPlatform.Instance.SavedGame;

            client.OpenWithAutomaticConflictResolution(saveName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, delegate(SavedGameRequestStatus status, ISavedGameMetadata meta)
            {
                onOpenSaveCallback.Invoke(meta, Enum.GetName(typeof(SavedGameRequestStatus), status));
            });
        }

        public void ReportAchievement(string achievementId, long progress, Action<bool> onReportCallback) 
        {
            PlayGamesPlatform.Instance.ReportProgress(achievementId, progress, onReportCallback);
        }

        public void ShowAchievementsUI(Action onUserCloseUI)
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI(delegate(UIStatus s)
            {
                if (s == UIStatus.UserClosedUI)
                {
                    onUserCloseUI.Invoke();
                }
            });
        }

        public void ReportScore(string leaderboardId, long score, Action<bool> onReportCallback) 
        {
            PlayGamesPlatform.Instance.ReportScore(score, leaderboardId, onReportCallback);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action onUserCloseUI) 
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId, delegate(UIStatus s)
            {
                if (s == UIStatus.UserClosedUI)
                {
                    onUserCloseUI.Invoke();
                }
            });
        }

        public void ResetAllAchievements(Action<bool> onResetCallback) 
        {
        }
    }
}
#endif
