/*
 * Receives game and purchase notifications and builds string dictionaries of player state from
 * PlayerData, Achievements stats and other singletons. Some methods also send named events through
 * TrackerManager: level up, league up, achievement unlock, Facebook connect, Celestium purchase,
 * and the next hard-currency spend after a purchase. The celestiumReady flag links TrackRevenue to
 * TrackCurrencyUse. Awake marks the first launch in PlayerPrefs.
 */
using System.Collections.Generic;
using Utils.Localization;

public class AnalyticsManager : BehaviourSingleton<AnalyticsManager>
{
	public const string HS_SHOP = "shop";

	public const string HS_BATTLE_REWARD = "battleReward";

	/// <summary>
	/// Set by TrackRevenue, and cleared by the first TrackCurrencyUse that spends hard currency. It
	/// starts false on every launch.
	/// </summary>
	private bool celestiumReady;

	protected override void Awake()
	{
		base.Awake();
		celestiumReady = false;
		// PlayerPrefs persists DidLaunch, so TrackAlias runs only on the first launch, and only
		// for the instance that was not flagged as destroyed.
		if (!m_isDestroyed && !UnityEngine.PlayerPrefs.HasKey("DidLaunch"))
		{
			UnityEngine.PlayerPrefs.SetInt("DidLaunch", 1);
			TrackAlias();
		}
	}

	private void TrackAlias()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
	}

	public void TrackEvent(string type, Dictionary<string, string> data)
	{
	}

	public void TrackShipModify(Dictionary<string, string> data)
	{
		// Changes the caller's dictionary. Dictionary.Add throws if it already holds a PlayerLevel
		// key.
		data.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackBattleEnd(string shipName, bool win, int rerolls)
	{
		// Get adds missing stats as 0, so a new player reports totals of 0 here instead of
		// failing.
		int battlesWon = BehaviourSingleton<Achievements>.Instance.Get("BattlesWon");
		int battlesLost = BehaviourSingleton<Achievements>.Instance.Get("BattlesLost");
		int battlesTotal = battlesWon + battlesLost;
		DebugWrapper.Log("rerolls were " + rerolls);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("Victory", win ? "1" : "0");
		dictionary.Add("ShipsDestroyed", BehaviourSingleton<Achievements>.Instance.Get("ShipsDestroyed").ToString());
		dictionary.Add("BattlesTotal", battlesTotal.ToString());
		dictionary.Add("ShipName", shipName);
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
		dictionary.Add("Rerolls", rerolls.ToString());
	}

	public void TrackLevelUp()
	{
		// The TrackerManager event is sent before any stats are read.
		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_LevelUp);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("TimeFromStart", Singleton<TimeCounter>.Instance.timeFromStart.ToString());
		int battlesWon = BehaviourSingleton<Achievements>.Instance.Get("BattlesWon");
		int battlesLost = BehaviourSingleton<Achievements>.Instance.Get("BattlesLost");
		int battlesTotal = battlesWon + battlesLost;
		dictionary.Add("BattlesTotal", battlesTotal.ToString());
		dictionary.Add("BattlesWon", battlesWon.ToString());
		dictionary.Add("BattlesLost", battlesLost.ToString());
		dictionary.Add("ShipSlots", BehaviourSingleton<Shipyard>.Instance.slotsOpen.ToString());
		dictionary.Add("HardCurrency", PlayerData.hardCurrency.ToString());
		dictionary.Add("SoftCurrency", PlayerData.softCurrency.ToString());
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackHardGain(string source, string item, int amount)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("Source", source);
		dictionary.Add("Item", item);
		dictionary.Add("Amount", amount.ToString());
		dictionary.Add("HardCurrency", PlayerData.hardCurrency.ToString());
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackFFABattle(int ships, float averageLevel, int xpGain)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>
		{
			{
				"Ships",
				ships.ToString()
			},
			{
				"AverageShipLevel",
				averageLevel.ToString()
			},
			{
				"XPGain",
				xpGain.ToString()
			}
		} ;
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackDailyQuest(int progress)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
		dictionary.Add("Progress", progress.ToString());
	}

	public void TrackCurrencyUse(string type, int usedHard, int usedSoft, string item = null)
	{
		// Only the first hard spend after a purchase sends the event. For example, after
		// TrackRevenue a call with usedHard 0 leaves the flag set, and the next call with usedHard
		// 50 sends the event and clears it.
		if (celestiumReady && usedHard > 0)
		{
			celestiumReady = false;
			BehaviourSingleton<TrackerManager>.Instance.PrepareEvent(TrackEventName.TE_NextPurchaseAfterBuyCelestium);
			// item defaults to null, so the attribute can be null when callers omit it.
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("PurchaseName", item);
			BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("PurchaseType", type);
			BehaviourSingleton<TrackerManager>.Instance.FlushPreparedEvent();
		}
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("Type", type);
		dictionary.Add("Item", item);
		dictionary.Add("UsedHard", usedHard.ToString());
		dictionary.Add("UsedSoft", usedSoft.ToString());
		dictionary.Add("PlayerHardCurrency", PlayerData.hardCurrency.ToString());
		dictionary.Add("PlayerSoftCurrency", PlayerData.softCurrency.ToString());
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackBundlePurchase(string bundle)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("Bundle", bundle);
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackLeagueIncrease(string league)
	{
		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_LeagueUp);
		int battlesWon = BehaviourSingleton<Achievements>.Instance.Get("BattlesWon");
		int battlesLost = BehaviourSingleton<Achievements>.Instance.Get("BattlesLost");
		int battlesTotal = battlesWon + battlesLost;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
		dictionary.Add("BattlesTotal", battlesTotal.ToString());
		// Spaces are removed from the league name, as Achievements does for achievement titles.
		dictionary.Add("League", league.Replace(" ", string.Empty));
	}

	public void TrackAchievement(string achievement)
	{
		// Achievements passes the title key with spaces removed. Localizer turns it into the
		// English text, which is the value sent to TrackerManager.
		string englishName = BehaviourSingleton<Localizer>.Instance.ConvertLang(achievement, "english");
		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_AchievementUnlock, "Achievement", englishName);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("TimeFromStart", Singleton<TimeCounter>.Instance.timeFromStart.ToString());
		dictionary.Add("Achievement", achievement);
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackFacebookLogin(string source)
	{
		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_FacebookConnect);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("TimeFromStart", Singleton<TimeCounter>.Instance.timeFromStart.ToString());
		dictionary.Add("Source", source);
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackFacebookShare(string league)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("League", league.Replace(" ", string.Empty));
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackExpertView(bool toggle)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("ExpertView", toggle.ToString());
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
	}

	public void TrackCigarDude(int accept, int hardValue, string ship)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("PlayerLevel", PlayerData.playerLevel.ToString());
		dictionary.Add("Accept", accept.ToString());
		dictionary.Add("HardValue", hardValue.ToString());
		dictionary.Add("PlayerHardCurrency", PlayerData.hardCurrency.ToString());
		dictionary.Add("PlayerSoftCurrency", PlayerData.softCurrency.ToString());
	}

	internal void TrackTutorial(FirstTimeFlow.FlowState state)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// Records both the enum's name and its underlying number for the step.
		dictionary.Add("TutorialFlow", state.ToString("F"));
		dictionary.Add("TutorialStepIndex", ((int)state).ToString());
	}

	internal void TrackRevenue(string sku, double price, string currency, string bundle)
	{
		// The flag is set for any sku, even one not found in the iaps settings.
		celestiumReady = true;
		foreach (KeyValuePair<string, int> iap in BehaviourSingleton<Settings>.Instance.iaps)
		{
			// Sends one TE_BuyCelestium event for each iaps entry whose key equals sku. The price
			// is narrowed to float for the attribute.
			if (iap.Key == sku)
			{
				BehaviourSingleton<TrackerManager>.Instance.PrepareEvent(TrackEventName.TE_BuyCelestium);
				BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("currency", currency);
				BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("CelestiumPack", sku);
				BehaviourSingleton<TrackerManager>.Instance.AddEventAttribute("price", (float)price);
				BehaviourSingleton<TrackerManager>.Instance.FlushPreparedEvent();
			}
		}
	}
}
