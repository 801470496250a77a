using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Settings : BehaviourSingleton<Settings> {
	private class SaveData {
		public bool expertModuleView;
		public bool gridVisible;
		public bool recordingEnabled = true;
		public bool sounds = true;
	}
	public bool showDebug = true;
	public float shipImminentDestructionBaseChange;
	public string minimumVersion;
	public bool expertModuleView;
	public int activeSeason;
	public int freeSlots;
	public bool showEngineJetsInShipyard;
	public int durabilityLossOnWin;
	public int durabilityLossOnLoss;
	/// <summary>
	/// N = (F * (M * X * B)) / (M * X). X is this value. B is the blueprint base value. M is mass. F is total engine force. N is the "real" engine force
	/// </summary>
	[Tooltip("N = (F * (M * X * B)) / (M * X). X is this value. B is the blueprint base value. M is mass. F is total engine force. N is the \"real\" engine force")]
	public float shipForceCapMassMultiplier = 1;
	/// <summary>
	/// N = (F * (M * X * B)) / (M * X). X is this value. B is the blueprint base value. M is mass. F is total engine force. N is the "real" engine force
	/// </summary>
	[Tooltip("N = (F * (M * X * B)) / (M * X). X is this value. B is the blueprint base value. M is mass. F is total engine force. N is the \"real\" engine force")]
	public float shipTurnCapMassMultiplier = 1;
	/// <summary>
	/// How many seconds will it take for ships to reach max velocity
	/// </summary>
	[Tooltip("How many seconds will it take for ships to reach max velocity")]
	public float shipCapReachSeconds = 1;
	/// <summary>
	/// How many seconds to look into the future when determining turn speed
	/// </summary>
	[Tooltip("How many seconds to look into the future when determining turn speed")]
	public float shipTurnAheadSeekTime = 0.2f;
	/// <summary>
	/// Inside this +/- angle ship will force itself to turn towards the target
	/// </summary>
	[Tooltip("Inside this +/- angle ship will force itself to turn towards the target")]
	public float shipTurnMagnetAngle = 12;
	public float shipSideThrustMultiplier = 0.5f;
	public float shipBackThrustMultiplier = 0.8f;

	public float shipImminentDestructionMultiplier = 3.0f;

	public float oldModuleSellValueMultiplier = 0.5f;
	public bool isHealthGridVisible = true;

	bool     m_soundEnabled = true;
	public bool soundEnabled {
		get {
			return m_soundEnabled;
		}
		set {
			m_soundEnabled = value;
		}
	}

	public bool recordingEnabled = true;

	public string[] victoryTexts = { "Awesome!", "Sweet!", "Yeah!", "Cool", "Epic!", "Great!" };
	public string[] defeatTexts = { "Darn it!", "Meh", "Bummer", "This sucks" };

	public float lootHardChance;
	public float lootSoftChance;
	public float lootExpChance;
	public float perkBaseChance;
	public float perkCumulationChance;

	public float hardMultiplier;
	public float softMultiplier;
	public float xpMultiplier;

	public int ffaLevelRequirement = 5;
	public float ffaPriceMultiplier;
	public long ffaTimer;
	public float ffaRandomAttackBoost;
	public float ffaEnemyExpMulti;
	public float ffaFriendExpMulti;
	public float ffaEnemyHardMulti;
	public float ffaFriendHardMulti;
	public float ffaFlagDmgBonus;
	public float ffaFlagHPBonus;

	public List<long> xpLimits = new List<long>();
	public List<LimitationData> rankedLevelLimits = new List<LimitationData>();
	public List<float> discountsPerLevel = new List<float>();
	public List<int> slotPrices = new List<int>();
	public Sprite[] leagueIcons;
	public string[] leagueLogos;

	public int countToRecycle;
	public float recycleRefundChance;
	public string applicationVersionHACK;
	public string bundleVersionCode;
	public string buildNumber;
	public string bundleIdHACK;

	public Dictionary<string,int> iaps = new Dictionary<string, int>();
	public Dictionary<string,float> iap_prices = new Dictionary<string, float>();
	public Dictionary<string,int> iap_bonuses = new Dictionary<string, int>();

	public float suddenStartTimer = 0;
	public float suddenDpsIncrease = 0;

	public float shipTurnCapMassDivider = 50;

	public int dailyTaskLimit = 3;
	public bool isDebugOn = true;

	void OnDestroy() {
		Save();
	}

	void OnApplicationPause() {
		Save();
	}

	void Save() {
		var data = new SaveData();
		data.sounds        = soundEnabled;
		data.expertModuleView = expertModuleView;
		data.gridVisible      = isHealthGridVisible;
		data.recordingEnabled = recordingEnabled;

		var str = JsonConvert.SerializeObject(data);
		File.WriteAllText(Application.persistentDataPath + "/settings.json", str);
	}

	void Load() {
		if ( File.Exists(Application.persistentDataPath + "/settings.json")) {
			var str  = File.ReadAllText(Application.persistentDataPath + "/settings.json");
			var data = JsonConvert.DeserializeObject<SaveData>(str);

			m_soundEnabled     = data.sounds;
			isHealthGridVisible = data.gridVisible;
			expertModuleView   = data.expertModuleView;
			recordingEnabled   = data.recordingEnabled;
		}
	}

	protected override void Awake() {
		base.Awake();
		Load();

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 30;
	}

	void OnGUI() {
		if ( showDebug ) {
			isDebugOn = GUILayout.Toggle(isDebugOn, "Debugging");
		}
	}

	internal long GetXPRequirementForLevel(int lvl)
	{
		int index = lvl - 2;

		if (index < 0)
		{
			return 0;
		}

		if (index > xpLimits.Count - 1)
		{
			return long.MaxValue;
		}

		return xpLimits[index];
	}

	public float GetBPDiscount(int bpLevel) {
		// returns the discount on the blueprint level
		int index = PlayerData.playerLevel - bpLevel - 1;

		if (index < 0) {
			// the bp is above player level it has a 0% discount
			return 0.0f;
		}

		int clampedIndex = Mathf.Min(discountsPerLevel.Count - 1, index);

		return discountsPerLevel[clampedIndex];
	}

	internal int GetNextSlotCost(int slotsUnlocked) {
		int lockedSlot = Mathf.Clamp(slotsUnlocked - freeSlots, 0, slotPrices.Count-1 );
		return slotPrices[lockedSlot];
	}
}
