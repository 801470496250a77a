/*
 * Runs each service end to end in booted sessions: achievements and their sync to the server, the
 * daily reward, Facebook friends, the profile, kept options, the localization sheet sync,
 * trackers, the games service, battle recording, music and mute, repair notifications and battles
 * fought while away. Most tests start from Play.Menu with the flow done, often as the returning
 * player Play.Ace writes into the server's state file. Plugin calls are read from CallLog after a
 * mark taken just before the action, so only that action's calls are checked. Facebook logins and
 * PATH changes are undone in finally blocks, even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Audio;
using GooglePlayGames;
using Host;
using Newtonsoft.Json.Linq;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.GamesService;
using Utils.Localization;
using Xunit;

namespace Tests
{
	// One run of each of the game's services and side screens (the shop and the first-time flow are in ScreensTests).
	public class ServicesTests
	{
		/// <summary>
		/// Reads the text of the Text component a screen holds in the named field.
		/// </summary>
		static string Text(object screen, string field)
		{
			return ((Text)Build.Get(screen, field)).text;
		}

		[Fact]
		public void Achievement_reached_by_a_game_event_pops_up_and_goes_to_the_server_and_the_games_service_and_later_stats_stay()
		{
			string dir = null;
			// The server's copy of the stats, as its state file has it once written.
			Func<string> saved = () =>
			{
				// Empty while the state file is missing or holds no achievements yet, so a wait on
				// it polls again.
				try
				{
					return JObject.Parse(File.ReadAllText(Path.Combine(dir, "ServerState.json")))["ace"]["achievements"].ToString();
				}
				catch (Exception)
				{
					return "";
				}
			};
			// Ace at level 5 with one empty fighter slot; fitting it in full unlocks fsb, which
			// pops up, reports progress to the games service and reaches the server's file.
			using (GameHost host = Play.Menu(done: true, id: "ace", players: Play.Ace(new { playerLevel = 5 }, new { })))
			{
				int mark = Plugins.CallLog.Lines.Count;
				ShipyardUI yard = GameHost.Find<ShipyardUI>();
				Assert.True(Play.Press(yard, "m_editButton"));
				Play.Place(yard.GetCurrentShip(), Play.FullFighter);
				Assert.True(Play.Press(yard, "m_acceptButton"));
				host.Step(10);
				Assert.True(Achievements.Instance.IsUnlocked("fsb"));
				Assert.Equal(Localizer.Instance.Convert("%ACHIEVEMENT_FSB%"), Text(Play.All<AchievementPopup>().Single(), "m_text"));
				Assert.Contains(Play.Calls(mark), c => c.StartsWith("PlayGamesPlatform.ReportProgress("));
				// dir is set only here, so saved could be built before the session existed.
				dir = host.DataPath;
				Play.Until(host, () => saved().Contains("fsb"));
				// Pressing the ffa button sets FFA_Setup to 1 locally; the next session shows it
				// reaching the server.
				Assert.True(Play.Press(PlayerMenu.Instance, "m_ffaButton"));
				Assert.Equal(1, Achievements.Instance.Get("FFA_Setup"));
			}
			// The stats changed since the server's copy stay at the next login and go to the server.
			using (GameHost host = Play.Menu(dataPath: dir))
			{
				// Both counts are back after the new login, ShipsBuilt from the fitting above.
				Assert.Equal(1, Achievements.Instance.Get("FFA_Setup"));
				Assert.Equal(1, Achievements.Instance.Get("ShipsBuilt"));
				Play.Until(host, () => saved().Contains("FFA_Setup"));
			}
		}

		[Fact]
		public void Daily_quest_done_today_brings_the_servers_reward_once_in_its_popup()
		{
			JToken reward = Play.Shipped["dailyReward"];
			// DailyDay is whole UTC days since the Unix epoch, so the quest counts as today's;
			// three won battles fill it, shown as 3/3.
			var stats = new { time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, stats = new { DailyDay = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400, DailyStart = 0, BattlesWon = 3 } };
			using (GameHost host = Play.Menu(done: true, id: "ace", players: Play.Ace(new { achievements = JObject.FromObject(stats).ToString() })))
			{
				Assert.Equal("3/3", Text(DailyQuest.Instance, "m_progressText"));
				Play.Until(host, () => Play.All<DailyCompletePopup>().Count > 0);
				DailyCompletePopup popup = Play.All<DailyCompletePopup>().Single();
				Assert.Equal(new[] { reward["softGain"].ToString(), reward["hardGain"].ToString() }, new[] { Text(popup, "m_softCount"), Text(popup, "m_hardCount") });
				// Ace starts with 1000 soft, 30 hard and no experience, so each total is the start
				// plus the shipped reward.
				Assert.Equal(new[] { 1000 + (int)reward["softGain"], 30 + (int)reward["hardGain"], (int)reward["experienceGain"] }, new[] { PlayerData.softCurrency, PlayerData.hardCurrency, (int)PlayerData.playerExperience });
				var answers = new List<ServerManager.DailyRewardEvent>();
				Action<ServerManager.DailyRewardEvent> onAnswer = answers.Add;
				EventManager.Attach(onAnswer);
				// Cashing again is refused: the answer fails and the soft value still holds the
				// single reward.
				ServerManager.Instance.CashDailyReward();
				Play.Until(host, () => answers.Count > 0);
				EventManager.Detach(onAnswer);
				Assert.False(answers[0].success);
				Assert.Equal(1000 + (int)reward["softGain"], answers[0].newSoftValue);
			}
		}

		[Fact]
		public void Facebook_login_lists_the_friends_who_play_ranked_with_the_player_and_invites_more()
		{
			// The friend's Facebook id is the first key of FB.Friends, and logging out first
			// starts the session disconnected.
			var friend = new { pal = new { id = "pal", nickname = "Pal", rating = 1200, fbId = Facebook.Unity.FB.Friends.Keys.First() } };
			Facebook.Unity.FB.LogOut();
			using (GameHost host = Play.Menu("Nova", done: true, players: friend))
			{
				try
				{
					Assert.True(Play.Press(PlayerMenu.Instance, "m_optionsButton"));
					Assert.True(GameHost.Press("ConnectToFB"));
					// The options label turns to the connected text once login completes, which
					// may take frames.
					Play.Until(host, () => Text(Play.All<Options>().Single(), "m_facebookLabel") == Localizer.Instance.Convert("%CONNECTED%"));
					Assert.True(Play.Press(PlayerMenu.Instance, "m_socialButton"));
					host.Step();
					Assert.True(GameHost.Press("GoToFriends"));
					var rows = (RectTransform)Build.Get(Play.All<FriendsList>().Single(), "m_friendsContainer");
					// Three rows once loaded, the first two the friend at 1200 and the player at
					// 1000, best first; no object named FBConnect or InviteMore is found, while
					// InviteMore(Clone) takes the invite tap.
					Play.Until(host, () => rows.Cast<Transform>().Count() == 3);
					Assert.Null(GameHost.Find("FBConnect") ?? GameHost.Find("InviteMore"));
					Assert.Equal(new[] { "Pal 1200", "Nova 1000" }, rows.Cast<Transform>().Take(2).Select(r => r.FindChild("Name").GetComponent<Text>().text + " " + r.FindChild("Rating").GetComponent<Text>().text));
					int mark = Plugins.CallLog.Lines.Count;
					Assert.True(GameHost.Press("InviteMore(Clone)"));
					Assert.Contains(Play.Calls(mark), c => c.StartsWith("FB.AppRequest("));
				}
				finally
				{
					Facebook.Unity.FB.LogOut();
				}
			}
		}

		[Fact]
		public void Profile_shows_the_chosen_portrait_name_level_and_league_and_follows_the_language_while_shown()
		{
			// league is kept past the session to check that a closed profile stops following
			// language switches.
			Text league;
			using (GameHost host = Play.Menu("Nova", done: true, gender: "Female"))
			{
				Assert.True(Play.Press(PlayerMenu.Instance, "m_profileButton"));
				host.Step();
				ProfileFormExt profile = Play.All<ProfileFormExt>().Single();
				Assert.Equal("Nova", Text(profile, "m_playerName"));
				// Female chosen at the name prompt gives the female sprite and is written to
				// stats.json as gender 2.
				Assert.Same(Build.Get(profile, "m_femaleSprite"), ((Image)Build.Get(profile, "m_character")).sprite);
				Assert.Contains(Localizer.Instance.Convert("%LEVEL%") + " : 1\n", Text(profile, "m_text"));
				// Rating 1000 of the 1100 where the next shipped league begins: about 0.909,
				// checked to 3 places.
				Assert.Equal(1000f / 1100f, ((Image)Build.Get(profile, "m_leagueProgress")).fillAmount, 3);
				league = (Text)Build.Get(profile, "m_leagueName");
				Assert.Equal(Localizer.Instance.Convert("%ACHIEVEMENT_L1%"), league.text);
				Assert.Contains("\"gender\":2", File.ReadAllText(Path.Combine(host.DataPath, "stats.json")));
				Localizer.Instance.SwitchLocale("ru");
				// Switching while the profile is shown updates the league name to its Russian
				// text.
				Assert.Equal(Localizer.Instance.ConvertLang("%ACHIEVEMENT_L1%", "Russian"), league.text);
			}
			string shown = league.text;
			using (Play.Boot())
			{
				Localizer.Instance.SwitchLocale("en");
				// After the session the old league text no longer follows a switch.
				Assert.Equal(shown, league.text);
			}
		}

		[Fact]
		public void Options_switches_are_kept_in_the_settings_file_and_the_language_credits_and_version_show()
		{
			string data;
			using (GameHost host = Play.Menu(done: true))
			{
				data = host.DataPath;
				Assert.True(Play.Press(PlayerMenu.Instance, "m_optionsButton"));
				host.Step();
				Options options = Play.All<Options>().Single();
				((Toggle)Build.Get(options, "m_expertToggle")).isOn = true;
				((Toggle)Build.Get(options, "m_recordingToggle")).isOn = false;
				// Setting the toggles takes effect at once: recording is off before anything is
				// saved.
				Assert.False(Utils.ReplayRecord.ReplayRecordManager.Instance.IsEnabled());
				Assert.True(GameHost.Press("SwitchLanguage"));
				// One tap switches to RU, and menu texts outside the options screen are redone in
				// the new locale.
				Assert.Equal("RU", Text(options, "m_languagesIdLabel"));
				Assert.Equal(Localizer.Instance.Convert("%MENU_OPTIONS%"), GameHost.Find("optionsButton").GetComponentInChildren<Text>().text);
				Assert.True(GameHost.Press("ShowCredits"));
				host.Step();
				Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "credits.txt")), Text(Play.All<Credits>().Single(), "m_text"));
				Assert.True(Play.Press(PlayerMenu.Instance, "m_shipyardButton"));
				Assert.True(Play.Press(PlayerMenu.Instance, "m_optionsButton"));
				// The version label reads the localized word, the application version and the
				// bundle version code in parentheses.
				Assert.Equal(Localizer.Instance.Convert("%VERSION%") + " " + Settings.Instance.applicationVersionHACK + " (" + Settings.Instance.bundleVersionCode + ")", GameHost.Find("Version").GetComponentInChildren<Text>().text);
			}
			// The settings file outlives the session, and the next session starts with the expert
			// view, the ru locale and recording off.
			JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(data, "settings.json")));
			Assert.True((bool)saved["expertModuleView"]);
			Assert.False((bool)saved["recordingEnabled"]);
			using (GameHost host = Play.Menu(done: true, dataPath: data))
			{
				Assert.True(Settings.Instance.expertModuleView);
				Assert.Equal("ru", Localizer.Instance.GetActiveLocale());
				Assert.True(Play.Press(PlayerMenu.Instance, "m_optionsButton"));
				Assert.False(((Toggle)Build.Get(Play.All<Options>().Single(), "m_recordingToggle")).isOn);
			}
		}

		[Fact]
		public void Sync_writes_the_sheet_into_the_string_tables_the_localizer_loads()
		{
			string dir = Directory.CreateTempSubdirectory("sheet-").FullName;
			string tools = Path.Combine(Repo(), "stubs", "LocalizationUtility");
			string path = Environment.GetEnvironmentVariable("PATH");
			// A three-row sheet with id, en and ru columns, in the A1:C3 range set below; %HELLO%
			// leaves its ru cell empty.
			File.WriteAllText(Path.Combine(dir, "sheet.tsv"), "id\ten\tru\n%YES%\tYes\tДа\n%HELLO%\tHello\t\n");
			var sync = ScriptableObject.CreateInstance<RemoteLocalization>();
			Build.Set(sync, "scopes", new[] { "sheets" });
			Build.Set(sync, "ranges", new[] { "A1:C3" });
			// The spreadsheet id is the local file's path; the paths below are given relative to
			// Application.dataPath.
			Build.Set(sync, "spreadsheetId", Path.Combine(dir, "sheet.tsv"));
			Build.Set(sync, "xmlLocalesPath", Path.GetRelativePath(Application.dataPath, Path.Combine(dir, "Localization")));
			Build.Set(sync, "localizationUtilityScriptPath", Path.GetRelativePath(Application.dataPath, Path.Combine(tools, "localization_utility.py")));
			try
			{
				// The tools folder goes first on PATH and GAME_RESOURCES points at the temp
				// folder, where the localizer below finds the written tables; both are undone in
				// finally.
				Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + path);
				Environment.SetEnvironmentVariable("GAME_RESOURCES", dir);
				sync.SyncRemoteLocalization();
				string en = Path.Combine(dir, "Localization", "en.xml");
				// A comment is put into en.xml to show the loader still reads tables holding XML
				// comments.
				File.WriteAllText(en, File.ReadAllText(en).Replace("<strings>", "<strings><!-- from the sheet -->"));
				EngineLoop.Reset();
				Localizer prefab = Build.Prefab<Localizer>();
				Build.Set(prefab, "localizationsPath", "Localization");
				Build.Set(prefab, "localeIdAssociationsPath", "LocaleIdAssociations");
				Build.Set(prefab, "availableLocaleNames", new[] { "en", "ru" });
				Localizer localizer = UnityEngine.Object.Instantiate(prefab);
				localizer.SwitchLocale("ru");
				Assert.Equal("Да", localizer.Convert("%YES%"));
				// The empty ru cell falls back to the English text.
				Assert.Equal("Hello", localizer.Convert("%HELLO%"));
				Assert.NotEqual("Never", sync.GetLastSyncDate());
				// The script writes 160,000 bytes of warnings to stderr (8 × 20000) before its
				// output, more than a pipe buffer usually holds, so the sync has to read the
				// streams while it waits to finish within 30 s.
				File.WriteAllText(Path.Combine(dir, "warns.py"), "import sys\nsys.stderr.write('warning\\n' * 20000)\nprint('done')\n");
				Build.Set(sync, "localizationUtilityScriptPath", Path.GetRelativePath(Application.dataPath, Path.Combine(dir, "warns.py")));
				Assert.True(System.Threading.Tasks.Task.Run(sync.SyncRemoteLocalization).Wait(TimeSpan.FromSeconds(30)));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
				EngineLoop.Reset();
			}
		}

		/// <summary>
		/// CallerFilePath gives this source file's path; two directory levels up from
		/// tests/ServicesTests.cs is the repository root.
		/// </summary>
		static string Repo([CallerFilePath] string file = "")
		{
			return Path.GetDirectoryName(Path.GetDirectoryName(file));
		}

		[Fact]
		public void Trackers_get_each_event_their_permission_allows_with_the_players_attributes()
		{
			using (GameHost host = Play.Menu("Nova", done: true))
			{
				int mark = Plugins.CallLog.Lines.Count;
				// Opening the shop and buying a slot each send one event; exactly three calls name
				// them, so AppsFlyer gets only shop_open and Facebook and Amplitude only BuySlot.
				Assert.True(GameHost.Press("ShopButton"));
				GameHost.Find<ShipyardUI>().BuyShipyardSlot();
				List<string> calls = Play.Calls(mark);
				// The league attribute is the league's English name.
				string league = Localizer.Instance.ConvertLang("%ACHIEVEMENT_L1%", "English");
				Assert.Contains("AppsFlyer.trackRichEvent(shop_open, {[TE_ShopOpen, 1]})", calls);
				Assert.Contains(calls, c => c.StartsWith("FB.LogAppEvent(BuySlot, null, {") && c.Contains("[Nickname, Nova]") && c.Contains("[League, " + league + "]"));
				Assert.Contains(calls, c => c.StartsWith("Amplitude.logEvent(BuySlot, {") && c.Contains("[Level, 1]"));
				Assert.Equal(3, calls.Count(c => c.Contains("BuySlot") || c.Contains("shop_open")));
				host.Step(2);
				mark = Plugins.CallLog.Lines.Count;
				Play.All<ShopButton>().First().OnButton();
				Assert.Contains(Play.Calls(mark), c => c.StartsWith("AppsFlyer.trackRichEvent(shop_try_buy"));
			}
		}

		[Fact]
		public void Games_service_of_the_platform_logs_in_reports_scores_and_opens_its_achievements()
		{
			using (GameHost host = Play.Menu(done: true))
			{
				Assert.Equal(GamesServicePlatform.GooglePlayGames, GamesServiceManager.Instance.Platform);
				Assert.True(GamesServiceManager.Instance.IsLoggedIn());
				bool reported = false;
				// The callback has run by the time ReportScore returns, since reported is checked
				// on the next line.
				GamesServiceManager.Instance.ReportScore("level", 4, ok => reported = ok);
				Assert.True(reported);
				Assert.Equal(4, PlayGamesPlatform.Instance.Scores["level"]);
				byte[] loaded = null;
				// Loading runs inside the save's callback; three frames later the saved byte is
				// back.
				GamesServiceManager.Instance.SaveGameProgress("progress", new byte[] { 7 }, (ok, error) => GamesServiceManager.Instance.LoadGameProgress("progress", (data, status) => loaded = data));
				host.Step(3);
				Assert.Equal(new byte[] { 7 }, loaded);
				int mark = Plugins.CallLog.Lines.Count;
				Assert.True(Play.Press(PlayerMenu.Instance, "m_leaderboardButton"));
				// The leaderboard button opens only the achievements view, one call in all.
				Assert.Equal(new[] { "PlayGamesPlatform.ShowAchievementsUI()" }, Play.Calls(mark));
				Assert.True(Play.Press(PlayerMenu.Instance, "m_optionsButton"));
				// The connect button toggles: the first tap logs out and the label asks to
				// connect, the second logs in again.
				Assert.True(GameHost.Press("ConnectToGamesService"));
				Assert.False(GamesServiceManager.Instance.IsLoggedIn());
				Assert.Equal(Localizer.Instance.Convert("%CONNECT%"), Text(Play.All<Options>().Single(), "m_gamesServiceLabel"));
				Assert.True(GameHost.Press("ConnectToGamesService"));
				Assert.True(GamesServiceManager.Instance.IsLoggedIn());
			}
		}

		[Fact]
		public void Battle_is_recorded_when_recording_is_on()
		{
			using (GameHost host = Play.Menu(done: true, id: "ace", players: Play.Ace(null, new { modules = Play.FullFighter })))
			{
				int mark = Plugins.CallLog.Lines.Count;
				// Until wraps the press because the yard may not take it yet; the battle then runs
				// until recording stops, and the result goes in as metadata.
				Play.Until(host, () => Play.Press(GameHost.Find<ShipyardUI>(), "m_battleButton"));
				Play.Until(host, () => Play.Calls(mark).Contains("Everyplay.StartRecording()"));
				Play.Battle(host, () => Play.Calls(mark).Contains("Everyplay.StopRecording()"));
				Assert.Contains(Play.Calls(mark), c => c.StartsWith("Everyplay.SetMetadata({[Battle Result, "));
			}
		}

		[Fact]
		public void Music_plays_the_menu_clip_and_turning_sound_off_mutes_the_mixer_for_good()
		{
			string data;
			using (GameHost host = Play.Menu(done: true))
			{
				data = host.DataPath;
				host.Step(60);
				var sources = (List<AudioSource>)Build.Get(AudioManager.Instance, "m_sources");
				Assert.Contains(sources, s => s.isPlaying && s.clip.name == "musicMenu");
				var mixer = (UnityEngine.Audio.AudioMixer)Build.Get(AudioManager.Instance, "m_masterMixer");
				// 0 is full volume; turning the sound toggle off sets the master to -80.
				Assert.True(mixer.GetFloat("masterVolume", out float volume) && volume == 0f);
				Assert.True(Play.Press(PlayerMenu.Instance, "m_optionsButton"));
				((Toggle)Build.Get(Play.All<Options>().Single(), "m_soundToggle")).isOn = false;
				Assert.True(mixer.GetFloat("masterVolume", out volume) && volume == -80f);
			}
			// Boot alone, before any login, already reads the mute from the data folder.
			using (Play.Boot(data))
			{
				var mixer = (UnityEngine.Audio.AudioMixer)Build.Get(AudioManager.Instance, "m_masterMixer");
				Assert.True(mixer.GetFloat("masterVolume", out float volume) && volume == -80f);
			}
		}

		[Fact]
		public void Repair_over_thirty_seconds_schedules_a_notification_and_a_ready_ship_clears_it()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			var scheduled = UTNotifications.Manager.Instance.Scheduled;
			// A stale entry under id 1 is planted to show the login clears it.
			scheduled[1] = "stale";
			// Slot 0 repairs until 600 s from now at durability 0; slot 1 is a default ready
			// fighter.
			using (GameHost host = Play.Menu(done: true, id: "ace", players: Play.Ace(null, new { repairEnd = now + 600, durability = 0 }, new { })))
			{
				Assert.Contains(Localizer.Instance.Convert("%SHIP_READY_NOTIFICATION%"), scheduled[0]);
				Assert.False(scheduled.ContainsKey(1));
				// The due time is the text before " | "; 550 to 610 s around the 600 s repair
				// leaves room for the boot.
				var due = DateTime.Parse(scheduled[0].Split(" | ")[0]).ToUniversalTime();
				Assert.InRange((due - DateTime.UtcNow).TotalSeconds, 550, 610);
			}
		}

		[Fact]
		public void Battles_fought_while_away_are_summed_up_on_return_and_a_new_league_is_shown()
		{
			// Three away battles: two wins paying 120 and 80, one loss paying nothing, summed as
			// 2, 1 and 200.
			var away = new { retention = new[] { new { result = true, blueprint = "Fighter1", slot = 0, rewardMoney = 120, rewardXP = 30 }, new { result = false, blueprint = "Fighter1", slot = 0, rewardMoney = 0, rewardXP = 0 }, new { result = true, blueprint = "Fighter1", slot = 0, rewardMoney = 80, rewardXP = 20 } } };
			using (GameHost host = Play.Menu(done: true, id: "ace", players: Play.Ace(away, new { modules = Play.FullFighter })))
			{
				RetentionPopup popup = Play.All<RetentionPopup>().Single();
				Assert.Equal(new[] { "2", "1", "200" }, new[] { Text(popup, "m_summaryWins"), Text(popup, "m_summaryLosses"), Text(popup, "m_softGainText") });
				popup.Close();
				Assert.Empty(ServerManager.Instance.retentionBattles);

				// In a battle scene at rating 1090, a reward event raising it to 1106 crosses the
				// second league's start at 1100, so one LeagueUp shows it; Facebook is logged in
				// for the share.
				UnityEngine.SceneManagement.SceneManager.LoadScene("BattleScene");
				host.Step(2);
				PlayerData.rating = 1090;
				Facebook.Unity.FB.LogInWithReadPermissions();
				try
				{
					EventManager.Send(new ServerManager.BattleRewardEvent { rating = 1106, enemyRating = 1000 });
					Play.Until(host, () => Play.All<LeagueUp>().Count == 1);
					Assert.Equal(Localizer.Instance.Convert("%ACHIEVEMENT_L2%"), Text(Play.All<LeagueUp>().Single(), "m_leagueText"));
					int mark = Plugins.CallLog.Lines.Count;
					Assert.True(Play.Press(Play.All<LeagueUp>().Single(), "m_shareButton"));
					Assert.Contains(Play.Calls(mark), c => c.StartsWith("FB.ShareLink("));
				}
				finally
				{
					Facebook.Unity.FB.LogOut();
				}
			}
		}
	}
}
