/*
 * Every server call goes through Post, which adds the stored player id to the request body, awaits
 * the answer off the frame loop and queues a callback tagged with the game time of the request.
 * Login chains into the rest: OnLogin fills the static PlayerData and config, then either the
 * nickname prompt leads to SetNickname or LoadShips runs at once, ending in ShipsLoadedEvent.
 * Facebook login is a separate chain of SDK callbacks that ends in FBLoginDone. Answers that only
 * report a result become events through Raise, which copies matching JSON keys onto the event's
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Data;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UI.Popup;
using UnityEngine;

// The game's client for its server: each request is an HTTP POST of JSON to <server url><action>; the answer is
// handled in Update on a later frame and raised as the events below, with the server's currency totals.
public class ServerManager : BehaviourSingleton<ServerManager>
{
	/// <summary>
	/// Filled by EnterFFABattle straight from the whole answer, so these field names must match the
	/// answer's JSON keys.
	/// </summary>
	public class FFADataTorlevik
	{
		public class FFAReplayTorlevik
		{
			public string nickname;
			public string target;
			public List<FFAShips> ships;
		}

		public class FFAShips
		{
			public string ship;
			public bool alive;
		}

		public List<FFAReplayTorlevik> replay;
		public List<string> destroyedByPlayer;
		public int hardReward;
		public int xpReward;
	}

	/// <summary>
	/// When the request itself fails, Post's fallback answer gives error true, success false and
	/// rating as the player's current rating, while the gains stay zero.
	/// </summary>
	public class BattleRewardEvent : EventManager.IEvent
	{
		public int softGain;
		public int hardGain;
		public long experienceGain;
		public int rating;
		public bool error;
		public bool cheater;
		public int enemyRating;
		public bool canSellShip;
		public bool sellOk;
		public int shipSellHardReward;
		public bool shipEmptied;
		public int hardFromEmptying;
	}

	public class DailyRewardEvent : EventManager.IEvent
	{
		public bool success;
		public int softGain;
		public int hardGain;
		public long experienceGain;
		public int newSoftValue;
		public int newHardValue;
	}

	public class TimersLoadedEvent : EventManager.IEvent
	{
	}

	public class FBLoginEvent : EventManager.IEvent
	{
		public bool success;
	}

	public class ShipsLoadedEvent : EventManager.IEvent
	{
		public string[] ships;
	}

	public class ShipyardSlotPurchaseEvent : EventManager.IEvent
	{
		public bool success;
		public string reason;
		public int newHardValue;
		public int newSoftValue;
	}

	public class UnlockedTechsLoaded : EventManager.IEvent
	{
		public List<string> unlockList;
	}

	public class ShipSellEvent : EventManager.IEvent
	{
		public int newHardValue;
		public int newSoftValue;
	}

	public class ShipRepairedEvent : EventManager.IEvent
	{
		public bool success;
		public string reason;
		public int newSoftValue;
		public int newHardValue;
		public int hardUsed;
		public int softUsed;
	}

	public class ShipPurchaseEvent : EventManager.IEvent
	{
		public bool success;
		public string reason;
		public int newSoftValue;
		public int newHardValue;
	}

	public class ShipUploadCompleteEvent : EventManager.IEvent
	{
	}

	public class FFAShipPurchaseEvent : EventManager.IEvent
	{
		public bool success;
		public int newHardValue;
		public int newSoftValue;
	}

	public class TechPurchaseEvent : EventManager.IEvent
	{
		public bool success;
		public string reason;
		public int newSoftValue;
		public int newHardValue;
	}

	public class EnemyShipLoaded : EventManager.IEvent
	{
		public string enemyJSON;
		public int rerollPrice;
	}

	public class BundlePurchaseEvent : EventManager.IEvent
	{
		public bool success;
		public int newHardValue;
		public int newSoftValue;
		public string bundle;
		public bool playerCancel;
	}

	public class LeaderboardLoadedEvent : EventManager.IEvent
	{
	}

	private const string PLAYER_ID_KEY = "PlayerId";
	/// <summary>
	/// One shared client for all requests, as HttpClient is meant to be reused rather than created
	/// per call.
	/// </summary>
	private static readonly HttpClient ms_client = new HttpClient();

	public bool UseLocalEnemies;
	/// <summary>
	/// True from FacebookLogin until FBLoginDone, so callers can tell a Facebook login is under
	/// way.
	/// </summary>
	public bool fbLoginGoingOn;
	/// <summary>
	/// Polled flag: EnterFFABattle resets it, and it is set only after ffaBattleResultData has been
	/// filled.
	/// </summary>
	public bool ffaBattleResultsReceived;
	public FFADataTorlevik ffaBattleResultData;
	public List<FriendData> friendData;
	public List<FriendData> leaderboard;
	public List<RetentionBattleData> retentionBattles = new List<RetentionBattleData>();

	// Shown after login to a player who has no nickname yet.
	[SerializeField]
	private NicknamePrompt m_nicknamePrompt;

	private string m_playerId;
	// Answers with the game time they were asked at; each runs once the time has moved on.
	private readonly List<KeyValuePair<float, Action>> m_answers = new List<KeyValuePair<float, Action>>();

	/// <summary>
	/// Read order is the cached value, then PlayerPrefs, then a new GUID in the 32-hex-digit "N"
	/// form, saved at once; so the first request on a fresh install already carries a guest id that
	/// later runs reuse.
	/// </summary>
	private string PlayerId
	{
		get
		{
			if (string.IsNullOrEmpty(m_playerId))
			{
				m_playerId = PlayerPrefs.GetString(PLAYER_ID_KEY);
			}
			if (string.IsNullOrEmpty(m_playerId))
			{
				SetPlayerId(Guid.NewGuid().ToString("N"));
			}
			return m_playerId;
		}
	}

	/// <summary>
	/// Runs each queued answer whose request time is strictly earlier than this frame's time, so an
	/// answer queued in the frame it was asked waits for the next frame. The due actions are copied
	/// out under the lock and run after it is released, so a callback that posts again only appends
	/// for a later frame.
	/// </summary>
	private void Update()
	{
		List<Action> due;
		lock (m_answers)
		{
			due = m_answers.Where(a => a.Key < Time.time).Select(a => a.Value).ToList();
			// Time.time is constant within a frame, so this removes exactly the entries copied
			// above.
			m_answers.RemoveAll(a => a.Key < Time.time);
		}
		foreach (Action answer in due)
		{
			answer();
		}
	}

	// Logs in as the stored guest (or the Facebook user when logged in), applies the config and the player's data,
	// then asks a new player for a nickname or loads the ships.
	public void Login()
	{
		// A guest login sends a null fbId; any failure goes to LoginFailed, whose popup retries
		// Login.
		Post("login", new { fbId = FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : null }, OnLogin, LoginFailed);
	}

	public void ContinueLogin()
	{
		Login();
	}

	/// <summary>
	/// The id is saved first so every later request, including those below, uses the server's id.
	/// The config is applied before the version check; when an update is needed, player data is
	/// left untouched and no ships are loaded.
	/// </summary>
	private void OnLogin(JObject answer)
	{
		SetPlayerId((string)answer["id"]);
		JObject config = (JObject)answer["config"];
		ConfigLoader.ApplyConfig(config.ToString());
		if (ConfigLoader.UpdateNeeded(Settings.Instance.applicationVersionHACK, (string)config["minimumVersion"]))
		{
			return;
		}
		PlayerData.leagueData = config["leagues"].ToObject<List<PlayerData.LeagueData>>();
		JToken player = answer["player"];
		PlayerData.nickname = (string)player["nickname"];
		PlayerData.playerLevel = (int)player["playerLevel"];
		PlayerData.playerExperience = (long)player["playerExperience"];
		PlayerData.softCurrency = (int)player["softCurrency"];
		PlayerData.hardCurrency = (int)player["hardCurrency"];
		PlayerData.rating = (int)player["rating"];
		PlayerData.techUnlocks = player["techUnlocks"].ToObject<List<string>>();
		PlayerData.FFAShips = player["FFAShips"].ToObject<List<string>>();
		PlayerData.FFATimer = (float)player["FFATimer"];
		retentionBattles = answer["retention"].ToObject<List<RetentionBattleData>>();
		Achievements.Instance.DeserializeData((string)answer["achievements"] ?? "{}");
		// Sent before the branch below, so the unlock list reaches listeners whether or not a
		// nickname is still needed.
		EventManager.Send(new UnlockedTechsLoaded { unlockList = PlayerData.techUnlocks });
		// The server's "default" nickname marks a player without a chosen name; SetNickname loads
		// the ships once a name is accepted.
		if (PlayerData.nickname == "default")
		{
			Instantiate(m_nicknamePrompt);
			UI.Doors.Instance.Open();
		}
		else
		{
			LoadShips();
		}
	}

	/// <summary>
	/// The reason is ignored; OK starts Login again, so a failure loops until the server answers.
	/// </summary>
	private void LoginFailed(string reason)
	{
		PopupManager.Instance.ShowOkPopup("%LOGIN_FAILED%", "%LOGIN_FAILED_MESSAGE%", "%OK%", Login);
	}

	/// <summary>
	/// The local nickname changes only after the server accepts it; a refusal hides the loading
	/// popup and hands the server's reason to the prompt.
	/// </summary>
	public void SetNickname(string nickname)
	{
		Post("nickname", new { nickname }, answer =>
		{
			PlayerData.nickname = nickname;
			LoadShips();
		}, reason =>
		{
			PopupManager.Instance.HideLoadPopup();
			NicknamePrompt.Instance.NameFailed(reason);
		});
	}

	public void LoadShips()
	{
		Post("ships", null, answer =>
		{
			SetTimers(answer);
			EventManager.Send(new ShipsLoadedEvent { ships = answer["ships"].ToObject<string[]>() });
		}, LoginFailed);
	}

	/// <summary>
	/// Same action as LoadShips but only refreshes timers; without onError a failure arrives as
	/// success false, the timers are kept, and TimersLoadedEvent is sent either way so waiting
	/// callers go on.
	/// </summary>
	public void FetchTimers()
	{
		Post("ships", null, answer =>
		{
			if ((bool)answer["success"])
			{
				SetTimers(answer);
			}
			EventManager.Send(new TimersLoadedEvent());
		});
	}

	private static void SetTimers(JObject answer)
	{
		Shipyard.Instance.SetTimerAndDurabilities(answer["timers"].ToObject<Dictionary<int, float>>(), answer["durabilities"].ToObject<Dictionary<int, int>>());
	}

	public void UploadShip(string slotData, int slot, bool battleReady)
	{
		Post("upload", new { data = slotData, slot, battleReady }, Raise<ShipUploadCompleteEvent>);
	}

	// lockedBuy: a ship above the player's level, bought for its hard price; else its soft price, topped up with hard.
	public void PurchaseShip(string blueprintId, int slot, bool lockedBuy)
	{
		// The event is raised first so listeners see the result, and only a success reloads the
		// ship list.
		Post("buyship", new { blueprint = blueprintId, slot, locked = lockedBuy }, answer =>
		{
			Raise<ShipPurchaseEvent>(answer);
			if ((bool)answer["success"])
			{
				LoadShips();
			}
		});
	}

	/// <summary>
	/// A refused sale goes only to onError; ShipSellEvent is raised just for accepted sales.
	/// </summary>
	public void SellShip(int slot, Action<string> onError)
	{
		Post("sellship", new { slot }, Raise<ShipSellEvent>, onError);
	}

	public void InstantRepair(int slot, int hardCost)
	{
		Post("repair", new { slot, hardCost }, Raise<ShipRepairedEvent>);
	}

	public void BuySlot()
	{
		Post("buyslot", null, Raise<ShipyardSlotPurchaseEvent>);
	}

	public void UnlockTech(string moduleName)
	{
		// The event is raised on success or failure; only a success re-sends the unlock list from
		// PlayerData.
		Post("tech", new { tech = moduleName }, answer =>
		{
			Raise<TechPurchaseEvent>(answer);
			if ((bool)answer["success"])
			{
				EventManager.Send(new UnlockedTechsLoaded { unlockList = PlayerData.techUnlocks });
			}
		});
	}

	// The enemy for the slot's ship; a reroll costs hard currency. Local enemies: the slot's own ship.
	public void FetchBattle(int slot, bool isPracticeMatch, bool isReroll, Action<string> onError)
	{
		// Queued with the current time, the local answer still runs on the next frame like a
		// server answer, so callers can subscribe after calling.
		if (UseLocalEnemies)
		{
			Queue(Time.time, () => EventManager.Send(new EnemyShipLoaded { enemyJSON = JsonConvert.SerializeObject(Shipyard.Instance.GetSlotData(slot)) }));
			return;
		}
		Post("battle", new { slot, practice = isPracticeMatch, reroll = isReroll }, answer =>
		{
			// Hard currency is set before the event, so listeners already see the total after any
			// reroll cost.
			PlayerData.hardCurrency = (int)answer["newHardValue"];
			Raise<EnemyShipLoaded>(answer);
		}, onError);
	}

	public void CashRewardForBattle(string replay)
	{
		Post("reward", new { replay }, Raise<BattleRewardEvent>);
	}

	// The day's reward of the daily quest; the server gives it once a day.
	public void CashDailyReward()
	{
		Post("daily", null, Raise<DailyRewardEvent>);
	}

	public void PurchaseFFAShip(string blueprintName, int fleetCount)
	{
		Post("buyffa", new { blueprint = blueprintName }, Raise<FFAShipPurchaseEvent>);
	}

	public void EnterFFABattle()
	{
		// Cleared before posting so a poll cannot take the previous battle's result for this one.
		ffaBattleResultsReceived = false;
		// Failures are only logged, so ffaBattleResultsReceived stays false.
		Post("ffa", null, answer =>
		{
			ffaBattleResultData = answer.ToObject<FFADataTorlevik>();
			PlayerData.FFATimer = (float)answer["FFATimer"];
			ffaBattleResultsReceived = true;
		}, Debug.LogWarning);
	}

	// A paid store purchase, credited once the server has verified it.
	public void PurchaseBundle(string sku)
	{
		Post("bundle", new { sku }, Raise<BundlePurchaseEvent>);
	}

	public void SaveAchievements(string data)
	{
		Post("achievements", new { data }, null, Debug.LogWarning);
	}

	public void LoadLeaderboard()
	{
		Post("leaderboard", null, answer =>
		{
			leaderboard = answer["leaderboard"].ToObject<List<FriendData>>();
			EventManager.Send(new LeaderboardLoadedEvent());
		}, Debug.LogWarning);
	}

	public void FBLightInit()
	{
		if (!FB.IsInitialized)
		{
			FB.Init();
		}
	}

	// Facebook login, then the friends who play are asked of the server.
	public void FacebookLogin()
	{
		// Each failure handled below, and the server's answer, end in FBLoginDone, which clears
		// this flag.
		fbLoginGoingOn = true;
		if (FB.IsInitialized)
		{
			FBLogIn();
		}
		else
		{
			FB.Init(FBLogIn);
		}
	}

	private void FBLogIn()
	{
		FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, OnFBLogIn);
	}

	private void OnFBLogIn(ILoginResult result)
	{
		if (result.Error != null || result.Cancelled)
		{
			FBLoginDone(false);
			return;
		}
		FB.API("me/friends", Facebook.Unity.HttpMethod.GET, OnFBFriends);
	}

	private void OnFBFriends(IGraphResult result)
	{
		if (result.Error != null)
		{
			FBLoginDone(false);
			return;
		}
		List<object> friends = (List<object>)result.ResultDictionary["data"];
		// Sends the Facebook user id with the friend ids taken from the Graph answer; a success
		// switches this client to the player id the server returns.
		Post("fblogin", new { fbId = AccessToken.CurrentAccessToken.UserId, friends = friends.Select(f => ((Dictionary<string, object>)f)["id"]) }, answer =>
		{
			bool success = (bool)answer["success"];
			if (success)
			{
				SetPlayerId((string)answer["id"]);
				friendData = answer["friends"].ToObject<List<FriendData>>();
			}
			FBLoginDone(success);
		});
	}

	private void FBLoginDone(bool success)
	{
		fbLoginGoingOn = false;
		EventManager.Send(new FBLoginEvent { success = success });
	}

	public void Logout()
	{
		// The stored player id is kept, so later requests still use the last id the server gave.
		FB.LogOut();
		friendData = null;
	}

	public void InviteFacebookFriends()
	{
		FB.AppRequest("Come and battle my spaceships!");
	}

	public void ShareInFacebook(string message, string link, string caption)
	{
		FB.ShareLink(new Uri(link, UriKind.RelativeOrAbsolute), caption, message);
	}

	private void SetPlayerId(string id)
	{
		m_playerId = id;
		PlayerPrefs.SetString(PLAYER_ID_KEY, id);
	}

	/// <summary>
	/// Newtonsoft copies each JSON key onto the event field of the same name; keys without a field
	/// are ignored and fields without a key keep their defaults.
	/// </summary>
	private static void Raise<T>(JObject answer) where T : EventManager.IEvent
	{
		EventManager.Send(answer.ToObject<T>());
	}

	/// <summary>
	/// The lock guards the list, as Post adds to it after an await while Update reads it.
	/// </summary>
	private void Queue(float asked, Action answer)
	{
		lock (m_answers)
		{
			m_answers.Add(new KeyValuePair<float, Action>(asked, answer));
		}
	}

	// A refused request goes to onError when the caller gave one, else to onAnswer (success false, reason, totals).
	private async void Post(string action, object body, Action<JObject> onAnswer, Action<string> onError = null)
	{
		// The body is the given object's properties plus id, which overwrites any id it had. The
		// address comes from the GAME_SERVER_URL environment variable, else a built-in default,
		// with the action name appended directly.
		JObject request = body == null ? new JObject() : JObject.FromObject(body);
		request["id"] = PlayerId;
		string url = (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://localhost:5080/") + action;
		// Taken before the await, so the answer is tagged with the frame of the request.
		float asked = Time.time;
		JObject answer = null;
		string error = null;
		try
		{
			HttpResponseMessage response = await ms_client.PostAsync(url, new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json"));
			answer = JObject.Parse(await response.Content.ReadAsStringAsync());
		}
		catch (Exception e)
		{
			// A network failure or an answer that is not JSON ends here with only its message
			// kept; an HTTP error status does not throw in PostAsync, so its body is parsed like
			// any other.
			error = e.Message;
		}
		Queue(asked, () =>
		{
			// Built when the answer is handled, so the totals are PlayerData's values at that
			// frame and events reading them leave the currencies unchanged.
			answer = answer ?? new JObject { ["success"] = false, ["error"] = true, ["reason"] = error, ["newSoftValue"] = PlayerData.softCurrency, ["newHardValue"] = PlayerData.hardCurrency, ["rating"] = PlayerData.rating };
			// With an onError, a server answer carrying success false goes there too, not just a
			// network failure.
			if (onError != null && !(bool)answer["success"])
			{
				onError((string)answer["reason"]);
			}
			else if (onAnswer != null)
			{
				onAnswer(answer);
			}
		});
	}
}
