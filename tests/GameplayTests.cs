/*
 * Drives the whole game through a GameHost as a player's taps and drags would, then checks the
 * saved player state, the shipyard and the popups that result. Pilot presses menu buttons and
 * waits for the screen to settle after each press. Hand works the build screen through simulated
 * mouse input, stepping frames between moves. A test reads state only once the game has finished
 * reacting. Each test opens its host in a using block, and several then open a second host on the
 * first one's DataPath to prove that what was done reached the save. Static state such as
 * PlayerData, singletons and EventManager handlers outlives a host, so tests reset what a later
 * check depends on and detach the handlers they attach.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// The taps a returning pilot ("ace" of Play.Ace, past the first-time flow) makes on the menu's screens.
	static class Pilot
	{
		/// <summary>
		/// Play.Ace returns the players object keyed by "ace", which is the id this host logs in
		/// as. done: true skips the first-time flow, so a test can start tapping menu buttons at
		/// once.
		/// </summary>
		public static GameHost Returning(object player, params object[] slots)
		{
			return Play.Menu(done: true, players: Play.Ace(player, slots), id: "ace");
		}

		// The save data of a ship of the blueprint with the modules ("name@x,y").
		public static string Ship(string blueprint, params string[] modules)
		{
			// The string must match Ship.GetShipSaveData() exactly, because tests compare the two
			// with Assert.Equal. So the keys go in the order blueprint, modules, then name, x, y,
			// and Formatting.None leaves out all whitespace. Splitting on '@' and ',' turns
			// "Ballistic1x1@0,0" into name "Ballistic1x1", x 0, y 0, which gives
			// {"blueprint":"Fighter1","modules":[{"name":"Ballistic1x1","x":0,"y":0}]}. With no
			// modules the array is []. A spec without both coordinates throws, in int.Parse or on
			// p[2].
			return new JObject { ["blueprint"] = blueprint, ["modules"] = new JArray(modules.Select(m =>
			{
				string[] p = m.Split('@', ',');
				return new JObject { ["name"] = p[0], ["x"] = int.Parse(p[1]), ["y"] = int.Parse(p[2]) };
			})) }.ToString(Newtonsoft.Json.Formatting.None);
		}

		/// <summary>
		/// Gives null when no T is live. Callers use this to test whether the popup is showing, as
		/// in the loop that closes ShipEmptiedPopup until none remains.
		/// </summary>
		public static T Popup<T>() where T : Component
		{
			return Play.All<T>().FirstOrDefault();
		}

		// Presses the popup's button that runs the handler.
		public static void Answer<T>(GameHost host, string handler, bool reload = false) where T : Component
		{
			// The button is looked up as a child named after the handler. If no popup of that type
			// is showing, Popup<T>() is null and the call throws before anything is pressed.
			// reload is passed on, so an answer that rebuilds the menu is waited out.
			Tap(host, Popup<T>().transform.FindChild(handler).GetComponent<Button>(), reload);
		}

		// Shows the slot with the yard's arrows.
		public static void ToSlot(GameHost host, int slot)
		{
			// The ShipyardUI is read once, so this must not be called across a tap that rebuilds
			// the menu. Each pass taps the arrow on the side of the wanted slot and reads
			// CurrentSlot again. If an arrow can't be pressed, Tap's assertion fails instead of
			// the loop spinning.
			ShipyardUI yard = GameHost.Find<ShipyardUI>();
			while (yard.CurrentSlot != slot)
			{
				Tap(host, yard.CurrentSlot < slot ? "yardRightButton" : "yardLeftButton");
			}
		}

		// From the slot shown, to the ships on sale of the blueprint's category.
		public static void Shop(GameHost host, string blueprint)
		{
			// sellButton opens the sale screen from the slot shown. The category tapped is the
			// first one whose private m_list holds a blueprint of that name, and First throws if
			// none does. The assertion proves the screen shows that very blueprint and not another
			// from its category.
			Tap(host, "sellButton");
			Tap(host, Play.All<ShipCategory>().First(c => ((List<Data.Blueprint>)Build.Get(c, "m_list")).Any(b => b.name == blueprint)).GetComponentInChildren<Button>());
			Assert.Equal(blueprint, GameHost.Find<ShipyardUI>().GetCurrentShip().blueprintId);
		}

		// Presses and waits for the screen to settle (no loading popup, the doors open); reload: until the menu is built anew.
		public static void Tap(GameHost host, string button, bool reload = false)
		{
			// A name that finds no object passes a null button on, and the failure message then
			// starts with an empty name.
			Tap(host, GameHost.Find(button)?.GetComponent<Button>(), reload);
		}

		public static void Tap(GameHost host, Button button, bool reload = false)
		{
			// The yard is read before the press. With reload, the wait goes on until Find returns
			// a different ShipyardUI instance, that is, until the menu has been built anew.
			ShipyardUI yard = GameHost.Find<ShipyardUI>();
			Assert.True(GameHost.Press(button), button?.name + " can't be pressed");
			// Twenty frames pass before the settle check so the press can start its loading popup
			// or close the doors. Without them the check could pass at once on the state from
			// before the press. Ten more frames follow once the screen has settled.
			host.Step(20);
			Play.Until(host, () => (!reload || GameHost.Find<ShipyardUI>() != yard) && !PopupManager.Instance.IsLoading() && UI.Doors.Instance.IsOpen());
			host.Step(10);
		}
	}

	// The shipyard's build screen as a player's finger works it.
	static class Hand
	{
		/// <summary>
		/// The ship open on the build screen; the helpers below read its cells and drop modules
		/// onto it.
		/// </summary>
		static Ship Ship => ModuleUIHandler.Instance.ship;

		// Where on the screen a module of the size covering the cell from its lower left has its middle.
		static Vector3 At(int x, int y, Vector2 size = default)
		{
			// Finds the cell whose GridPosition is (x, y) and moves from its position by (size -
			// 1) / 2 on each axis, taking cells to be one world unit apart. This puts a multi-cell
			// module's middle over all its cells. A 1x2 module gives an offset of (0, 0.5), while
			// the default size (0, 0) is clamped by Max to no offset. First throws when the ship
			// has no such cell.
			Vector3 cell = Ship.GetComponentsInChildren<ShipCell>().First(c => c.GridPosition.x == x && c.GridPosition.y == y).transform.position;
			return Camera.main.WorldToScreenPoint(cell + new Vector3(Mathf.Max(0f, size.x - 1f), Mathf.Max(0f, size.y - 1f)) / 2f);
		}

		// Opens the module's group in the picker, holds its button until the module comes loose and lets go with it over the cells from (x, y).
		public static void Drag(GameHost host, string module, int x, int y)
		{
			// Presses each module group in turn, a frame apart, until an active ModuleButton for a
			// prefab of that name is shown. If no group has one, button stays null and
			// OnPointerDown below throws.
			ModuleButton button = null;
			foreach (ModuleCategoryButton group in Play.All<ModuleCategoryButton>())
			{
				Assert.True(GameHost.Press(group.GetComponent<Button>()));
				host.Step();
				button = Play.All<ModuleButton>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.GetModulePrefab().name == module);
				if (button != null)
				{
					break;
				}
			}
			// The mouse is held down at the origin and the press is sent straight to the button
			// with no event data. The drag must start, as IsDraggingModule shows, within the limit
			// of 2f given to Until before the pointer moves.
			Input.SetMousePosition(Vector3.zero);
			Input.SetMouseButton(0, true);
			button.OnPointerDown(null);
			Play.Until(host, () => ModuleUIHandler.Instance.IsDraggingModule, 2f);
			// Moving the pointer and stepping a frame lets the dragged module follow it. The
			// release on the next frame drops the module over the cells from (x, y), sized by the
			// prefab's GetSizeVector.
			Input.SetMousePosition(At(x, y, button.GetModulePrefab().GetSizeVector()));
			host.Step();
			Input.SetMouseButton(0, false);
			host.Step();
		}

		// Holds the module on the cell until it comes loose and drops it off the ship (or on the cell toX, toY).
		public static void DragOut(GameHost host, int x, int y, int toX = -1, int toY = 0)
		{
			// The press is held for thirty frames so the module comes loose before the pointer
			// moves. By default the pointer then goes 600 pixels up and right of the cell, off the
			// ship. A toX of 0 or more moves it onto cell (toX, toY) instead; toY is unused while
			// toX is negative.
			Input.SetMousePosition(At(x, y));
			Input.SetMouseButton(0, true);
			host.Step(30);
			Input.SetMousePosition(toX < 0 ? At(x, y) + new Vector3(600f, 600f, 0f) : At(toX, toY));
			host.Step();
			Input.SetMouseButton(0, false);
			host.Step();
		}
	}

	public class GameplayTests
	{
		[Fact]
		public void a_new_guest_names_the_pilot_and_comes_back_as_a_returning_player()
		{
			string dir;
			// Play.Shipped is read before booting; the expected start balances and slot count are
			// taken from it.
			JObject data = Play.Shipped;
			using (GameHost host = Play.Boot())
			{
				dir = host.DataPath;
				// Until keeps going until the guest button accepts a press.
				Play.Until(host, () => GameHost.Press("GuestButton"));
				Play.Until(host, () => GameHost.Find<NicknamePrompt>() != null);
				host.Step();
				// Each rejected name must return its message and leave the nickname at "default",
				// which is checked after the five frames below.
				Assert.Equal("Name too short!", Play.Name("Al"));
				Assert.Equal("Name cannot contain a space!", Play.Name("Big Al"));
				// The banned word is the first BlackList entry of the NickFilter.json beside the
				// tests, so the check follows whatever list is shipped. Wrapping the word in X's
				// shows it is refused inside a longer name too.
				string black = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "NickFilter.json")))["BlackList"][0].ToString();
				Assert.Equal("Name must not contain " + black, Play.Name("X" + black + "X"));
				host.Step(5);
				Assert.Equal("default", PlayerData.nickname);
				// A valid name with a gender moves on to the menu. There the balances and open
				// slot count must equal the shipped values, and slot 0 must hold no ship.
				Play.Name("Maverick", "Female");
				Play.Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<ShipyardUI>() != null);
				host.Step(30);
				Assert.Equal("Maverick", PlayerData.nickname);
				Assert.Equal((int)data["startSoft"], PlayerData.softCurrency);
				Assert.Equal((int)data["startHard"], PlayerData.hardCurrency);
				Assert.Equal((int)data["freeSlots"], Shipyard.Instance.slotsOpen);
				Assert.Null(GameHost.Find<ShipyardUI>().GetShip(0));
			}
			// The static gender is cleared, so the second boot on the same data directory can
			// report Female only by loading it from the first run's save.
			PlayerData.gender = PlayerData.Genders.Nothing;
			using (Play.Menu("Goose", dataPath: dir))
			{
				Assert.Equal("Maverick", PlayerData.nickname);
				Assert.Equal(PlayerData.Genders.Female, PlayerData.gender);
			}
		}

		[Fact]
		public void a_ship_built_in_the_shipyard_shows_its_faults_undoes_cancels_and_loads_back_after_a_new_login()
		{
			string saved;
			string dir;
			// An empty slot object gives an empty Fighter1 in slot 0, as the save data after the
			// cancel below shows.
			using (GameHost host = Pilot.Returning(null, new { }))
			{
				dir = host.DataPath;
				Ship ship = GameHost.Find<ShipyardUI>().GetShip(0);
				Pilot.Tap(host, "editButton");
				// The engine dropped at (0, 1) does not end up on the ship: the save data holds
				// only the gun.
				Hand.Drag(host, "Ballistic1x1", 0, 0);
				Hand.Drag(host, "Engine1x1", 0, 1);
				Assert.Equal(Pilot.Ship("Fighter1", "Ballistic1x1@0,0"), ship.GetShipSaveData());
				// Accepting a ship with no power, no engines and empty slots lists the three
				// localised errors in that order, each ending in a newline. It also stores
				// nothing, since the main ship data for slot 0 still has no modules.
				Pilot.Tap(host, "acceptButton");
				Func<string, string> text = id => Utils.Localization.Localizer.Instance.Convert(id) + "\n";
				Assert.Equal(text("%BUILD_ERROR_NO_POWER%") + text("%BUILD_ERROR_NO_ENGINES%") + text("%BUILD_ERROR_EMPTY_SLOTS%"), ((Text)Build.Get(BuildHelper.Instance, "m_text")).text);
				Assert.Empty(JObject.Parse(Shipyard.Instance.GetMainShipData(0))["modules"]);

				// Undo takes back the last placement or move: first the second gun added at (2,
				// 0), then the gun moved from (0, 0) to (2, 0).
				Hand.Drag(host, "Ballistic1x1", 2, 0);
				Assert.Equal(2, ship.moduleCount);
				Pilot.Tap(host, "undoButton");
				Assert.Equal(Pilot.Ship("Fighter1", "Ballistic1x1@0,0"), ship.GetShipSaveData());
				Hand.DragOut(host, 0, 0, 2, 0);
				Assert.Equal(Pilot.Ship("Fighter1", "Ballistic1x1@2,0"), ship.GetShipSaveData());
				Pilot.Tap(host, "undoButton");
				Assert.Equal(Pilot.Ship("Fighter1", "Ballistic1x1@0,0"), ship.GetShipSaveData());
				Hand.Drag(host, "Ballistic1x1", 2, 1);
				// Escape is held for one frame and then released; afterwards only the first gun
				// remains.
				Input.SetKey(KeyCode.Escape, true);
				host.Step();
				Input.SetKey(KeyCode.Escape, false);
				Assert.Equal(Pilot.Ship("Fighter1", "Ballistic1x1@0,0"), ship.GetShipSaveData());
				// Dragging the last module off the ship removes it.
				Hand.DragOut(host, 0, 0);
				Assert.Equal(0, ship.moduleCount);
				Hand.Drag(host, "Ballistic1x1", 2, 1);
				// Cancel throws away the gun placed after that and returns to the last accepted
				// ship. That ship is an empty Fighter1, because the earlier accept was refused.
				Pilot.Tap(host, "cancelButton");
				Assert.Equal(Pilot.Ship("Fighter1"), ship.GetShipSaveData());

				Pilot.Tap(host, "editButton");
				// Each Play.FullFighter entry is split like Pilot.Ship's specs and dropped at its
				// cell; together the modules must make a battle-ready ship.
				foreach (string module in Play.FullFighter)
				{
					string[] p = module.Split('@', ',');
					Hand.Drag(host, p[0], int.Parse(p[1]), int.Parse(p[2]));
				}
				Assert.Equal(Ship.BuildFaults.Valid, ship.IsBattleReady());
				// After accept, the save string must equal the one Pilot.Ship builds from the same
				// list, and the battle button turns on. The string is kept to compare against
				// after reopening on the same data directory.
				Pilot.Tap(host, "acceptButton");
				saved = ship.GetShipSaveData();
				Assert.Equal(Pilot.Ship("Fighter1", Play.FullFighter), saved);
				Assert.True(GameHost.Find("battleButton").GetComponent<Button>().interactable);
			}
			using (Play.Menu(dataPath: dir))
			{
				Assert.Equal(saved, GameHost.Find<ShipyardUI>().GetShip(0).GetShipSaveData());
			}
		}

		[Fact]
		public void repair_trade_a_slot_and_ships_for_soft_or_topped_up_with_hard_and_refused_when_short()
		{
			// The player starts with 600 soft. The slot holds a full fighter at durability 0 whose
			// repair ends 110 seconds from now, which keeps the battle button off.
			using (GameHost host = Pilot.Returning(new { softCurrency = 600 }, new { modules = Play.FullFighter, durability = 0, repairEnd = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 110, canSell = true }))
			{
				ShipyardUI yard = GameHost.Find<ShipyardUI>();
				Assert.False(GameHost.Find("battleButton").GetComponent<Button>().interactable);
				// RepairShip ends the repair: the timeout popup is still up after 30 frames, the
				// hard balance is 28, durability is back to the blueprint's "d" value and battle
				// is allowed again.
				Assert.True(GameHost.Press("RepairShip"));
				Play.Until(host, () => Pilot.Popup<TimeoutPopup>() != null);
				host.Step(30);
				Assert.NotNull(Pilot.Popup<TimeoutPopup>());
				Assert.Equal(28, PlayerData.hardCurrency);
				Assert.Equal((int)Play.Shipped["blueprints"]["Fighter1"]["d"], Shipyard.Instance.GetDurability(0));
				Assert.True(GameHost.Find("battleButton").GetComponent<Button>().interactable);

				// Trading the ship credits its "hrm" value in hard currency and strips its
				// modules; the wait lasts until the credit arrives.
				Pilot.Tap(host, "ShowTradeShipPopup");
				Pilot.Answer<TradeShipPopup>(host, "Yes");
				Play.Until(host, () => PlayerData.hardCurrency == 28 + (int)Play.Shipped["blueprints"]["Fighter1"]["hrm"]);
				Assert.Equal(0, yard.GetShip(0).moduleCount);

				Pilot.ToSlot(host, 1);
				// Unlocking slot 1 rebuilds the menu, so the slot-0 ship is read through a fresh
				// Find. The unlock opens a second slot and leaves the hard balance at 10.
				Pilot.Tap(host, "unlockSlotButton", true);
				Assert.Equal(2, Shipyard.Instance.slotsOpen);
				Assert.Equal(0, GameHost.Find<ShipyardUI>().GetShip(0).moduleCount);
				Assert.Equal(10, PlayerData.hardCurrency);

				Assert.Equal(1, yard.CurrentSlot);
				// Corvette1 bought into slot 1 leaves 150 of the 600 soft.
				Pilot.Shop(host, "Corvette1");
				Pilot.Tap(host, "buyButton", true);
				Assert.Equal("Corvette1", GameHost.Find<ShipyardUI>().GetShip(1).blueprintId);
				Assert.Equal(150, PlayerData.softCurrency);

				Pilot.ToSlot(host, 0);
				// Frigate1 has no buy button, only BuyLocked. Accepting the replacement with 10
				// hard is refused with NotEnoughHardPopup and spends nothing.
				Pilot.Shop(host, "Frigate1");
				Assert.Null(GameHost.Find("buyButton"));
				Pilot.Tap(host, "BuyLocked");
				Pilot.Answer<ReplacePopup>(host, "Accept");
				Assert.Equal(10, PlayerData.hardCurrency);
				Pilot.Answer<NotEnoughHardPopup>(host, "Close");
				Pilot.Tap(host, "GoBackToYardButton");

				// Fighter1 costs more soft than is left, so NotEnoughSoftPopup offers a top-up of
				// 4 hard, shown in m_hardText. Accepting spends all the soft and those 4 hard (10
				// - 4 = 6 left) and reloads with a new Fighter1 in slot 0.
				Pilot.Shop(host, "Fighter1");
				Pilot.Tap(host, "buyButton");
				Pilot.Answer<ReplacePopup>(host, "Accept");
				int topUp = int.Parse(((Text)Build.Get(Pilot.Popup<NotEnoughSoftPopup>(), "m_hardText")).text);
				Assert.Equal(4, topUp);
				Pilot.Answer<NotEnoughSoftPopup>(host, "AcceptAndUseHard", true);
				Assert.Equal(0, PlayerData.softCurrency);
				Assert.Equal(10 - topUp, PlayerData.hardCurrency);
				Assert.Equal("Fighter1", GameHost.Find<ShipyardUI>().GetShip(0).blueprintId);
			}
			// With no soft at all, BuyShip(true) called directly pays in hard, so the balance must
			// drop from 30 by the blueprint's "hc" value.
			using (GameHost host = Pilot.Returning(new { softCurrency = 0 }, new { }))
			{
				Pilot.Shop(host, "Fighter1");
				GameHost.Find<ShipyardUI>().BuyShip(true);
				Play.Until(host, () => !PopupManager.Instance.IsLoading());
				Assert.Equal(30 - (int)Play.Shipped["blueprints"]["Fighter1"]["hc"], PlayerData.hardCurrency);
			}
		}

		[Fact]
		public void a_module_of_the_players_level_is_unlocked_through_the_server_and_the_new_tech_marker_goes()
		{
			using (GameHost host = Pilot.Returning(null, new { }))
			{
				ShipyardUI yard = GameHost.Find<ShipyardUI>();
				// The yard's private new-tech marker is shown on entry. Opening the tech tree
				// hides it, and it stays hidden after going back to the shipyard.
				Func<bool> marker = () => ((GameObject)Build.Get(yard, "m_techNotificiationSprite")).activeSelf;
				Assert.True(marker());
				Pilot.Tap(host, "teachTreeButton");
				Assert.False(marker());
				int buttons = Play.All<UI.TechTree.TechTreeButton>().Count;
				// Sending the unlock list twice, a frame apart, must not add tree buttons: the
				// count once the loading popup closes equals the count before.
				EventManager.Send(new ServerManager.UnlockedTechsLoaded { unlockList = PlayerData.techUnlocks });
				host.Step();
				EventManager.Send(new ServerManager.UnlockedTechsLoaded { unlockList = PlayerData.techUnlocks });
				Play.Until(host, () => !PopupManager.Instance.IsLoading());
				host.Step();
				Assert.Equal(buttons, Play.All<UI.TechTree.TechTreeButton>().Count);
				Func<string, Button> tech = name => Play.All<UI.TechTree.TechTreeButton>().First(b => b.module?.name == name).button;
				// Laser1x1's info popup refuses its tech button. Ballistic1x2 unlocks through that
				// button, costing its "cst" value from 1000 soft and adding it to techUnlocks.
				Pilot.Tap(host, tech("Laser1x1"));
				Assert.False(GameHost.Press(Pilot.Popup<ModuleInfoPopup>().techYes));
				Pilot.Answer<ModuleInfoPopup>(host, "Close");
				Pilot.Tap(host, tech("Ballistic1x2"));
				Pilot.Tap(host, Pilot.Popup<ModuleInfoPopup>().techYes);
				int cost = (int)Play.Shipped["modules"]["Ballistic1x2"]["cst"];
				Assert.Equal(1000 - cost, PlayerData.softCurrency);
				Assert.Contains("Ballistic1x2", PlayerData.techUnlocks);

				Pilot.Tap(host, "shipyardButton");
				Assert.False(marker());
				Pilot.Tap(host, "editButton");
				// The newly unlocked module can then be placed on the build screen.
				Hand.Drag(host, "Ballistic1x2", 0, 0);
				Assert.Equal(Pilot.Ship("Fighter1", "Ballistic1x2@0,0"), yard.GetShip(0).GetShipSaveData());
			}
		}

		[Fact]
		public void an_enemy_is_fetched_rerolled_for_hard_currency_refused_without_it_and_the_countdown_starts_the_battle()
		{
			// The player holds exactly the "rrc" reroll price in hard currency, so one reroll is
			// paid for and the next is refused.
			int price = (int)Play.Shipped["blueprints"]["Fighter1"]["rrc"];
			using (GameHost host = Pilot.Returning(new { hardCurrency = price }, new { modules = Play.FullFighter }))
			{
				// The server is out of reach when the enemy is asked for: back on the menu, battle can be pressed again.
				string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
				// Port 9 on the loopback address makes the enemy request fail. The real URL is put
				// back two frames later, so the next battle press reaches the server again.
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
				Assert.True(GameHost.Press("battleButton"));
				Play.Until(host, () => GameHost.Scene == "RerollScene");
				host.Step(2);
				Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
				Play.Until(host, () => GameHost.Scene == "PlayerMenu" && UI.Doors.Instance.IsOpen());
				host.Step(30);
				Assert.True(GameHost.Press("battleButton"));
				Play.Until(host, () => GameHost.Find("FightButton") != null);
				// Until the enemy has loaded, neither Fight nor Reroll accepts a press and the
				// scene stays RerollScene.
				Assert.False(GameHost.Press("FightButton") || GameHost.Press("RerollButton"));
				Assert.Equal("RerollScene", GameHost.Scene);
				RerollManager reroll = GameHost.Find<RerollManager>();
				Func<string, bool> sounds = clip => Play.All<AudioSource>().Any(a => a.isPlaying && a.clip == (AudioClip)Build.Get(Audio.UIAudio.Instance, clip));
				Func<string, string> text = field => ((Text)Build.Get(reroll, field)).text;
				Play.Until(host, () => GameHost.Find("FightButton").GetComponent<Button>().interactable);
				// Once Fight is enabled, the enemy's name is one of the shipped npcNames and the
				// shown reroll price is the "rrc" value.
				Assert.Contains(text("m_enemyNameText"), Play.Shipped["npcNames"].ToObject<List<string>>());
				Assert.Equal(price.ToString(), text("m_rerollCostText"));
				// The four weapon and armour bars plus a fifth of the shield bar must sum to 1 to
				// three decimal places. For example, bars of 0.4, 0.3, 0 and 0.2 with a shield
				// fill of 0.5 give 0.9 + 0.1 = 1.
				Assert.Equal(1f, new[] { "m_ballistic", "m_missile", "m_laser", "m_armor" }.Sum(f => ((Image)Build.Get(reroll, f)).fillAmount) + ((Image)Build.Get(reroll, "m_shield")).fillAmount / 5f, 3);
				// The enemy ship before the reroll, which must differ from the one that replaces
				// it.
				Ship first = (Ship)Build.Get(reroll, "m_ship");

				// The paid reroll plays the button sound, loads a different enemy and takes the
				// hard balance to 0. The next press is refused with the invalid sound.
				Assert.True(GameHost.Press("RerollButton"));
				Assert.True(sounds("m_buttonAudioClip"));
				Play.Until(host, () => GameHost.Find("FightButton").GetComponent<Button>().interactable);
				Assert.NotEqual(first, (Ship)Build.Get(reroll, "m_ship"));
				Assert.Equal(0, PlayerData.hardCurrency);
				Assert.False(GameHost.Press("RerollButton"));
				Assert.True(sounds("m_buttonInvalidAudioClip"));
				string refusal = null;
				// Asking the server directly with FetchBattle(0, false, true, ...) must call back
				// with a refusal naming Celestium.
				ServerManager.Instance.FetchBattle(0, false, true, reason => refusal = reason);
				Play.Until(host, () => refusal != null);
				Assert.Contains("Celestium", refusal);

				// Without Fight being pressed, the countdown moves on to BattleScene within the
				// limit of 10f, and the reroll screen is gone.
				Play.Until(host, () => GameHost.Scene == "BattleScene", 10f);
				Assert.Null(GameHost.Find<RerollManager>());
			}
		}

		[Fact]
		public void two_ships_fight_until_a_winner_and_the_servers_reward_levels_up_shows_and_returns_to_the_menu()
		{
			// Experience starts one short of the first level limit, so any positive experience
			// gain from the battle levels the player up.
			long limit = Play.Shipped["levelLimits"][0].ToObject<long>();
			using (GameHost host = Pilot.Returning(new { playerExperience = limit - 1 }, new { modules = new[] { "Ballistic1x2@0,0", "Ballistic1x2@2,0", "Reactor1x1@1,1", "Reactor1x1@0,2", "Engine1x1@1,2", "Armor1x1@2,2" } }))
			{
				// Reward and rating events are collected by handlers attached before the battle
				// and detached at the end of the test.
				var rewards = new List<ServerManager.BattleRewardEvent>();
				var ratings = new List<int>();
				Action<ServerManager.BattleRewardEvent> onReward = rewards.Add;
				Action<BattleManager.RatingChangedEvent> onRating = e => ratings.Add(e.rating);
				EventManager.Attach(onReward);
				EventManager.Attach(onRating);
				Pilot.Tap(host, "battleButton");
				Play.Until(host, () => GameHost.Press("FightButton"));
				Play.Until(host, () => GameHost.Scene == "BattleScene");
				// The forfeit button exists only while both ships are in battle: it is absent at
				// scene start and again after the reward arrives.
				Assert.Null(GameHost.Find<ForfeitButton>());
				Play.Until(host, () => Play.All<Ship>().Count == 2 && Play.All<Ship>().All(s => s.isInBattle));
				Assert.NotNull(GameHost.Find<ForfeitButton>());
				// These are the private shoot sounds of the Ballistic1x2 prefab; waiting for one
				// to play proves the guns fire.
				var shot = (List<AudioClip>)Build.Get(Data.ModuleDatabase.Instance.GetModulePrefab("Ballistic1x2"), "m_shootSounds");
				Play.Until(host, () => Play.All<AudioSource>().Any(a => shot.Contains(a.clip)));
				Play.Battle(host, () => rewards.Count > 0);
				Assert.Null(GameHost.Find<ForfeitButton>());
				// There must be exactly one reward event, without error, and its values must match
				// the result popup, the single rating event and PlayerData.
				ServerManager.BattleRewardEvent reward = rewards.Single();
				Assert.False(reward.error);
				bool won = BattleManager.Instance.PlayerWonLastMatch;
				BattleResultPopup popup = GameHost.Find<BattleResultPopup>();
				Func<string, string> text = field => ((Text)Build.Get(popup, field)).text;
				Assert.Contains(text("m_titleText"), won ? Settings.Instance.victoryTexts : Settings.Instance.defeatTexts);
				Assert.Equal(BattleManager.Instance.enemyName, text("m_enemyNameText"));
				Assert.Equal("+" + reward.softGain, text("m_softGainText"));
				Assert.Equal(reward.rating.ToString(), text("m_ratingText"));
				Assert.Equal(new[] { reward.rating }, ratings);
				Assert.Equal(reward.rating, PlayerData.rating);
				// Soft and hard grow from 1000 and 30 by the reward's gains.
				Assert.Equal(1000 + reward.softGain, PlayerData.softCurrency);
				Assert.Equal(30 + reward.hardGain, PlayerData.hardCurrency);
				// With xp = limit - 1 + gain, any gain of 1 or more gives level 2 and carries xp -
				// limit over. For example, a limit of 100 and a gain of 5 give xp 104, level 2 and
				// 4 experience; a gain of 0 leaves level 1 at 99.
				long xp = limit - 1 + reward.experienceGain;
				Assert.Equal(xp >= limit ? 2 : 1, PlayerData.playerLevel);
				Assert.Equal(xp >= limit ? xp - limit : xp, PlayerData.playerExperience);
				if (xp >= limit)
				{
					// On a level-up a timeout popup appears, and the ok button refuses a press at
					// that point.
					Play.Until(host, () => GameHost.Find<TimeoutPopup>() != null, 10f);
					Assert.False(GameHost.Press("okButton"));
				}
				Play.Until(host, () => GameHost.Find("okButton").GetComponent<Button>().interactable);
				host.Step(30);
				// The experience circle fills to the current experience over the current level's
				// limit, read from levelLimits at playerLevel - 1.
				Image fill = (Image)Build.Get(Build.Get(popup, "m_experienceCounter"), "m_experienceCircleFill");
				Assert.Equal((float)PlayerData.playerExperience / Play.Shipped["levelLimits"][PlayerData.playerLevel - 1].ToObject<long>(), fill.fillAmount, 3);
				Play.Until(host, () => GameHost.Press("okButton"));
				Play.Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<ShipyardUI>() != null);
				// Slot 0's durability drops from 20 by the shipped loss for a win or for a loss.
				Assert.Equal(20 - (int)Play.Shipped[won ? "durabilityLossOnWin" : "durabilityLossOnLoss"], Shipyard.Instance.GetDurability(0));
				// A new popup queue replaces one still showing: its popup closes and the rest stays hidden.
				var queue = new List<Popup> { new GameObject("a").AddComponent<Popup>(), new GameObject("b").AddComponent<Popup>() };
				PopupManager.Instance.ShowPopupQueue(queue);
				PopupManager.Instance.ShowPopupQueue(new List<Popup> { new GameObject("c").AddComponent<Popup>() });
				host.Step();
				// queue[0] uses Unity's Object bool test, which is false once the object is
				// destroyed. So the showing popup must be destroyed and the second one left
				// inactive.
				Assert.False(queue[0] || queue[1].gameObject.activeSelf);
				EventManager.Detach(onReward);
				EventManager.Detach(onRating);
			}
		}

		// A win over "Dummy" (rerolled for until met) takes the pilot from Iron into Bronze and wears the corvette out for the last time.
		[Fact]
		public void a_win_into_a_new_league_unlocks_it_plays_victory_shares_the_replay_and_the_yard_empties_the_worn_ship_keeping_its_hull()
		{
			// The corvette sits at durability 1, one use short of the shipped countToRecycle, and
			// the pilot and the dummies all start at rating 1099.
			JObject players = Play.Ace(new { rating = 1099 }, new { blueprint = "Corvette1", durability = 1, wornOut = (int)Play.Shipped["countToRecycle"] - 1 });
			// The corvette's main ship is set to guns, armour, reactors, an engine and an
			// afterburner.
			players["ace"]["slots"][0]["main"] = Pilot.Ship("Corvette1", "Ballistic1x1@1,0", "Ballistic1x1@2,0", "Armor1x1@0,1", "Armor1x1@1,1", "Armor1x1@2,1", "Armor1x1@3,1",
				"Armor1x1@0,2", "Reactor1x1@1,2", "Reactor1x1@2,2", "Armor1x1@3,2", "Engine1x1@1,3", "AfterBurner1x1@2,3");
			for (int i = 0; i < 5; i++)
			{
				// Five opponents share the nickname Dummy but have distinct ids, and each carries
				// one gun.
				players["dummy" + i] = Play.Ace(new { id = "dummy" + i, nickname = "Dummy", rating = 1099 }, new { modules = new[] { "Ballistic1x1@0,0" } })["ace"];
			}
			string dir;
			using (GameHost host = Play.Menu(done: true, players: players, id: "ace"))
			{
				dir = host.DataPath;
				// Calls logged after this mark are the ones this battle makes, and
				// Play.Calls(mark) reads only those.
				int mark = Plugins.CallLog.Lines.Count;
				Pilot.Tap(host, "battleButton");
				Func<bool> fight = () => GameHost.Find("FightButton").GetComponent<Button>().interactable;
				Play.Until(host, fight);
				// Rerolls until the enemy is named Dummy, waiting each time for Fight to be
				// enabled again.
				while (((Text)Build.Get(GameHost.Find<RerollManager>(), "m_enemyNameText")).text != "Dummy")
				{
					Assert.True(GameHost.Press("RerollButton"));
					Play.Until(host, fight);
				}
				GameHost.Press("FightButton");
				bool boosted = false;
				// Each check records whether any side-9 ship has a positive private m_boostTime.
				// The wait ends when the share button accepts a press, within a limit of 300f.
				Play.Until(host, () =>
				{
					boosted |= Play.All<Ship>().Any(s => s.side == 9 && (float)Build.Get(s, "m_boostTime") > 0f);
					return GameHost.Press("shareButton");
				}, 300f);
				Assert.True(BattleManager.Instance.PlayerWonLastMatch);
				Assert.True(boosted);
				Assert.Contains("Everyplay.ShowSharingModal()", Play.Calls(mark));
				var sources = (List<AudioSource>)Build.Get(Audio.AudioManager.Instance, "m_sources");
				Play.Until(host, () => sources.Any(a => a.isPlaying && a.clip.name == "musicVictory"), 5f);
				// The win must unlock the "leb" achievement and log a LeagueUp call to each of the
				// two event loggers checked.
				Assert.True(Achievements.Instance.IsUnlocked("leb"));
				Assert.Contains(Play.Calls(mark), c => c.StartsWith("FB.LogAppEvent(LeagueUp,"));
				Assert.Contains(Play.Calls(mark), c => c.StartsWith("Amplitude.logEvent(LeagueUp,"));
				// The LeagueUp popup is closed through its Close child before ok. Ok then empties
				// the worn ship, and each ShipEmptiedPopup is closed in turn.
				Play.Until(host, () => GameHost.Find("okButton").GetComponent<Button>().interactable && Pilot.Popup<LeagueUp>().gameObject.activeSelf);
				Assert.True(GameHost.Press(Pilot.Popup<LeagueUp>().transform.FindChild("Close").GetComponent<Button>()));
				GameHost.Press("okButton");
				Play.Until(host, () => Pilot.Popup<ShipEmptiedPopup>() != null);
				Assert.Equal(0, GameHost.Find<ShipyardUI>().GetShip(0).moduleCount);
				while (Pilot.Popup<ShipEmptiedPopup>() != null)
				{
					Pilot.Answer<ShipEmptiedPopup>(host, "Close");
				}
				// Closing the popups clears shipEmptied. Reopening on the same data then shows the
				// corvette hull with no modules.
				Assert.False(BattleManager.Instance.shipEmptied);
			}
			using (Play.Menu(dataPath: dir))
			{
				Assert.Equal(Pilot.Ship("Corvette1"), GameHost.Find<ShipyardUI>().GetShip(0).GetShipSaveData());
			}
		}

		[Fact]
		public void ffa_ships_are_bought_from_the_required_level_up_to_nine_and_the_servers_battle_result_is_shown()
		{
			// At level 4 the FFA screen is locked; at level 5 with eight FFA ships, one more may
			// be bought.
			using (GameHost host = Pilot.Returning(new { playerLevel = 4 }))
			{
				Pilot.Tap(host, "ffaButton");
				Assert.True(((GameObject)Build.Get(GameHost.Find<FFASetup>(), "m_ffaLocked")).activeSelf);
			}
			using (GameHost host = Pilot.Returning(new { playerLevel = 5, FFAShips = Enumerable.Repeat("Fighter1", 8) }))
			{
				Pilot.Tap(host, "ffaButton");
				FFASetup setup = GameHost.Find<FFASetup>();
				Assert.Equal("8/9", ((Text)Build.Get(setup, "m_slotsText")).text);
				string fighter = Utils.Localization.Localizer.Instance.Convert(Data.BlueprintDatabase.Instance.GetBlueprint("Fighter1").bpName);
				// The plus button of the ship template whose name text is Fighter1's localised
				// name; it is looked up again each time it is needed.
				Func<Button> plus = () => Play.All<RectTransform>().First(t => t.name == "ShipTemplate(Clone)" && t.FindChild("ShipName").GetComponent<Text>().text == fighter).FindChild("PlusIcon").GetComponent<Button>();
				// Buying the ninth ship takes soft from 1000 to 925 and fills all nine places, so
				// a tenth is refused.
				Pilot.Tap(host, plus());
				Assert.Equal(925, PlayerData.softCurrency);
				Assert.Equal(9, PlayerData.FFAShips.Count);
				Assert.Equal("9/9", ((Text)Build.Get(setup, "m_slotsText")).text);
				Assert.False(GameHost.Press(plus()));
				var answers = new List<ServerManager.FFAShipPurchaseEvent>();
				Action<ServerManager.FFAShipPurchaseEvent> onAnswer = answers.Add;
				EventManager.Attach(onAnswer);
				// Asked directly for a purchase into place 9, the server must refuse and report
				// the soft balance unchanged at 925.
				ServerManager.Instance.PurchaseFFAShip("Fighter1", 9);
				Play.Until(host, () => answers.Count > 0);
				EventManager.Detach(onAnswer);
				Assert.False(answers[0].success);
				Assert.Equal(925, answers[0].newSoftValue);

				Pilot.Tap(host, (Button)Build.Get(setup, "m_ffaButton"));
				FFABattle battle = GameHost.Find<FFABattle>();
				// The FFA battle runs until the rewards button accepts a press, then until the
				// seen-rewards button is enabled.
				Play.Until(host, () => Play.Press(battle, "m_rewardsButton"), 120f);
				Play.Until(host, () => ((Button)Build.Get(battle, "m_seenRewardsButton")).interactable, 60f);
				ServerManager.FFADataTorlevik result = ServerManager.Instance.ffaBattleResultData;
				// Counts the direct children of a container Transform, one for each kill or loss
				// shown.
				Func<string, int> shown = field => ((Transform)Build.Get(battle, field)).Cast<Transform>().Count();
				// Kills shown must equal the ships the player destroyed. Losses must equal the
				// ships not alive in the first replay entry, and the alive ones are what remains
				// in FFAShips.
				Assert.Equal(result.destroyedByPlayer.Count, shown("m_killsContainer"));
				Assert.Equal(result.replay[0].ships.Count(s => !s.alive), shown("m_lossesContainer"));
				Assert.Equal(result.hardReward.ToString(), ((Text)Build.Get(battle, "m_hardRewardText")).text);
				Assert.Equal(30 + result.hardReward, PlayerData.hardCurrency);
				Assert.Equal(result.replay[0].ships.Count(s => s.alive), PlayerData.FFAShips.Count);
				Pilot.Tap(host, (Button)Build.Get(battle, "m_seenRewardsButton"));
				// Once the rewards are marked seen, the FFA button is disabled.
				Assert.False(((Button)Build.Get(setup, "m_ffaButton")).interactable);
			}
		}
	}
}
