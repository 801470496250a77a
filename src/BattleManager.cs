/*
 * Runs one battle from start to result. A StartBattleEvent stores both sides' slot data and a
 * fresh recorder, then loads the battle scene; after a four-second versus intro every ship is
 * spawned, placed and started. While the battle runs, Update counts time and raises the damage
 * multiplier, and ships report back through ShipDestroyed, GunsDestroyed and LastDamageDone.
 * GameOver records the losing side, sends win or loss events and hands the replay to the server,
 * or raises a zero reward locally. The resulting BattleRewardEvent fills the result popup and
 * updates currency, rating and experience, and the exit methods destroy the ships and return to
 * the menu once timers are fetched.
 */
using Newtonsoft.Json;
using ShipBuilding;
using ShipBuilding.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UI.Popup;
using UnityEngine;
using Utils.GamesService;

public class BattleManager : BehaviourSingleton<BattleManager>
{
	public class RatingChangedEvent : EventManager.IEvent
	{
		public int rating;
	}

	public class BattleWonEvent : EventManager.IEvent
	{
		public int shipDiff;

		public float duration;

		public int enemyCount;
	}

	public class BattleLostEvent : EventManager.IEvent
	{
		public int shipDiff;
	}

	public class ShipLostEvent : EventManager.IEvent
	{
	}

	public class ShipDestroyedEvent : EventManager.IEvent
	{
	}

	public class StartBattleEvent : EventManager.IEvent
	{
		public Shipyard.SlotData playerData;

		public Shipyard.SlotData enemyData;

		public int rerolls;
	}

	/// <summary>
	/// Side values stored in Ship.side and passed to GameOver as the losing side; FRIEND_SIDE is
	/// the player's team.
	/// </summary>
	public const int FRIEND_SIDE = 9;

	public const int ENEMY_SIDE = 8;

	[SerializeField]
	private Ship m_shipPrefab;

	/// <summary>
	/// Starts at -1, which matches neither side, so PlayerWonLastMatch is false until a battle has
	/// ended.
	/// </summary>
	private int m_losingSide = -1;

	private bool m_isGameOver;

	private int m_battleSlot;

	/// <summary>
	/// The live lists shrink as ShipDestroyed removes ships. The startup lists keep the full
	/// roster, so GameOver can still read each side's main ship at index 0.
	/// </summary>
	private List<Ship> m_enemies;

	private List<Ship> m_allies;

	private List<Ship> m_enemiesStartup;

	private List<Ship> m_alliesStartup;

	private List<Ship> m_allShips;

	private Shipyard.SlotData m_playerData;

	private Shipyard.SlotData m_enemyData;

	private BattleRecorder m_recorder;

	/// <summary>
	/// Number of ships per side that carry guns, counted in InitBattle. GunsDestroyed decrements
	/// these and ends the battle when one reaches zero.
	/// </summary>
	private int m_gunnedEnemyShips;

	private int m_gunnedPlayerShips;

	/// <summary>
	/// Set when GameOver receives a reason. After that, LastDamageDone stops overwriting the
	/// killing blow name and category; OnStartBattle clears it again.
	/// </summary>
	private bool m_destructionReasonLocked;

	private string m_playerShipName;

	private string m_enemyName = "default";

	/// <summary>
	/// Becomes the result label in OnBattleReward unless the reward reports an error or cheating.
	/// </summary>
	private string m_killingBlowName = "None";

	/// <summary>
	/// Selects the tip that OnBattleReward shows after a loss.
	/// </summary>
	private ModuleCategories m_killingModuleCategory = ModuleCategories.Engine;

	private bool m_isPracticeMatch;

	private bool m_canSellLastShip;

	private int m_lastShipSellHardReward;

	private int m_canSellSlot;

	private bool m_newCanSellShip;

	private int m_rerolls;

	private int m_levelDiff;

	private string m_originalPlayerData;

	private string m_originalSupportData;

	[NonSerialized]
	public float m_battleDuration;

	[NonSerialized]
	public int m_originalEnemyCount;

	[SerializeField]
	private float m_battleStartDistanceMultiplier = 10f;

	[SerializeField]
	private float m_battleStartSidewayOffset = 25f;

	private string m_playerShipDisplayName;

	private string m_enemyShipDisplayName;

	private float m_thumbnailTimer = 1f;

	private bool m_calculateVideoTimer;

	private float m_videoTimer;

	private int m_shipEmptySlot;

	public bool shipEmptied;

	private int m_shipEmptyHard;

	/// <summary>
	/// Reset to 1 at each battle start and raised in Update once the battle passes
	/// Settings.suddenStartTimer.
	/// </summary>
	private float m_dmgMultiplier;

	/// <summary>
	/// Keeps Escape from opening a second forfeit popup. It is cleared when the player declines or
	/// when a new battle starts.
	/// </summary>
	private bool m_forfeitPopupOn;

	public string originalData
	{
		get
		{
			return m_originalPlayerData;
		}
	}

	public string originalSupportData
	{
		get
		{
			return m_originalSupportData;
		}
	}

	public string enemyName
	{
		get
		{
			return m_enemyName;
		}
	}

	public int battleSlot
	{
		get
		{
			return m_battleSlot;
		}
	}

	public bool isPracticeMatch
	{
		get
		{
			return m_isPracticeMatch;
		}
	}

	public bool canSellLastShip
	{
		get
		{
			return m_canSellLastShip;
		}
		set
		{
			m_canSellLastShip = value;

		}
	}

	public int lastShipSellHardReward
	{
		get
		{
			return m_lastShipSellHardReward;
		}
	}

	public int canSellSlot
	{
		get
		{
			return m_canSellSlot;
		}
	}

	public bool newCanSellShip
	{
		get
		{
			return m_newCanSellShip;
		}
		set
		{
			m_newCanSellShip = value;
		}
	}

	private void OnEnable()
	{
		EventManager.Attach<StartBattleEvent>(OnStartBattle);
		EventManager.Attach<ServerManager.BattleRewardEvent>(OnBattleReward);
	}

	private void OnDisable()
	{
		EventManager.Detach<StartBattleEvent>(OnStartBattle);
		EventManager.Detach<ServerManager.BattleRewardEvent>(OnBattleReward);
	}

	/// <summary>
	/// Resets per-battle state and creates the recorder, which subscribes to module destruction in
	/// its constructor. GameOver detaches that subscription again.
	/// </summary>
	private void OnStartBattle(StartBattleEvent e)
	{
		m_forfeitPopupOn = false;
		m_dmgMultiplier = 1f;
		m_destructionReasonLocked = false;
		m_playerData = e.playerData;
		m_enemyData = e.enemyData;
		m_rerolls = e.rerolls;
		m_recorder = new BattleRecorder(JsonConvert.SerializeObject(m_playerData), JsonConvert.SerializeObject(m_enemyData));
		// The listener removes itself on the first scene change, so a change to any other scene
		// drops it without starting the battle.
		EventManager.Attach<UI.Doors.SceneChangedEvent>(OnSceneLoaded);
		BehaviourSingleton<UI.Doors>.Instance.CloseAndChangeScene("BattleScene");
	}

	private void OnSceneLoaded(UI.Doors.SceneChangedEvent e)
	{
		EventManager.Detach<UI.Doors.SceneChangedEvent>(OnSceneLoaded);
		if (e.scene.Equals("BattleScene"))
		{
			DebugWrapper.Log("Start battle versus coroutine");
			StartCoroutine(VersusRoutine());
			m_calculateVideoTimer = true;
			m_videoTimer = 1f;
		}
	}

	/// <summary>
	/// Uses "You" as the player's name while the nickname is still "default". Waits four seconds
	/// for the intro to play before the meters are shown and the ships spawn.
	/// </summary>
	private IEnumerator VersusRoutine()
	{
		FirstTimeFlow.FlowData fd = BehaviourSingleton<FirstTimeFlow>.Instance.data;
		if (fd.OnBattleStart != null)
		{
			fd.OnBattleStart();
		}
		string playerName = (!PlayerData.nickname.Equals("default")) ? PlayerData.nickname : "You";
		m_enemyName = m_enemyData.playerName;
		PlayerData.InsertEnemyName(m_enemyName);
		CreateVersusIntro(m_enemyData.main, m_playerData.main, m_enemyName, playerName);
		yield return new WaitForSeconds(4f);
		GameObject.Find("UI").GetComponent<Animator>().Play("ShowBattleMeters");
		InitBattle();
	}

	/// <summary>
	/// Enemies are spawned before the player, and InstantiateShips adds the main ship before its
	/// supports, so index 0 of each list is that side's main ship. The main ships face each other
	/// along y: the player below and the enemy above, turned 180 degrees. Each sits gridSize.y
	/// times the multiplier from the origin (e.g. 8 * 10 = 80 units) with a random x offset inside
	/// the sideways range.
	/// </summary>
	private void InitBattle()
	{
		m_battleDuration = 0f;
		m_isGameOver = false;
		m_allShips = new List<Ship>();
		m_allies = new List<Ship>();
		m_enemies = new List<Ship>();
		m_enemiesStartup = new List<Ship>();
		m_alliesStartup = new List<Ship>();
		InstantiateShips(true, m_enemyData);
		InstantiateShips(false, m_playerData);
		List<Ship> list = new List<Ship>();
		list.Add(m_allies[0]);
		list.Add(m_enemies[0]);
		NonPersistentSingleton<BattleCameraController>.Instance.SetShips(list.ToArray());
		m_allies[0].transform.position = Vector3.right * 100f;
		Ship playerShip = m_allies[0];
		Ship enemyShip = m_enemies[0];
		m_playerShipDisplayName = playerShip.GetName();
		m_enemyShipDisplayName = enemyShip.GetName();
		// This is positive when the player's ship needs a higher level than the enemy's. It is
		// sent as shipDiff in both the win and the loss events.
		m_levelDiff = playerShip.requiredLevel - enemyShip.requiredLevel;
		m_originalEnemyCount = m_enemies.Count;
		playerShip.isMainPlayer = true;
		float playerDistance = playerShip.gridSize.y * m_battleStartDistanceMultiplier;
		float enemyDistance = enemyShip.gridSize.y * m_battleStartDistanceMultiplier;
		Vector3 playerEntry = new Vector3(UnityEngine.Random.Range(-m_battleStartSidewayOffset, m_battleStartSidewayOffset), -playerDistance, -1f);
		Vector3 enemyEntry = new Vector3(UnityEngine.Random.Range(-m_battleStartSidewayOffset, m_battleStartSidewayOffset), enemyDistance, 1f);
		playerShip.transform.position = playerEntry;
		enemyShip.transform.position = enemyEntry;
		enemyShip.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
		PlaceSupports(playerShip, m_allies);
		PlaceSupports(enemyShip, m_enemies);
		m_gunnedEnemyShips = 0;
		m_gunnedPlayerShips = 0;
		float enemyDPS = 0f;
		float playerDPS = 0f;
		float enemySpeed = 0f;
		float playerSpeed = 0f;
		long playerMass = 0L;
		long enemyMass = 0L;
		long playerHp = 0L;
		long enemyHp = 0L;
		// Each ship gets the opposing live list as its targets. The summed stats and the enemy
		// cell count go to the recorder as the battle's start values.
		for (int i = 0; i < m_allies.Count; i++)
		{
			Ship ally = m_allies[i];
			ally.SetEnemies(m_enemies);
			ally.StartBattle(FRIEND_SIDE);
			playerDPS += ally.GetDPS();
			playerSpeed += ally.GetSpeed();
			playerMass += ally.GetMass();
			playerHp += ally.GetHP();
			if (ally.HasGuns())
			{
				m_gunnedPlayerShips++;
			}
		}
		int enemyCellCount = 0;
		for (int j = 0; j < m_enemies.Count; j++)
		{
			Ship enemy = m_enemies[j];
			enemy.SetEnemies(m_allies);
			enemy.StartBattle(ENEMY_SIDE);
			enemyDPS += enemy.GetDPS();
			enemySpeed += enemy.GetSpeed();
			enemyMass += enemy.GetMass();
			enemyHp += enemy.GetHP();
			enemyCellCount += enemy.GetRealCellCount;
			if (enemy.HasGuns())
			{
				m_gunnedEnemyShips++;
			}
		}
		m_playerShipName = m_allies[0].blueprintId;
		m_recorder.SetStartValues(playerDPS, enemyDPS, playerSpeed, enemySpeed, playerMass, enemyMass, playerHp, enemyHp, enemyCellCount);
	}

	/// <summary>
	/// Skips index 0, the mothership, and lines supports up along x on alternating sides with
	/// growing spacing: index 1 at +5, index 2 at -10, index 3 at +15. Every support takes the
	/// mothership's rotation, so the mothership must be placed first.
	/// </summary>
	private void PlaceSupports(Ship mothership, List<Ship> supports)
	{
		int supportNumber = 1;
		float spacing = 5f;
		for (int i = 1; i < supports.Count; i++)
		{
			Ship ship = supports[i];
			float direction = (supportNumber % 2 == 0) ? (-1f) : 1f;
			ship.transform.position = mothership.transform.position + new Vector3(supportNumber * spacing * direction, 0f, 0f);
			ship.transform.rotation = mothership.transform.rotation;
			supportNumber++;
		}
	}

	/// <summary>
	/// Reads only the "blueprint" key from each ship's JSON to look up the names shown in the
	/// intro. A JSON without that key makes the dictionary indexer throw.
	/// </summary>
	private void CreateVersusIntro(string enemyData, string playerData, string enemyName, string playerName)
	{
		Dictionary<string, object> playerShipData = JsonConvert.DeserializeObject<Dictionary<string, object>>(playerData, new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.None
		});
		Dictionary<string, object> enemyShipData = JsonConvert.DeserializeObject<Dictionary<string, object>>(enemyData, new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.None
		});
		Data.Blueprint playerBlueprint = BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint((string)playerShipData["blueprint"]);
		Data.Blueprint enemyBlueprint = BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint((string)enemyShipData["blueprint"]);
		NonPersistentSingleton<BattleIntro>.Instance.Init(enemyBlueprint.name, enemyBlueprint.name, playerBlueprint.name, playerBlueprint.name, enemyName, playerName);
	}

	/// <summary>
	/// The number of supports comes from the main ship's blueprint. Every support is built from the
	/// same support string with no mods, and an empty support string spawns none.
	/// </summary>
	private void InstantiateShips(bool enemySide, Shipyard.SlotData data)
	{
		Dictionary<string, object> shipData = JsonConvert.DeserializeObject<Dictionary<string, object>>(data.main, new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.None
		});
		int supportShipCount = BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint((string)shipData["blueprint"]).supportShipCount;
		InstantiateShip(data.main, enemySide, false, data.mods);
		if (data.support != string.Empty)
		{
			for (int i = 0; i < supportShipCount; i++)
			{
				InstantiateShip(data.support, enemySide, true, 0);
			}
		}
	}

	/// <summary>
	/// Every spawned ship goes into the all-ships list, which pausing and cleanup use, and into
	/// both the live and the startup list of its side.
	/// </summary>
	private void InstantiateShip(string dataString, bool enemySide, bool isSupport, int mods)
	{
		Ship ship = UnityEngine.Object.Instantiate(m_shipPrefab);
		ship.isSupport = isSupport;
		ship.side = ((!enemySide) ? FRIEND_SIDE : ENEMY_SIDE);
		ship.mods = mods;
		ship.LoadData(dataString, true, false);
		m_allShips.Add(ship);
		if (enemySide)
		{
			m_enemies.Add(ship);
			m_enemiesStartup.Add(ship);
		}
		else
		{
			m_allies.Add(ship);
			m_alliesStartup.Add(ship);
		}
	}

	public void CancelForfeit()
	{
		m_forfeitPopupOn = false;
	}

	/// <summary>
	/// Sets "Forfeit" as the killing blow name, then ends the battle with the player's side as the
	/// loser.
	/// </summary>
	public void Forfeit()
	{
		m_killingBlowName = "Forfeit";
		m_killingModuleCategory = ModuleCategories.Engine;
		GameOver(FRIEND_SIDE);
	}

	/// <summary>
	/// Picks the most common of the energy, missile and ballistic modules. Ties fall through to the
	/// later branch: energy 2, missile 1, ballistic 2 gives Ballistic, and energy 3, missile 3,
	/// ballistic 1 gives Missile. The distribution must contain all three keys.
	/// </summary>
	private ModuleCategories GetFavoriteWeapon(Ship ship)
	{
		Dictionary<ModuleCategories, int> moduleDistributionData = ship.GetModuleDistributionData();
		int energyCount = moduleDistributionData[ModuleCategories.Energy];
		int missileCount = moduleDistributionData[ModuleCategories.Missile];
		int ballisticCount = moduleDistributionData[ModuleCategories.Ballistic];
		ModuleCategories result = ModuleCategories.All;
		result = ((energyCount > missileCount) ? ((energyCount > ballisticCount) ? ModuleCategories.Energy : ModuleCategories.Ballistic) : ((missileCount > ballisticCount) ? ModuleCategories.Missile : ModuleCategories.Ballistic));
		return result;
	}

	/// <summary>
	/// Outside practice this first reports both main ships and their favorite weapons to tracking
	/// and analytics. A non-null reason becomes the locked killing blow name. Setting m_isGameOver
	/// stops Update's timers and keeps ShipDestroyed and GunsDestroyed from calling this again.
	/// </summary>
	public void GameOver(int losingSide, string reason = null)
	{
		m_thumbnailTimer = 2f;
		if (!m_isPracticeMatch)
		{
			BehaviourSingleton<TrackerManager>.Instance.PrepareEvent(TrackEventName.TE_BattleArena);
			Ship playerShip = m_alliesStartup[0];
			ModuleCategories favoriteWeapon = GetFavoriteWeapon(playerShip);
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("WeaponsMy", favoriteWeapon.ToString());
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("ShipMy", playerShip.blueprintId);
			Ship enemyShip = m_enemiesStartup[0];
			favoriteWeapon = GetFavoriteWeapon(enemyShip);
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("WeaponsEnemy", favoriteWeapon.ToString());
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("ShipEnemy", enemyShip.blueprintId);
			string eventParam = (losingSide != ENEMY_SIDE) ? "Lose" : "Win";
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("Result", eventParam);
			BehaviourSingleton<TrackerManager>.Instance.FlushPreparedEvent();
			BehaviourSingleton<AnalyticsManager>.Instance.TrackBattleEnd(m_playerShipName, losingSide == ENEMY_SIDE, m_rerolls);
		}
		GameObject.Find("UI").GetComponent<Animator>().Play("HideBattleMeters");
		if (reason != null)
		{
			m_killingBlowName = reason;
			m_destructionReasonLocked = true;
		}
		m_isGameOver = true;
		m_losingSide = losingSide;
		if (losingSide == ENEMY_SIDE)
		{
			EventManager.Send(new BattleWonEvent
			{
				shipDiff = m_levelDiff,
				duration = m_battleDuration,
				enemyCount = m_originalEnemyCount
			});
		}
		else
		{
			EventManager.Send(new BattleLostEvent
			{
				shipDiff = m_levelDiff
			});
		}
		// Only a win reports the current rating as a score.
		if (losingSide == ENEMY_SIDE)
		{
			Utils.GamesService.GamesServiceManager.Instance.ReportScore("rating", PlayerData.rating, delegate (bool result)
			{
				UnityEngine.Debug.Log("Games Service Score Reported With Result : " + result);
			});
		}
		// The recorder stops counting module losses here. Its result is true whenever the player's
		// side was not the loser.
		m_recorder.DetachEventListeners();
		m_recorder.GameEnd(losingSide != FRIEND_SIDE);
		string replay = m_recorder.GetReplay();
		// Online matches send the replay to the server, whose reply raises BattleRewardEvent;
		// online practice skips rewards and leaves at once. With local enemies or fake statistics,
		// a zero-gain reward that keeps the current rating is raised directly, so OnBattleReward
		// still runs.
		if (!BehaviourSingleton<ServerManager>.Instance.UseLocalEnemies && !BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
		{
			if (!m_isPracticeMatch)
			{
				BehaviourSingleton<ServerManager>.Instance.CashRewardForBattle(replay);
			}
			else
			{
				ExitPractice();
			}
		}
		else
		{
			EventManager.Send(new ServerManager.BattleRewardEvent
			{
				softGain = 0,
				hardGain = 0,
				experienceGain = 0L,
				rating = PlayerData.rating
			});
		}
		foreach (Ship allShip in m_allShips)
		{
			allShip.isGameOver = true;
		}
	}

	/// <summary>
	/// While the battle runs, time accumulates, and past Settings.suddenStartTimer the damage
	/// multiplier rises linearly. With an increase of 0.1 per second, it reaches 2.0 ten seconds
	/// after that point.
	/// </summary>
	private void Update()
	{
		if (!m_isGameOver)
		{
			m_battleDuration += Time.deltaTime;
			if (m_battleDuration >= BehaviourSingleton<Settings>.Instance.suddenStartTimer)
			{
				m_dmgMultiplier += BehaviourSingleton<Settings>.Instance.suddenDpsIncrease * Time.deltaTime;
			}
			// Escape opens the forfeit popup only in the battle scene and only once.
			if (Input.GetKeyDown(KeyCode.Escape) && !m_forfeitPopupOn && Application.loadedLevelName == "BattleScene")
			{
				m_forfeitPopupOn = true;
				BehaviourSingleton<PopupManager>.Instance.ShowYesNoPopup("%FORFEIT%", "%FORFEIT_REALLY%", "%YES%", "%NO%", Forfeit, CancelForfeit, true);
			}
		}
	}

	/// <summary>
	/// The label is the killing blow name unless the reply flags an error, and a cheater flag
	/// overrides both. The tip stays empty unless the player's side lost. When the first-time flow
	/// fakes results, the flow's gains and fake counters are used in place of the server's
	/// experience.
	/// </summary>
	private void OnBattleReward(ServerManager.BattleRewardEvent e)
	{
		BehaviourSingleton<PopupManager>.Instance.CloseAllClosable();
		string result = m_killingBlowName;
		if (e.error)
		{
			result = "Error";
		}
		if (e.cheater)
		{
			result = "Cheater";
		}
		string tip = NonPersistentSingleton<TipManager>.Instance.GetTip(m_killingModuleCategory);
		if (m_losingSide != FRIEND_SIDE)
		{
			tip = string.Empty;
		}
		FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
		if (data.fakeBattleResults)
		{
			NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(m_losingSide != FRIEND_SIDE, m_enemyName, result, PlayerData.playerLevel, PlayerData.playerExperience, data.battleExpGain, PlayerData.softCurrency, PlayerData.hardCurrency, data.battleSoftGain, data.battleHardGain, PlayerData.rating, e.rating, e.enemyRating, tip);
			BehaviourSingleton<FirstTimeFlow>.Instance.fakeHard += data.battleHardGain;
			BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft += data.battleSoftGain;
		}
		else
		{
			NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(m_losingSide != FRIEND_SIDE, m_enemyName, result, PlayerData.playerLevel, PlayerData.playerExperience, e.experienceGain, PlayerData.softCurrency, PlayerData.hardCurrency, e.softGain, e.hardGain, PlayerData.rating, e.rating, e.enemyRating, tip);
		}
		// The event is sent only when the rating differs, and before PlayerData.rating is
		// overwritten.
		if (e.rating != PlayerData.rating)
		{
			EventManager.Send(new RatingChangedEvent
			{
				rating = e.rating
			});
			PlayerData.rating = e.rating;
		}
		PlayerData.softCurrency += e.softGain;
		PlayerData.hardCurrency += e.hardGain;
		long newExperience = PlayerData.playerExperience + e.experienceGain;
		if (data.fakeBattleResults)
		{
			newExperience = PlayerData.playerExperience + data.battleExpGain;
		}
		// At most one level is gained per reward. With 900 experience, a gain of 200 and 1000
		// needed, the player levels up with 100 left over. The fake path resets its experience to
		// 0. Any level-up disables the popup's OK button.
		long xPRequirementForLevel = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(PlayerData.playerLevel + 1);
		if (newExperience >= xPRequirementForLevel)
		{
			if (data.fakeBattleResults)
			{
				BehaviourSingleton<FirstTimeFlow>.Instance.fakeLevel++;
				BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience = 0L;
			}
			else
			{
				PlayerData.playerLevel++;
				PlayerData.playerExperience = newExperience - xPRequirementForLevel;
				BehaviourSingleton<AnalyticsManager>.Instance.TrackLevelUp();
				if (PlayerData.playerLevel == 9)
				{
					BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_LevelUp_9);
				}
				else if (PlayerData.playerLevel == 16)
				{
					BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_LevelUp_16);
				}
				Utils.GamesService.GamesServiceManager.Instance.ReportScore("level", PlayerData.playerLevel, delegate (bool result2)
				{
					UnityEngine.Debug.Log("Games Service Score Reported With Result : " + result2);
				});
			}
			NonPersistentSingleton<BattleResultPopup>.Instance.DisableOkButton();
		}
		else if (data.fakeBattleResults)
		{
			BehaviourSingleton<FirstTimeFlow>.Instance.fakeExperience += data.battleExpGain;
		}
		else
		{
			PlayerData.playerExperience += e.experienceGain;
		}
		// Stores the sell and emptied-ship outcomes against the slot that fought, for the menus to
		// read through the public properties.
		m_canSellSlot = m_battleSlot;
		m_canSellLastShip = e.canSellShip;
		m_newCanSellShip = e.sellOk;
		if (m_newCanSellShip)
		{
			BehaviourSingleton<Shipyard>.Instance.SetSlotSell(true, m_battleSlot);
		}
		m_lastShipSellHardReward = e.shipSellHardReward;
		m_shipEmptySlot = m_battleSlot;
		shipEmptied = e.shipEmptied;
		m_shipEmptyHard = e.hardFromEmptying;
	}

	/// <summary>
	/// Destroys the ships, fetches timers, and then reopens the player menu on the slot that
	/// fought.
	/// </summary>
	public void ExitPractice()
	{
		DestroyShips();
		EventManager.Attach<ServerManager.TimersLoadedEvent>(TimersAfterPractice);
		BehaviourSingleton<ServerManager>.Instance.FetchTimers();
	}

	/// <summary>
	/// With loadTimers false, the ships are destroyed but no scene change is started here.
	/// </summary>
	public void ExitBattle(bool loadTimers = true)
	{
		DestroyShips();
		if (loadTimers)
		{
			EventManager.Attach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
			BehaviourSingleton<ServerManager>.Instance.FetchTimers();
		}
	}

	public void TimersAfterPractice(ServerManager.TimersLoadedEvent e)
	{
		EventManager.Detach<ServerManager.TimersLoadedEvent>(TimersAfterPractice);
		BehaviourSingleton<UI.Doors>.Instance.CloseChangeAndOpenSlot("PlayerMenu", m_battleSlot);
	}

	private void OnTimersLoaded(ServerManager.TimersLoadedEvent e)
	{
		EventManager.Detach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
		BehaviourSingleton<UI.Doors>.Instance.CloseAndChangeScene("PlayerMenu");
	}

	private void DestroyShips()
	{
		foreach (Ship allShip in m_allShips)
		{
			// Unity's null comparison also skips ships whose objects were already destroyed.
			if (allShip != null)
			{
				UnityEngine.Object.Destroy(allShip.gameObject);
			}
		}
	}

	/// <summary>
	/// Removes the ship from whichever live list holds it and refreshes every survivor's target
	/// list. Only a main ship ends the battle, with its own side as the loser. Passing the current
	/// killing blow name as the reason locks it, so later damage reports cannot change the label.
	/// </summary>
	public void ShipDestroyed(Ship ship)
	{
		if (ship.side == ENEMY_SIDE)
		{
			EventManager.Send(new ShipDestroyedEvent());
		}
		else if (ship.side == FRIEND_SIDE)
		{
			EventManager.Send(new ShipLostEvent());
		}
		m_enemies.Remove(ship);
		m_allies.Remove(ship);
		foreach (Ship enemy in m_enemies)
		{
			enemy.SetEnemies(m_allies);
		}
		foreach (Ship ally in m_allies)
		{
			ally.SetEnemies(m_enemies);
		}
		if (!ship.isSupport && !m_isGameOver)
		{
			GameOver(ship.side, m_killingBlowName);
		}
	}

	/// <summary>
	/// Each call removes one gunned ship from its side's count. At zero, that side loses with "Guns
	/// destroyed" and its remaining ships are set to explode. GameOver runs first, so any
	/// ShipDestroyed call that follows finds the battle already over.
	/// </summary>
	public void GunsDestroyed(Ship ship)
	{
		if (!m_isGameOver)
		{
			if (ship.side == ENEMY_SIDE)
			{
				m_gunnedEnemyShips--;
				if (m_gunnedEnemyShips == 0)
				{
					GameOver(ENEMY_SIDE, "Guns destroyed");
					for (int i = 0; i < m_enemies.Count; i++)
					{
						m_enemies[i].ImminentExplode();
					}
				}
			}
			else
			{
				m_gunnedPlayerShips--;
				if (m_gunnedPlayerShips == 0)
				{
					GameOver(FRIEND_SIDE, "Guns destroyed");
					for (int j = 0; j < m_allies.Count; j++)
					{
						m_allies[j].ImminentExplode();
					}
				}
			}
		}
	}

	/// <summary>
	/// Records the slot and the practice flag, and keeps the slot's original ship and support data
	/// before moving to the reroll scene. The support data stays null when the slot has no support
	/// ship.
	/// </summary>
	public void GoToBattle(int slot, bool isPractice = false)
	{
		m_isPracticeMatch = isPractice;
		m_battleSlot = slot;
		m_originalPlayerData = NonPersistentSingleton<UI.ShipyardUI>.Instance.GetShip(slot).GetOriginalData();
		Ship support = NonPersistentSingleton<UI.ShipyardUI>.Instance.GetSupport(slot);
		m_originalSupportData = null;
		if (support != null)
		{
			m_originalSupportData = BehaviourSingleton<Shipyard>.Instance.GetSupportShipData(slot);
		}
		BehaviourSingleton<UI.Doors>.Instance.CloseAndChangeScene("RerollScene");
	}

	/// <summary>
	/// Remembers the module that dealt the latest damage as the killing blow unless a reason is
	/// already locked.
	/// </summary>
	internal void LastDamageDone(Module module)
	{
		if (!m_destructionReasonLocked)
		{
			m_killingModuleCategory = module.category;
			m_killingBlowName = module.moduleName;
		}
	}

	/// <summary>
	/// Stops and disables every spawned ship; ContinueBattle enables them first and then restarts
	/// them.
	/// </summary>
	public void PauseBattle()
	{
		for (int i = 0; i < m_allShips.Count; i++)
		{
			m_allShips[i].StopShip();
			m_allShips[i].enabled = false;
		}
	}

	public void ContinueBattle()
	{
		for (int i = 0; i < m_allShips.Count; i++)
		{
			m_allShips[i].enabled = true;
			m_allShips[i].RestartShip();
		}
	}

	public bool PlayerWonLastMatch
	{
		get
		{
			return m_losingSide == ENEMY_SIDE;
		}
	}

	public int shipEmptySlot
	{
		get
		{
			return m_shipEmptySlot;
		}
	}

	public int shipEmptyHard
	{
		get
		{
			return m_shipEmptyHard;
		}
	}

	public float dmgMultiplier
	{
		get
		{
			return m_dmgMultiplier;
		}
	}
}
