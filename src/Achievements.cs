/*
 * Keeps the player's stat counters and unlocked achievement ids in one AchievementData object,
 * stored as JSON in stats.json under the persistent data path. Awake loads the file and subscribes
 * to shipyard, battle, server and rating events, whose handlers update counters and unlock
 * achievements by thresholds. Every Set or Add rewrites the file. A new unlock also goes to
 * analytics, a popup and the games service, then is saved and uploaded. When server data arrives,
 * DeserializeData keeps the server copy or the local one by save time and then sends
 * AchievementsLoadedEvent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Utils.GamesService;

public class Achievements : BehaviourSingleton<Achievements>
{
	/// <summary>
	/// Carries no data; it is sent after DeserializeData settles which copy to keep, and after
	/// Clear.
	/// </summary>
	public class AchievementsLoadedEvent : EventManager.IEvent
	{
	}

	/// <summary>
	/// The serialized shape of both the local file and the server upload, so renaming a field
	/// changes the JSON that is read back.
	/// </summary>
	private class AchievementData
	{
		/// <summary>
		/// Unix seconds of the last SaveFile; DeserializeData compares it to decide whether server
		/// data is newer.
		/// </summary>
		public long time;

		public long startTime;

		public string nickname;

		public Dictionary<string, int> stats = new Dictionary<string, int>();

		public List<string> achievements = new List<string>();
	}

	/// <summary>
	/// Catalog entry. UnlockAchievement passes the title string to analytics, with spaces removed,
	/// and to the popup.
	/// </summary>
	public class Achievement
	{
		public string id;

		public string title;

		public string description;
	}

	/// <summary>
	/// Appended straight to Application.persistentDataPath, so the leading slash supplies the path
	/// separator.
	/// </summary>
	private const string FILENAME = "/stats.json";

	/// <summary>
	/// UnlockAchievement finds entries here by id. An id missing from this list is still recorded,
	/// saved and uploaded, but gets no popup, analytics or games-service report.
	/// </summary>
	public static readonly List<Achievement> achievements = new List<Achievement>
	{
		new Achievement
		{
			id = "ws1",
			title = "%ACHIEVEMENT_WS1%",
			description = "%ACHIEVEMENT_WS1_DESC%"
		},
		new Achievement
		{
			id = "ws3",
			title = "%ACHIEVEMENT_WS3%",
			description = "%ACHIEVEMENT_WS3_DESC%"
		},
		new Achievement
		{
			id = "ws5",
			title = "%ACHIEVEMENT_WS5%",
			description = "%ACHIEVEMENT_WS5_DESC%"
		},
		new Achievement
		{
			id = "ws10",
			title = "%ACHIEVEMENT_WS10%",
			description = "%ACHIEVEMENT_WS10_DESC%"
		},
		new Achievement
		{
			id = "ws15",
			title = "%ACHIEVEMENT_WS15%",
			description = "%ACHIEVEMENT_WS15_DESC%"
		},
		new Achievement
		{
			id = "ws25",
			title = "%ACHIEVEMENT_WS25%",
			description = "%ACHIEVEMENT_WS25_DESC%"
		},
		new Achievement
		{
			id = "fss",
			title = "%ACHIEVEMENT_FSS%",
			description = "%ACHIEVEMENT_FSS_DESC%"
		},
		new Achievement
		{
			id = "fsb",
			title = "%ACHIEVEMENT_FSB%",
			description = "%ACHIEVEMENT_FSB_DESC%"
		},
		new Achievement
		{
			id = "sbu50",
			title = "%ACHIEVEMENT_SBU_50%",
			description = "%ACHIEVEMENT_SBU_50_DESC%"
		},
		new Achievement
		{
			id = "sbu100",
			title = "%ACHIEVEMENT_SBU_100%",
			description = "%ACHIEVEMENT_SBU_100_DESC%"
		},
		new Achievement
		{
			id = "sbu250",
			title = "%ACHIEVEMENT_SBU_250%",
			description = "%ACHIEVEMENT_SBU_250_DESC%"
		},
		new Achievement
		{
			id = "sbu1000",
			title = "%ACHIEVEMENT_SBU_1000%",
			description = "%ACHIEVEMENT_SBU_1000_DESC%"
		},
		new Achievement
		{
			id = "sbu5000",
			title = "%ACHIEVEMENT_SBU_5000%",
			description = "%ACHIEVEMENT_SBU_5000_DESC%"
		},
		new Achievement
		{
			id = "sbu10000",
			title = "%ACHIEVEMENT_SBU_10000%",
			description = "%ACHIEVEMENT_SBU_10000_DESC%"
		},
		new Achievement
		{
			id = "lei",
			title = "%ACHIEVEMENT_L1%",
			description = "%ACHIEVEMENT_L1_DESC%"
		},
		new Achievement
		{
			id = "leb",
			title = "%ACHIEVEMENT_L2%",
			description = "%ACHIEVEMENT_L2_DESC%"
		},
		new Achievement
		{
			id = "les",
			title = "%ACHIEVEMENT_L3%",
			description = "%ACHIEVEMENT_L3_DESC%"
		},
		new Achievement
		{
			id = "leg",
			title = "%ACHIEVEMENT_L4%",
			description = "%ACHIEVEMENT_L4_DESC%"
		},
		new Achievement
		{
			id = "lep",
			title = "%ACHIEVEMENT_L5%",
			description = "%ACHIEVEMENT_L5_DESC%"
		},
		new Achievement
		{
			id = "led",
			title = "%ACHIEVEMENT_L6%",
			description = "%ACHIEVEMENT_L6_DESC%"
		},
		new Achievement
		{
			id = "lec",
			title = "%ACHIEVEMENT_L7%",
			description = "%ACHIEVEMENT_L7_DESC%"
		},
		new Achievement
		{
			id = "lem",
			title = "%ACHIEVEMENT_L8%",
			description = "%ACHIEVEMENT_L8_DESC%"
		},
		new Achievement
		{
			id = "tu10",
			title = "%ACHIEVEMENT_TECH_1%",
			description = "%ACHIEVEMENT_TECH_1_DESC%"
		},
		new Achievement
		{
			id = "tu20",
			title = "%ACHIEVEMENT_TECH_2%",
			description = "%ACHIEVEMENT_TECH_2_DESC%"
		},
		new Achievement
		{
			id = "tu30",
			title = "%ACHIEVEMENT_TECH_3%",
			description = "%ACHIEVEMENT_TECH_3_DESC%"
		},
		new Achievement
		{
			id = "tu40",
			title = "%ACHIEVEMENT_TECH_4%",
			description = "%ACHIEVEMENT_TECH_4_DESC%"
		},
		new Achievement
		{
			id = "tu50",
			title = "%ACHIEVEMENT_TECH_5%",
			description = "%ACHIEVEMENT_TECH_5_DESC%"
		},
		new Achievement
		{
			id = "bhls",
			title = "%ACHIEVEMENT_BHLS%",
			description = "%ACHIEVEMENT_BHLS_DESC%"
		},
		new Achievement
		{
			id = "ltlls",
			title = "%ACHIEVEMENT_LTLLS%",
			description = "%ACHIEVEMENT_LTLLS_DESC%"
		},
		new Achievement
		{
			id = "sbf2m",
			title = "%ACHIEVEMENT_SBF2M%",
			description = "%ACHIEVEMENT_SBF2M_DESC%"
		},
		new Achievement
		{
			id = "bsws",
			title = "%ACHIEVEMENT_BSWS%",
			description = "%ACHIEVEMENT_BSWS_DESC%"
		}
	};

	/// <summary>
	/// LoadFile, DeserializeData and Clear replace this object as a whole, so other code should not
	/// keep a reference to it.
	/// </summary>
	private AchievementData m_data = new AchievementData();

	private static Action<bool> s_reportCallback;

	// The time of the stats file as the game started, before this run saves it.
	private long m_fileTime;

	/// <summary>
	/// Only an instance that base.Awake has not flagged m_isDestroyed loads and subscribes.
	/// m_fileTime is read right after LoadFile, before any handler can call SaveFile and restamp
	/// time with the current clock. With no file, it stays 0.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		if (!m_isDestroyed)
		{
			LoadFile();
			m_fileTime = m_data.time;
			EventManager.Attach<Shipyard.ShipBuiltEvent>(OnShipBuilt);
			EventManager.Attach<Shipyard.ShipSoldEvent>(OnShipSold);
			EventManager.Attach<BattleManager.BattleWonEvent>(OnBattleWon);
			EventManager.Attach<BattleManager.BattleLostEvent>(OnBattleLost);
			EventManager.Attach<BattleManager.ShipDestroyedEvent>(OnShipDestroyed);
			EventManager.Attach<BattleManager.ShipLostEvent>(OnShipLost);
			EventManager.Attach<ServerManager.UnlockedTechsLoaded>(OnTechsLoaded);
			EventManager.Attach<BattleManager.RatingChangedEvent>(OnRatingChanged);
		}
	}

	/// <summary>
	/// This list must match the Attach calls in Awake, or handlers stay registered on a destroyed
	/// object.
	/// </summary>
	private void OnDestroy()
	{
		if (!m_isDestroyed)
		{
			EventManager.Detach<Shipyard.ShipBuiltEvent>(OnShipBuilt);
			EventManager.Detach<Shipyard.ShipSoldEvent>(OnShipSold);
			EventManager.Detach<BattleManager.BattleWonEvent>(OnBattleWon);
			EventManager.Detach<BattleManager.BattleLostEvent>(OnBattleLost);
			EventManager.Detach<BattleManager.ShipDestroyedEvent>(OnShipDestroyed);
			EventManager.Detach<BattleManager.ShipLostEvent>(OnShipLost);
			EventManager.Detach<ServerManager.UnlockedTechsLoaded>(OnTechsLoaded);
			EventManager.Detach<BattleManager.RatingChangedEvent>(OnRatingChanged);
		}
	}

	/// <summary>
	/// TopRating only rises. A missing key reads as 0.
	/// </summary>
	private void OnRatingChanged(BattleManager.RatingChangedEvent e)
	{
		if (e.rating > Get("TopRating"))
		{
			Set("TopRating", e.rating);
		}
	}

	public int GetMaxRating()
	{
		return 0;
	}

	public void SetSeenShip(int value)
	{
		Set("ShipSeen", value);
	}

	/// <summary>
	/// A key that was never set reads as 0, so this returns true until SetSeenShip stores a nonzero
	/// value.
	/// </summary>
	public bool HasNewShip()
	{
		return Get("ShipSeen") == 0;
	}

	/// <summary>
	/// Stores the server's count instead of adding to it. The thresholds add up: 35 techs calls
	/// tu10, tu20 and tu30. Ids that are already unlocked return early in UnlockAchievement.
	/// </summary>
	private void OnTechsLoaded(ServerManager.UnlockedTechsLoaded e)
	{
		int techsUnlocked = e.unlockList.Count;
		Set("TechsUnlocked", techsUnlocked);
		if (techsUnlocked >= 10)
		{
			UnlockAchievement("tu10");
		}
		if (techsUnlocked >= 20)
		{
			UnlockAchievement("tu20");
		}
		if (techsUnlocked >= 30)
		{
			UnlockAchievement("tu30");
		}
		if (techsUnlocked >= 40)
		{
			UnlockAchievement("tu40");
		}
		if (techsUnlocked >= 50)
		{
			UnlockAchievement("tu50");
		}
	}

	private void OnShipLost(BattleManager.ShipLostEvent e)
	{
		Add("ShipsLost");
	}

	private void OnShipDestroyed(BattleManager.ShipDestroyedEvent e)
	{
		// Add returns the new total. At the 100th kill, sbu50 and sbu100 are both requested, and
		// sbu50 is skipped if it is already held.
		int shipsDestroyed = Add("ShipsDestroyed");
		if (shipsDestroyed >= 50)
		{
			UnlockAchievement("sbu50");
		}
		if (shipsDestroyed >= 100)
		{
			UnlockAchievement("sbu100");
		}
		if (shipsDestroyed >= 250)
		{
			UnlockAchievement("sbu250");
		}
		if (shipsDestroyed >= 1000)
		{
			UnlockAchievement("sbu1000");
		}
		if (shipsDestroyed >= 5000)
		{
			UnlockAchievement("sbu5000");
		}
		if (shipsDestroyed >= 10000)
		{
			UnlockAchievement("sbu10000");
		}
	}

	/// <summary>
	/// The achievement checks come before the counters change. WinStreak goes up here and goes back
	/// to 0 only in OnBattleLost, so a streak carries over between sessions through the file.
	/// </summary>
	private void OnBattleWon(BattleManager.BattleWonEvent e)
	{
		if (e.shipDiff < -8)
		{
			UnlockAchievement("bhls");
		}
		if (e.duration > 120f)
		{
			UnlockAchievement("sbf2m");
		}
		if (e.enemyCount > 1)
		{
			UnlockAchievement("bsws");
		}
		Add("BattlesWon");
		int winStreak = Add("WinStreak");
		if (winStreak >= 1)
		{
			UnlockAchievement("ws1");
		}
		if (winStreak >= 3)
		{
			UnlockAchievement("ws3");
		}
		if (winStreak >= 5)
		{
			UnlockAchievement("ws5");
		}
		if (winStreak >= 10)
		{
			UnlockAchievement("ws10");
		}
		if (winStreak >= 15)
		{
			UnlockAchievement("ws15");
		}
		if (winStreak >= 25)
		{
			UnlockAchievement("ws25");
		}
	}

	private void OnBattleLost(BattleManager.BattleLostEvent e)
	{
		DebugWrapper.Log("diff " + e.shipDiff);
		if (e.shipDiff > 8)
		{
			UnlockAchievement("ltlls");
		}
		// Breaks the streak, so the next win starts counting again from 1.
		Set("WinStreak", 0);
		Add("BattlesLost");
	}

	private void OnShipSold(Shipyard.ShipSoldEvent e)
	{
		if (Add("ShipsSold") >= 1)
		{
			UnlockAchievement("fss");
		}
	}

	private void OnShipBuilt(Shipyard.ShipBuiltEvent e)
	{
		if (Add("ShipsBuilt") >= 1)
		{
			UnlockAchievement("fsb");
		}
	}

	/// <summary>
	/// Public entry for outside code. It goes through the same guards, save and upload as the
	/// event-driven unlocks.
	/// </summary>
	public void UnlockLeagueAchievement(string achievementId)
	{
		UnlockAchievement(achievementId);
	}

	private void UnlockAchievement(string achievementId)
	{
		// While fakeStatistics is on, nothing is recorded, saved or uploaded.
		if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
		{
			return;
		}
		if (m_data.achievements.Contains(achievementId))
		{
			return;
		}
		// The id is stored before the catalog lookup, so the save and upload below happen for any
		// new id.
		m_data.achievements.Add(achievementId);
		Achievement achievement = achievements.Find((Achievement e) => e.id == achievementId);
		if (achievement != null)
		{
			string titleKey = achievement.title.Replace(" ", string.Empty);
			BehaviourSingleton<AnalyticsManager>.Instance.TrackAchievement(titleKey);
			BehaviourSingleton<AchievementPopupper>.Instance.ShowPopup(achievement.title);
		    UnityEngine.Debug.Log("Reporting Achievement Complete : " + achievementId);

            // The games-service report is skipped when no controller exists. The unlock is still
            // kept locally and uploaded.
            if (GamesServiceController.Instance != null)
		    {
				GamesServiceController.Instance.ReportAchievement(achievementId, 100, (bool result) => {
					Debug.Log ("Games Service : Achievement Reported");
				});
		    }         
		}
		SaveFile();
		UploadFile();
	}

	public bool IsUnlocked(string achievementId)
	{
		return m_data.achievements.Contains(achievementId);
	}

	/// <summary>
	/// A missing key is inserted as 0 but not saved. Get changes stats, and the change is written
	/// with the next SaveFile.
	/// </summary>
	public int Get(string key)
	{
		AssertStats(key);
		return m_data.stats[key];
	}

	/// <summary>
	/// Saves the file on every call and returns the stored value.
	/// </summary>
	public int Set(string key, int amount)
	{
		AssertStats(key);
		m_data.stats[key] = amount;
		SaveFile();
		return m_data.stats[key];
	}

	/// <summary>
	/// Adds amount, 1 by default, saves, and returns the new total. Handlers compare this total
	/// with their thresholds.
	/// </summary>
	private int Add(string key, int amount = 1)
	{
		AssertStats(key);
		m_data.stats[key] += amount;
		SaveFile();
		return m_data.stats[key];
	}

	private void AssertStats(string key)
	{
		if (!m_data.stats.ContainsKey(key))
		{
			m_data.stats.Add(key, 0);
		}
	}

	/// <summary>
	/// Returns false and leaves m_data unchanged when the file is missing.
	/// </summary>
	public bool LoadFile()
	{
		if (File.Exists(Application.persistentDataPath + FILENAME))
		{
			string data = File.ReadAllText(Application.persistentDataPath + FILENAME);
			m_data = JsonConvert.DeserializeObject<AchievementData>(data);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stamps nickname and the current time on every write, so time always marks the last local
	/// save.
	/// </summary>
	public void SaveFile()
	{
		m_data.nickname = PlayerData.nickname;
		m_data.time = UnixTimeNow();
		string value = JsonConvert.SerializeObject(m_data);
		File.WriteAllText(Application.persistentDataPath + FILENAME, value);
	}

	/// <summary>
	/// Whole seconds since 1970-01-01; the cast drops any fraction.
	/// </summary>
	public long UnixTimeNow()
	{
		return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
	}

	/// <summary>
	/// Only changes memory. The value is written with the next SaveFile.
	/// </summary>
	public void RegisterStartTime()
	{
		m_data.startTime = UnixTimeNow();
	}

	public long TimeFromStart()
	{
		return UnixTimeNow() - m_data.startTime;
	}

	/// <summary>
	/// Sends the object as it is now. time and nickname are not restamped here, so they keep the
	/// values from the last SaveFile.
	/// </summary>
	public void UploadFile()
	{
		BehaviourSingleton<ServerManager>.Instance.SaveAchievements(JsonConvert.SerializeObject(m_data));
	}

	/// <summary>
	/// Example: the file had time 1000 at startup. Server time 1200 means the server copy is
	/// adopted and saved locally, which restamps its time to now. Server time 1000 or less means
	/// the local copy is uploaded instead. Gender is read from the stat in either case, and is 0 if
	/// it was never set.
	/// </summary>
	internal void DeserializeData(string data)
	{
		AchievementData server = JsonConvert.DeserializeObject<AchievementData>(data);
		if (server.time > m_fileTime)
		{
			m_data = server;
			SaveFile();
		}
		else
		{
			UploadFile();
		}
		PlayerData.gender = (PlayerData.Genders)Get("gender");
		EventManager.Send(new AchievementsLoadedEvent());
	}

	/// <summary>
	/// Resets memory and deletes the file without uploading. m_fileTime keeps its startup value.
	/// </summary>
	internal void Clear()
	{
		m_data = new AchievementData();
		File.Delete(Application.persistentDataPath + FILENAME);
		EventManager.Send(new AchievementsLoadedEvent());
	}
}
