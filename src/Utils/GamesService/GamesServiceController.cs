/*
 * Maps the game's internal achievement and leaderboard ids to per-platform external ids, which are
 * set in the inspector, and forwards reports to GamesServiceManager. OnEnable publishes Instance
 * and starts Init. The init callback then logs in. Each report looks up the external id for the
 * provider's current platform before it forwards the call. Unknown ids resolve to an empty string,
 * which is still passed on. Lookups read GamesServiceManager's Platform, so they only work between
 * Init and Deinit.
 */
using System;
using UnityEngine;

namespace Utils.GamesService
{
    public class GamesServiceController : MonoBehaviour
    {
        /// <summary>
        /// Each entry belongs to one internal achievement id and lists that achievement's external
        /// id on several platforms.
        /// </summary>
        [SerializeField]
        private AchievementData[] achievementsData = null;

        /// <summary>
        /// Leaderboards are grouped the other way round: there is one entry per platform, and each
        /// holds internal key to external id pairs.
        /// </summary>
        [SerializeField]
        private LeaderboardData[] leaderboardsData = null;

        /// <summary>
        /// Set in OnEnable and cleared in OnDisable, so it is null while the component is disabled.
        /// </summary>
        public static GamesServiceController Instance { get; private set; }

        [Serializable]
        private class AchievementData
        {
            public string                           internalId;
            public PlatformServiceData[]            platforms;

            [Serializable]
            public class PlatformServiceData
            {
                public GamesServicePlatform         platform;
                public string                       externalId;
            }

            public string GetExternalId()
            {
                // FindLast means that when two entries name the same platform, the later entry
                // wins. Platform comes from the provider that Init creates.
                PlatformServiceData data            = Array.FindLast(platforms, (p) => p.platform == GamesServiceManager.Instance.Platform);
                if (data != null)
                {
                    return data.externalId;
                }

                return string.Empty;
            }
        }

        [Serializable]
        private class LeaderboardData
        {
            public GamesServicePlatform             platform;

            public ExternalIdPair[]                 pairs;

            [Serializable]
            public class ExternalIdPair
            {
                public string                       key;
                public string                       value;
            }

            public string GetExternalId(string key)
            {
                // Keys are compared exactly and are case-sensitive. A missing key yields an empty
                // string.
                ExternalIdPair pair                 = Array.FindLast(pairs, (p) => p.key == key);
                if (pair != null)
                {
                    return pair.value;
                }

                return string.Empty;
            }
        }

        private void OnEnable()
        {
            Instance                                = this;
            // Init creates the provider. OnInitCallback then chains the login.
            GamesServiceManager.Instance.Init(this.OnInitCallback);
        }

        private void OnDisable()
        {
            // Deinit runs before Instance is cleared, and it releases the provider.
            GamesServiceManager.Instance.Deinit();
            Instance                                = null;
        }

        private void OnInitCallback(bool result)
        {
            Debug.Log("GamesServiceController :" + (result ? "Init Complete" : "Init Failed"));

            // Login is attempted whether Init reported success or failure.
            GamesServiceManager.Instance.Login(this.OnLoginCallback);
        }

        private void OnLoginCallback(bool result)
        {
            Debug.Log("GamesServiceController :" + (result ? "Login Complete" : "Login Failed"));
        }

        public void ReportAchievement(string internalAchievementId, long progress, Action<bool> onReportCallback)
        {
            // An internal id that is not in achievementsData becomes an empty external id, and the
            // provider receives it unchanged.
            GamesServiceManager.Instance.ReportAchievement(GetAchievementExternalId(internalAchievementId), progress, onReportCallback);
        }

        public void ReportScore(string internalLeaderboardId, long score, Action<bool> onReportCallback)
        {
            GamesServiceManager.Instance.ReportScore(GetLeaderboardExternalId(internalLeaderboardId), score, onReportCallback);
        }

        private string GetAchievementExternalId(string internalAchievementId)
        {
            AchievementData data                    = Array.FindLast(achievementsData, (d) => d.internalId == internalAchievementId);
            if (data != null)
            {
                return data.GetExternalId();
            }

            return string.Empty;
        }

        private string GetLeaderboardExternalId(string leaderboardId)
        {
            // The table for the current platform is selected first, and then the internal
            // leaderboard key is looked up inside it.
            LeaderboardData data                    = Array.FindLast(leaderboardsData, (d) => d.platform == GamesServiceManager.Instance.Platform);
            if (data != null)
            {
                return data.GetExternalId(leaderboardId);
            }

            return string.Empty;
        }
    }
}
