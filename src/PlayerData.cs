/*
 * Shared static player state. It works out leagues and level-ups, and keeps up to twenty recent
 * opponent names in PlayerPrefs, newest first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The local copy of the player's state, filled from the server's answers.
public static class PlayerData
{
	public enum Genders
	{
		Nothing,
		/// <summary>
		/// An alias, so Unknown and Nothing are the same value, 0.
		/// </summary>
		Unknown = Nothing,
		Male,
		Female
	}

	public class LeagueData
	{
		public int minRating;
		public string name;
		public string shareImageUrl;
	}

	private const string ENEMY_NAMES_KEY = "EnemyNames";
	private const int ENEMY_NAMES_KEPT = 20;

	public static string nickname = "default";
	public static string title;
	public static Genders gender { get; set; }
	public static int rating { get; set; }
	public static int playerLevel { get; set; } = 1;
	public static long playerExperience { get; set; }
	public static int softCurrency { get; set; }
	public static int hardCurrency { get; set; }
	public static float FFATimer { get; set; }
	public static List<string> FFAShips = new List<string>();
	public static List<string> techUnlocks = new List<string>();
	// Ascending minRating.
	public static List<LeagueData> leagueData = new List<LeagueData>();

	/// <summary>
	/// Gives the last league whose minRating is at most rating. With minRatings 0, 1000 and 2000, a
	/// rating of 1500 gives the 1000 league. A rating below every minRating gives null.
	/// </summary>
	public static LeagueData GetLeagueForRating(int rating)
	{
		LeagueData league = null;
		foreach (LeagueData data in leagueData)
		{
			if (data.minRating <= rating)
			{
				league = data;
			}
		}
		return league;
	}

	public static void AddExperience(long experience)
	{
		playerExperience += experience;
		long requirement = Settings.Instance.GetXPRequirementForLevel(playerLevel + 1);
		// Loops so that one gain can cross several levels and carry the remainder. For example,
		// 250 experience with requirements of 100 and then 120 gives two levels and leaves 30.
		while (playerExperience >= requirement)
		{
			playerExperience -= requirement;
			playerLevel++;
			requirement = Settings.Instance.GetXPRequirementForLevel(playerLevel + 1);
		}
	}

	// The opponents met are kept across runs, to name those the server fought while the player was away.
	public static void InsertEnemyName(string name)
	{
		List<string> names = new List<string>(GetEnemyNames());
		names.Insert(0, name);
		PlayerPrefs.SetString(ENEMY_NAMES_KEY, string.Join("\n", names.GetRange(0, Math.Min(names.Count, ENEMY_NAMES_KEPT))));
	}

	public static string GetEnemyName()
	{
		string[] names = GetEnemyNames();
		return names.Length > 0 ? names[UnityEngine.Random.Range(0, names.Length)] : string.Empty;
	}

	private static string[] GetEnemyNames()
	{
		return PlayerPrefs.GetString(ENEMY_NAMES_KEY).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
	}
}
