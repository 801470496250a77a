// The objects each scene holds, as its scene file would: made here, their empty references filled by Build;
// only the values the game needs to run are set by hand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Audio;
using Data;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.GamesService;
using Utils.Localization;
using Unibill.Demo;
using Utils.ReplayRecord;

namespace Host
{
	public static class Scenes
	{
		public const string First = "Splash";

		public static void Register()
		{
			Add("Splash", Splash);
			Add("Intro", Intro);
			Add("PlayerMenu", PlayerMenu);
			Add("RerollScene", Reroll);
			Add("BattleScene", Battle);
		}

		static void Add(string name, Action build)
		{
			EngineLoop.SceneBuilders[name] = () =>
			{
				Debug.Log("Host: scene " + name);
				build();
				Build.Fill();
			};
		}

		// The first scene: the persistent singletons, then the intro.
		static void Splash()
		{
			List<Component> singletons = Singletons();
			Build.Set(Build.Add<SingletonSpawner>(), "m_singletons", singletons.ConvertAll(c => c.gameObject));
			Settings settings = (Settings)singletons[0];
			System.Reflection.Assembly game = typeof(Settings).Assembly;
			VersionLogController log = Build.Add<VersionLogController>();
			log.ProjectName = Application.productName;
			log.Version = settings.applicationVersionHACK + " (" + settings.bundleVersionCode + ")";
			log.BuildDate = File.GetLastWriteTimeUtc(game.Location).ToString("yyyy-MM-dd HH:mm") + " UTC";
			log.BuildType = ((System.Reflection.AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(game, typeof(System.Reflection.AssemblyConfigurationAttribute)))?.Configuration;
			Build.Set(Build.Add<SceneLoader>(), "sceneName", "Intro");
		}

		static void Intro()
		{
			Cameras();
			IntroAnimator intro = Build.Add<IntroAnimator>();
			Wire(intro.transform, "GuestButton", intro, "LoginGuest");
			Wire(intro.transform, "FacebookButton", intro, "LoginFB");
			Build.Set(Build.Add<MusicStarter>(), "m_musicType", AudioManager.Music.Menu);
		}

		static List<Component> Singletons()
		{
			JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json")));
			var list = new List<Component>();

			Settings settings = Build.Prefab<Settings>();
			settings.applicationVersionHACK = "1.0.0";
			settings.bundleVersionCode = "1";
			settings.buildNumber = "1";
			int leagues = data["leagues"].Count();
			settings.leagueLogos = Enumerable.Range(1, leagues).Select(i => "League" + i).ToArray();
			settings.leagueIcons = settings.leagueLogos.Select(n => new Sprite { name = n }).ToArray();
			list.Add(settings);

			Localizer localizer = Build.Prefab<Localizer>();
			Build.Set(localizer, "localizationsPath", "Localization");
			Build.Set(localizer, "localeIdAssociationsPath", "LocaleIdAssociations");
			Build.Set(localizer, "availableLocaleNames", new[] { "en", "ru" });
			list.Add(localizer);

			BlueprintDatabase blueprints = Build.Prefab<BlueprintDatabase>();
			blueprints.values.AddRange(Blueprints(data));
			list.Add(blueprints);
			ModuleDatabase modules = Build.Prefab<ModuleDatabase>();
			modules.values.AddRange(Modules(data));
			list.Add(modules);

			PopupManager popups = Build.Prefab<PopupManager>();
			Popup loading = Build.Child<Popup>(popups.transform, "Loading");
			loading.gameObject.SetActive(false);
			Build.Set(popups, "m_loadingPopup", loading);
			ModuleInfoPopup info = Build.Prefab<ModuleInfoPopup>();
			foreach (string dots in new[] { "m_durabilityDots", "m_damageDots", "m_powerDots", "m_powerGenDots" })
			{
				Build.Set(info, dots, Enumerable.Range(0, 5).Select(i => Build.Child<Image>(info.transform, dots.Substring(2) + i)).ToList());
			}
			Build.Set(popups, "m_moduleInfoPopup", info);
			ShopPopup shop = Build.Prefab<ShopPopup>("ShopPopup");
			Build.Set(popups, "m_shopPopupPrefab", shop);
			var bundles = new List<ShopPopup.BundlePicPair>();
			foreach (JProperty iap in ((JObject)data["iaps"]).Properties())
			{
				ShopButton button = Build.Child<ShopButton>(shop.transform, iap.Name);
				Build.Wire(button.gameObject, button, "OnButton");
				Build.Set(button, "m_bonusTextFormat", "+{0}% {1}");
				Build.Set(button, "m_bonusTextLocaleId", "%BONUS%");
				bundles.Add(new ShopPopup.BundlePicPair { bundle = iap.Name, picture = new Sprite() });
			}
			Build.Set(shop, "m_bundlePicPair", bundles);
			list.Add(popups);

			Doors doors = Build.Prefab<Doors>();
			Build.Set(doors, "m_tips", new List<string> { "%TIP_1%", "%TIP_2%", "%TIP_3%", "%TIP_4%" });
			Build.Set(doors, "m_animator", Clips(doors.gameObject, 0.5f, "DoorsClose", "OnClose", "DoorsOpen", "OnOpen"));
			list.Add(doors);

			AudioManager audio = Build.Prefab<AudioManager>();
			var channels = Enum.GetValues(typeof(AudioManager.Channel)).Cast<AudioManager.Channel>().ToList();
			Build.Set(audio, "m_mixerChannels", channels);
			Build.Set(audio, "m_mixerGroups", channels.ConvertAll(c => new UnityEngine.Audio.AudioMixerGroup { name = c.ToString() }));
			foreach (string music in new[] { "m_musicMenu", "m_musicBattle", "m_musicVictory", "m_musicDefeat" })
			{
				Build.Set(audio, music, new List<AudioClip> { new AudioClip { name = music.Substring(2), length = 60f } });
			}
			list.Add(audio);
			list.Add(Build.Prefab<UIAudio>());

			list.Add(Build.Prefab<TrackPermissions>());
			TrackerManager trackers = Build.Prefab<TrackerManager>();
			foreach (Type tracker in new[] { typeof(FBTracker), typeof(AmplitudeTracker), typeof(AppsFlyerTracker), typeof(MATTracker), typeof(TuneScript) })
			{
				Build.Attach(Build.New(tracker.Name, trackers.transform), tracker);
			}
			list.Add(trackers);
			list.Add(Build.Prefab<AnalyticsManager>());

			FirstTimeFlow flow = Build.Prefab<FirstTimeFlow>();
			TutorialPopup dialog = Build.Prefab<TutorialPopup>("Dialog");
			Build.Set(dialog, "m_animator", Clips(dialog.gameObject, 0.3f, "Show", "AnimateText"));
			Build.Set(flow, "m_dialogPrefab", dialog);
			list.Add(flow);
			list.Add(Build.Prefab<Achievements>());
			AchievementPopupper popupper = Build.Prefab<AchievementPopupper>();
			AchievementPopup achievement = Build.Prefab<AchievementPopup>();
			Clips(achievement.gameObject, 3f, "", "DestroyThis");
			Build.Set(popupper, "m_popupPrefab", achievement);
			list.Add(popupper);
			list.Add(Build.Prefab<ShipSpriteCache>());
			ServerManager server = Build.Prefab<ServerManager>();
			Build.Set(server, "m_nicknamePrompt", NamePrompt());
			list.Add(server);
			list.Add(Build.Prefab<Shipyard>());
			list.Add(Build.Prefab<BattleManager>());
			list.Add(Build.Prefab<Biller>());
			GamesServiceController games = Build.Prefab<GamesServiceController>();
			Build.Set(games, "achievementsData", JToken.FromObject(Achievements.achievements.Select(a => new { internalId = a.id, platforms = new[] { new { platform = GamesServicePlatform.GooglePlayGames, externalId = "ach_" + a.id } } })));
			Build.Set(games, "leaderboardsData", JToken.FromObject(new[] { new { platform = GamesServicePlatform.GooglePlayGames, pairs = new[] { "rating", "level" }.Select(k => new { key = k, value = "lb_" + k }) } }));
			list.Add(games);
			list.Add(Build.Prefab<ReplayRecordController>());
			return list;
		}

		// The name prompt ServerManager shows a new player: the name field, the confirm button and the two gender buttons.
		static NicknamePrompt NamePrompt()
		{
			NicknamePrompt prompt = Build.Prefab<NicknamePrompt>();
			Build.Set(prompt, "m_promptWindow", Build.Child<InputField>(prompt.transform, "PromptWindow").gameObject);
			Build.Set(prompt, "m_confirmButton", Wire(prompt.transform, "ConfirmButton", prompt, "TryName").gameObject);
			PortraitSelector portrait = Build.Child<PortraitSelector>(prompt.transform, "Portrait");
			var genders = new[] { PlayerData.Genders.Male, PlayerData.Genders.Female }.Select(g =>
			{
				NamePromptGenderButton button = Build.Child<NamePromptGenderButton>(prompt.transform, g + "Button");
				Build.Set(button, "m_gender", g);
				Build.Set(button, "m_namePromprt", prompt);
				Build.Set(button, "m_portraitSelector", portrait);
				Build.Wire(button.gameObject, button, "Choose");
				return button;
			}).ToArray();
			Build.Set(genders[0], "m_pair", genders[1]);
			Build.Set(genders[1], "m_pair", genders[0]);
			return prompt;
		}

		// The blueprint assets, one per key of the data file's "blueprints", with the fields of the same names it gives.
		static List<Blueprint> Blueprints(JObject data)
		{
			var list = new List<Blueprint>();
			foreach (JProperty p in data["blueprints"])
			{
				var bp = ScriptableObject.CreateInstance<Blueprint>();
				bp.name = p.Name;
				bp.width = (int)p.Value["w"];
				bp.height = (int)p.Value["h"];
				bp.grid = p.Value["g"].ToObject<ModuleTypes[]>();
				bp.modGrid = new int[bp.grid.Length];
				bp.icon = new Sprite { name = p.Name };
				Copy(p.Value, bp);
				list.Add(bp);
			}
			foreach (JProperty p in data["blueprints"].Where(p => p.First["sname"] != null))
			{
				list.Find(b => b.name == p.Name).supportShip = list.Find(b => b.name == (string)p.Value["sname"]);
			}
			return list;
		}

		// The module prefabs: the class named by "kind", named after the key, with the kind of cell ("t") and category ("cat") the data gives.
		static List<Module> Modules(JObject data)
		{
			var list = new List<Module>();
			foreach (JProperty p in data["modules"])
			{
				Type kind = typeof(Module).Assembly.GetType("ShipBuilding.Modules." + (string)p.Value["kind"]);
				var module = (Module)Build.Prefab(kind, p.Name);
				Build.Set(module, "m_type", p.Value["t"].ToObject<ModuleTypes>());
				Build.Set(module, "m_category", p.Value["cat"].ToObject<ModuleCategories>());
				Build.Set(module, "m_icon", new Sprite { name = p.Name });
				if (module is EMPLauncher)
				{
					Build.Set(module, "m_torpedoPrefab", Build.Prefab<ShipBuilding.Projectiles.EMPTorpedo>("EMPTorpedo"));
				}
				if (module is ScrapLauncher)
				{
					Build.Set(module, "m_scrapSpriteList", new List<Sprite> { new Sprite { name = "Scrap" } });
				}
				if (module is Gun)
				{
					Build.Set(module, "m_shootSounds", new List<AudioClip> { new AudioClip { name = p.Name + "Shoot" } });
				}
				foreach (JProperty field in p.Value["fields"] ?? new JObject())
				{
					Build.Set(module, field.Name, ((JValue)field.Value).Value);
				}
				list.Add(module);
			}
			return list;
		}

		static void Copy(JToken values, object target)
		{
			foreach (JProperty p in values.Children<JProperty>())
			{
				var f = target.GetType().GetField(p.Name);
				f?.SetValue(target, p.Value.ToObject(f.FieldType));
			}
		}

		// An Animator on the object whose states run the given methods (state, method, ...) as the clips' events would.
		static Animator Clips(GameObject go, float length, params string[] events)
		{
			Animator animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
			AnimationEvents clips = go.AddComponent<AnimationEvents>();
			clips.length = length;
			for (int i = 0; i < events.Length; i += 2)
			{
				clips.events[events[i]] = events[i + 1];
			}
			return animator;
		}

		// The main camera first (Camera.main is the first one), then the UI's.
		static Camera Cameras()
		{
			Camera main = Build.Add<Camera>("Main Camera");
			Build.Add<Camera>("UI Camera");
			return main;
		}

		static void PlayerMenu()
		{
			Camera camera = Cameras();
			Build.Attach(camera.gameObject, typeof(BuildCamera));
			Build.Attach(camera.gameObject, typeof(BuildCameraController));
			Build.Add<UnityEngine.EventSystems.EventSystem>();
			UI.PlayerMenu menu = Build.Add<UI.PlayerMenu>();
			ShipyardUI yard = Build.Add<ShipyardUI>("Shipyard");
			Build.Set(menu, "m_shipyard", yard);
			ShipPurchaseCategorySelector categories = Build.Add<ShipPurchaseCategorySelector>();
			Build.Set(categories, "m_categoryContainer", Build.Child<VerticalLayoutGroup>(categories.transform, "Container").transform);
			ShipCategory category = Build.Prefab<ShipCategory>("CategoryTemplate");
			Wires(category, "m_button", "OnClick");
			Build.Set(categories, "m_categoryTemplate", category);
			ModuleCategoryButton group = Build.Prefab<ModuleCategoryButton>("CategoryButton");
			Build.Wire(group.gameObject, group, "MouseDown");
			ModuleCategory groups = Build.Prefab<ModuleCategory>();
			Build.Set(groups, "m_categoryButtonPrefab", group);
			Build.Set(Build.Add<ModulePicker>(), "m_moduleCategoryPrefab", groups);
			foreach (Type t in new[] { typeof(ModuleUIHandler), typeof(PowerMeter), typeof(HelpModuleDrag), typeof(FTFHighlighter), typeof(MouseOverFix), typeof(DurabilityBar), typeof(DailyQuest), typeof(BuildHelper) })
			{
				Build.Attach(Build.New(t.Name, null), t);
			}

			GameObject tech = Panel<UI.TechTree.TechTree>();
			UI.TechTree.TechTreeButton techButton = Build.Prefab<UI.TechTree.TechTreeButton>("TechTemplate");
			Wires(techButton, "m_button", "ShowInfo");
			Build.Set(tech.GetComponent<UI.TechTree.TechTree>(), "m_techTemplate", techButton);
			Build.Set(menu, "m_techTree", tech);
			GameObject social = Panel<SocialNavigation>();
			FriendsList friends = Build.Child<FriendsList>(social.transform, "Friends");
			Build.Set(friends, "m_friendTemplate", Row(friends.transform, "FriendTemplate", "Rating", "Name"));
			Build.Set(friends, "m_youTemplate", Row(friends.transform, "YouTemplate", "Rating", "Name"));
			Leaderboard leaderboard = Build.Child<Leaderboard>(social.transform, "Leaderboard");
			Build.Set(leaderboard, "m_rowTemplate", Row(leaderboard.transform, "RowTemplate", "Rating", "Name"));
			Wire(social.transform, "GoToLeaderboard", social.GetComponent<SocialNavigation>(), "GoToLeaderboard");
			Wire(social.transform, "GoToFriends", social.GetComponent<SocialNavigation>(), "GoToFriends");
			GameObject connect = Wire(friends.transform, "FBConnect", friends, "ConnectToFB").gameObject;
			Build.Set(friends, "m_fbConnect", connect);
			InviteFriendsButton invite = Build.Child<InviteFriendsButton>(friends.transform, "InviteMore");
			Build.Set(friends, "m_inviteMore", Build.Wire(invite.gameObject, invite, "InviteFBFriends").gameObject);
			// Templates start hidden: their clones are shown.
			connect.SetActive(false);
			invite.gameObject.SetActive(false);
			Build.Set(menu, "m_social", social);
			GameObject achievements = Panel<AchievementsNavigation>();
			Wire(achievements.transform, "GoToAchievements", achievements.GetComponent<AchievementsNavigation>(), "GoToAchievements");
			Build.Set(menu, "m_leaderboards", achievements);
			Build.Set(menu, "m_profile", Panel<ProfileFormExt>());
			GameObject options = Panel<Options>();
			Options settings = options.GetComponent<Options>();
			Build.Set(settings, "m_gamesServiceLogos", Enum.GetNames(typeof(GamesServicePlatform)).Select(n => new Sprite { name = n }).ToArray());
			foreach (string toggle in new[] { "m_soundToggle:ToggleSound", "m_expertToggle:ToggleExpertModuleView", "m_recordingToggle:ToggleRecordingEnabled" })
			{
				string[] pair = toggle.Split(':');
				Toggle t = Build.Child<Toggle>(options.transform, pair[0].Substring(2));
				Build.Wire(t.gameObject, settings, pair[1]);
				Build.Set(settings, pair[0], t);
			}
			foreach (string handler in new[] { "ShowCredits", "ConnectToFB", "ConnectToGamesService", "SwitchLanguage" })
			{
				Wire(options.transform, handler, settings, handler);
			}
			Captions(options.transform, "soundToggle", "%OPTIONS_SOUND%", "expertToggle", "%OPTIONS_EXPERT%", "recordingToggle", "%OPTIONS_RECORDING%",
				"ShowCredits", "%OPTIONS_CREDITS%", "SwitchLanguage", "%OPTIONS_LANGUAGE%", "Version", "%VERSION%");
			Text version = options.transform.FindChild("Version/Label").GetComponent<Text>();
			Build.Set(Build.Attach(version.gameObject, typeof(VersionNumberText)), "m_text", version);
			Build.Set(menu, "m_options", options);

			GameObject ffa = Panel<FFASetup>();
			Build.Set(ffa.GetComponent<FFASetup>(), "m_fleetView", Fleet(ffa.transform, "Fleet"));
			GameObject ship = Row(ffa.transform, "ShipTemplate", "ShipName", "CreditsArea/Soft");
			Build.Child<Image>(ship.transform, "ShipIcon");
			Build.Child<Button>(ship.transform, "PlusIcon");
			Build.Set(ffa.GetComponent<FFASetup>(), "m_shipTemplate", ship);
			Wires(ffa.GetComponent<FFASetup>(), "m_ffaButton", "GoToBattle");
			Build.Set(menu, "m_ffa", ffa);
			GameObject arena = Panel<FFABattle>();
			FFABattle battle = arena.GetComponent<FFABattle>();
			var fleets = Enumerable.Range(0, 5).ToArray();
			Build.Set(battle, "m_teamColors", new[] { Color.green, Color.red, Color.blue, Color.yellow, new Color(1f, 0f, 1f) });
			Build.Set(battle, "m_fleetViews", fleets.Select(i => Fleet(arena.transform, "Fleet" + i)).ToArray());
			Build.Set(battle, "m_fleetNames", fleets.Select(i => Build.Child<Text>(arena.transform, "FleetName" + i)).ToArray());
			Build.Set(battle, "m_fleetIconContainers", fleets.Select(i => (RectTransform)Build.Child<Image>(arena.transform, "FleetIcon" + i + "/Flag").transform.parent).ToArray());
			Build.Set(battle, "m_slotTemplate", Build.Child<Image>(arena.transform, "SlotTemplate/Icon").transform.parent.gameObject);
			Wires(battle, "m_rewardsButton", "ShowRewards");
			Build.Set(battle, "m_seenRewardsButton", Wire(arena.transform, "seenRewardsButton", menu, "GoToFFA"));
			Build.Set(menu, "m_ffaBattle", arena);

			Wires(menu, "m_profileButton", "GoToProfile", "m_shipyardButton", "GoToShipyard", "m_socialButton", "GoToSocial", "m_leaderboardButton", "GoToLeaderboards",
				"m_teachTreeButton", "GoToTechTree", "m_optionsButton", "GoToOptions", "m_ffaButton", "GoToFFA");
			Captions(menu.transform, "profileButton", "%MENU_PROFILE%", "shipyardButton", "%MENU_SHIPYARD%", "socialButton", "%MENU_SOCIAL%", "leaderboardButton", "%MENU_LEADERBOARDS%",
				"teachTreeButton", "%MENU_TECH_TREE%", "optionsButton", "%MENU_OPTIONS%", "ffaButton", "%MENU_FFA%");
			Wire(menu.transform, "ShopButton", menu, "GoToShop");
			Wires(yard, "m_editButton", "EditShip", "m_acceptButton", "AcceptModificationButton", "m_cancelButton", "CancelModifications", "m_undoButton", "Undo",
				"m_battleButton", "BattleShip", "m_practiceButton", "BattleShipPractice", "m_sellButton", "SellShip", "m_buyButton", "BuyShip", "m_unlockSlotButton", "BuyShipyardSlot",
				"m_yardLeftButton", "PreviousShip", "m_yardRightButton", "NextShip", "m_buyLeftButton", "PreviousShip", "m_buyRightButton", "NextShip", "m_modButton", "ShowModUI");
			ReplacePopup replace = Build.Prefab<ReplacePopup>();
			Text question = Build.Child<Text>(replace.transform, "Text");
			question.text = "%REPLACE_SHIP%";
			Build.Set(replace, "m_text", question);
			Build.Set(yard, "m_replacePopup", replace);
			TimeoutPopup repaired = Build.Prefab<TimeoutPopup>("RepairPopup");
			Build.Set(repaired, "m_timer", 2f);
			Build.Set(yard, "m_repairPopup", repaired);
			RetentionPopup retention = Build.Prefab<RetentionPopup>();
			RetentionDetailPopup details = Build.Prefab<RetentionDetailPopup>();
			GameObject element = Row(details.transform, "Element", "EnemyName", "EnemyShip", "PlayerName", "PlayerShip", "Win/SoftGain");
			Build.Attach(element, typeof(Image));
			Build.Attach(element, typeof(Animator));
			Build.Set(details, "m_element", element);
			Build.Set(retention, "m_retentionDetailPopupPrefab", details);
			Build.Set(menu, "m_retentionPopupPrefab", retention);
			foreach (string handler in new[] { "RepairShip", "ShowTradeShipPopup", "BuyLocked", "GoBackToYardButton", "ShowSupportShip", "ShowMainShip" })
			{
				Wire(yard.transform, handler, yard, handler);
			}
			Build.Set(Build.Add<MusicStarter>(), "m_musicType", AudioManager.Music.Menu);
		}

		static void Reroll()
		{
			Cameras();
			RerollManager reroll = Build.Add<RerollManager>();
			RerollButton buttons = reroll.gameObject.AddComponent<RerollButton>();
			// Not interactable until the enemy has come.
			foreach (string name in new[] { "Reroll", "Fight" })
			{
				Button button = Wire(reroll.transform, name + "Button", buttons, name);
				button.interactable = false;
				Build.Set(reroll, "m_" + name.ToLower() + "Button", button);
			}
		}

		static void Battle()
		{
			Camera camera = Cameras();
			Build.Attach(camera.gameObject, typeof(BattleCameraController));
			Build.Add<BattleIntro>();
			BattleResultPopup result = Build.Add<BattleResultPopup>();
			GameObject content = Build.New("Content", result.transform);
			content.SetActive(false);
			Build.Set(result, "m_content", content);
			Build.Set(result, "m_okButton", Wire(content.transform, "okButton", result, "OK"));
			Build.Set(result, "m_shareButton", Wire(content.transform, "shareButton", result, "ShareReplay"));
			LeagueUp league = Build.Prefab<LeagueUp>();
			Build.Set(league, "m_shareButton", league.transform.FindChild("ShareInFB").GetComponent<Button>());
			Build.Set(result, "m_leagueUpPrefab", league);
			ExperienceCounter counter = Build.Child<ExperienceCounter>(result.transform, "experienceCounter");
			TimeoutPopup levelUp = Build.Child<TimeoutPopup>(counter.transform, "levelUpPopup");
			levelUp.gameObject.SetActive(false);
			Build.Set(levelUp, "m_timer", 2f);
			Build.Set(counter, "m_levelUpPopup", levelUp);
			Build.Set(result, "m_experienceCounter", counter);
			// The battle meters with the forfeit button, shown and hidden by the states the battle plays on the UI's Animator.
			GameObject ui = Build.New("UI", null);
			Build.Attach(ui, typeof(Animator));
			GameObject meters = Build.New("BattleMeters", ui.transform);
			meters.SetActive(false);
			AnimationShows shows = ui.AddComponent<AnimationShows>();
			shows.states["ShowBattleMeters"] = true;
			shows.states["HideBattleMeters"] = false;
			shows.objects.Add(meters);
			ForfeitButton forfeit = Build.Add<ForfeitButton>(null, meters.transform);
			Build.Wire(forfeit.gameObject, forfeit, "Forfeit");
			HealthToggle health = Build.Add<HealthToggle>();
			Build.Wire(health.gameObject, health, "Toggle");
			foreach (Type t in new[] { typeof(HelpModuleDrag), typeof(DurabilityBar), typeof(PowerMeter), typeof(EffectManager) })
			{
				Build.Attach(Build.New(t.Name, null), t);
			}
			Build.Set(Build.Add<ProjectileCache>(), "m_poolList", Projectiles());
			TipManager tips = Build.Add<TipManager>();
			foreach (string kind in new[] { "Ballistic", "Missile", "Laser", "Misc" })
			{
				Build.Set(tips, "m_" + kind.ToLower() + "Tips", new List<string> { "%TIP_" + kind.ToUpper() + "_1%", "%TIP_" + kind.ToUpper() + "_2%" });
			}
			Build.Set(Build.Add<MusicStarter>(), "m_musicType", AudioManager.Music.Battle);
		}

		// The projectile cache's pool: every projectile prefab the modules fire.
		public static List<ShipBuilding.Projectiles.Projectile> Projectiles()
		{
			return ModuleDatabase.Instance.values.SelectMany(m => m.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Select(f => f.GetValue(m)).OfType<ShipBuilding.Projectiles.Projectile>()).Distinct().ToList();
		}

		// A screen of the menu: shown by its bar button, hidden at the start.
		static GameObject Panel<T>() where T : Component
		{
			GameObject go = Build.Add<T>().gameObject;
			go.SetActive(false);
			return go;
		}

		// A row template with Text children at the given paths.
		static GameObject Row(Transform parent, string name, params string[] texts)
		{
			GameObject row = Build.New(name, parent);
			Array.ForEach(texts, t => Build.Child<Text>(row.transform, t));
			return row;
		}

		// A fleet of nine slots, each an "Icon" beside its "Flag".
		static FFAFleetView Fleet(Transform parent, string name)
		{
			FFAFleetView fleet = Build.Child<FFAFleetView>(parent, name);
			Build.Set(fleet, "m_slotIcons", Enumerable.Range(0, 9).Select(i =>
			{
				Build.Child<Image>(fleet.transform, "Slot" + i + "/Flag");
				return Build.Child<Image>(fleet.transform, "Slot" + i + "/Icon");
			}).ToList());
			return fleet;
		}

		// Buttons for the target's Button fields, each running its handler: field, method, field, method, ...
		static void Wires(Component target, params string[] pairs)
		{
			for (int i = 0; i < pairs.Length; i += 2)
			{
				Build.Set(target, pairs[i], Wire(target.transform, pairs[i].Substring(2), target, pairs[i + 1]));
			}
		}

		// Captions of the children (child, string id, ...): a "Label" whose text is the id, localized by its TextLocalizer.
		static void Captions(Transform parent, params string[] pairs)
		{
			for (int i = 0; i < pairs.Length; i += 2)
			{
				Text label = Build.Child<Text>(parent, pairs[i] + "/Label");
				label.text = pairs[i + 1];
				Build.Attach(label.gameObject, typeof(TextLocalizer));
			}
		}

		// A child button that runs target.method, as the scene wires it.
		static Button Wire(Transform parent, string name, Component target, string method)
		{
			return Build.Wire(Build.Child<RectTransform>(parent, name).gameObject, target, method);
		}
	}
}
