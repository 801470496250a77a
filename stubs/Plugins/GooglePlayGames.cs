// Stands in for Google Play Games services (GooglePlayGames): sign-in always succeeds; scores, achievements and saved games are kept here.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using Plugins;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform s_instance;
		private bool m_authenticated;
		private readonly SavedGameClient m_savedGame = new SavedGameClient();

		// Best score by leaderboard id, progress by achievement id.
		public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
		public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
		}

		public ISavedGameClient SavedGame
		{
			get { return m_savedGame; }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			CallLog.Add("PlayGamesPlatform", "InitializeInstance");
			// The configuration is ignored, whereas the real plug-in applies it to the client it
			// builds.
			s_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			CallLog.Add("PlayGamesPlatform", "Activate");
			return Instance;
		}

		public void Authenticate(Action<bool> callback)
		{
			CallLog.Add("PlayGamesPlatform", "Authenticate");
			// Sign-in always succeeds at once with no UI, whereas the real plug-in may fail or be
			// cancelled.
			m_authenticated = true;
			callback?.Invoke(true);
		}

		public void SignOut()
		{
			CallLog.Add("PlayGamesPlatform", "SignOut");
			m_authenticated = false;
		}

		public bool IsAuthenticated()
		{
			return m_authenticated;
		}

		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			CallLog.Add("PlayGamesPlatform", "ReportProgress", achievementId, progress);
			if (m_authenticated)
			{
				Achievements[achievementId] = Math.Max(progress, Achievements.GetValueOrDefault(achievementId));
			}
			callback?.Invoke(m_authenticated);
		}

		public void ReportScore(long score, string leaderboardId, Action<bool> callback)
		{
			CallLog.Add("PlayGamesPlatform", "ReportScore", score, leaderboardId);
			if (m_authenticated)
			{
				Scores[leaderboardId] = Scores.TryGetValue(leaderboardId, out long best) ? Math.Max(best, score) : score;
			}
			callback?.Invoke(m_authenticated);
		}

		public void ShowAchievementsUI(Action<UIStatus> callback)
		{
			CallLog.Add("PlayGamesPlatform", "ShowAchievementsUI");
			// No UI is shown and the callback gets UserClosedUI at once, where the plug-in first
			// shows the achievements screen.
			callback?.Invoke(UIStatus.UserClosedUI);
		}

		public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
		{
			CallLog.Add("PlayGamesPlatform", "ShowLeaderboardUI", leaderboardId);
			callback?.Invoke(UIStatus.UserClosedUI);
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}

	public enum DataSource
	{
		ReadCacheOrNetwork
	}

	public enum UIStatus
	{
		UserClosedUI
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime
	}

	public interface ISavedGameMetadata
	{
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	public struct SavedGameMetadataUpdate
	{
		internal TimeSpan m_playedTime;
		internal string m_description;

		public class Builder
		{
			private SavedGameMetadataUpdate m_update;

			public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
			{
				m_update.m_playedTime = playedTime;
				return this;
			}

			public Builder WithUpdatedDescription(string description)
			{
				m_update.m_description = description;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return m_update;
			}
		}
	}

	internal class SavedGameMetadata : ISavedGameMetadata
	{
		internal string m_filename;
		internal byte[] m_data = new byte[0];
	}

	// Saved games by file name; opening a new name creates it empty. An open answers on a later frame, on the game
	// thread, as the plug-in's callbacks do.
	internal class SavedGameClient : ISavedGameClient
	{
		private readonly Dictionary<string, SavedGameMetadata> m_games = new Dictionary<string, SavedGameMetadata>();
		private static readonly List<Action> s_pending = new List<Action>();
		private static Runner s_runner;

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			CallLog.Add("SavedGame", "Open", filename);
			if (!m_games.ContainsKey(filename))
			{
				m_games[filename] = new SavedGameMetadata { m_filename = filename };
			}
			if (s_runner == null)
			{
				s_pending.Clear();
				UnityEngine.GameObject holder = new UnityEngine.GameObject("PlayGamesHelperObject");
				UnityEngine.Object.DontDestroyOnLoad(holder);
				s_runner = holder.AddComponent<Runner>();
			}
			SavedGameMetadata game = m_games[filename];
			s_pending.Add(() => callback(SavedGameRequestStatus.Success, game));
		}

		private class Runner : UnityEngine.MonoBehaviour
		{
			private void Update()
			{
				Action[] due = s_pending.ToArray();
				s_pending.Clear();
				Array.ForEach(due, a => a());
			}
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			CallLog.Add("SavedGame", "ReadBinaryData", ((SavedGameMetadata)metadata).m_filename);
			completedCallback(SavedGameRequestStatus.Success, ((SavedGameMetadata)metadata).m_data);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameMetadata game = (SavedGameMetadata)metadata;
			CallLog.Add("SavedGame", "CommitUpdate", game.m_filename, updatedBinaryData.Length + " bytes", updateForMetadata.m_playedTime, updateForMetadata.m_description);
			game.m_data = updatedBinaryData;
			callback(SavedGameRequestStatus.Success, game);
		}
	}
}
