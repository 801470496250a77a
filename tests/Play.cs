using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
	// Starts the game through the host as the program does, as a player would reach each screen.
	static class Play
	{
		public static string DataFile => Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json");
		public static JObject Shipped => JObject.Parse(File.ReadAllText(DataFile));

		// The first scene: the singletons awake, nobody logged in. prefs: PlayerPrefs added to the player's folder;
		// players: the server's players (by id) when it starts.
		public static GameHost Boot(string dataPath = null, object prefs = null, object players = null)
		{
			var host = new GameHost(dataPath);
			Directory.CreateDirectory(host.DataPath);
			string prefsFile = Path.Combine(host.DataPath, "PlayerPrefs.json");
			if (prefs != null)
			{
				JObject kept = File.Exists(prefsFile) ? JObject.Parse(File.ReadAllText(prefsFile)) : new JObject();
				kept.Merge(JObject.FromObject(prefs));
				File.WriteAllText(prefsFile, kept.ToString());
			}
			if (players != null)
			{
				File.WriteAllText(Path.Combine(host.DataPath, "ServerState.json"), JObject.FromObject(players).ToString());
			}
			host.Boot();
			return host;
		}

		// A guest on the PlayerMenu; a new one names the pilot first. done: the first-time flow was finished before;
		// id: the player's id kept from an earlier run (see Ace).
		public static GameHost Menu(string name = "Pilot", bool done = false, string dataPath = null, object players = null, string gender = "Male", string id = null)
		{
			var prefs = new JObject();
			if (done)
			{
				prefs["FirstTimeFlowState"] = "AllDone";
			}
			if (id != null)
			{
				prefs["PlayerId"] = id;
			}
			GameHost host = Boot(dataPath, prefs.Count > 0 ? prefs : null, players);
			Until(host, () => GameHost.Press("GuestButton"));
			Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<UI.ShipyardUI>() != null || GameHost.Find<NicknamePrompt>() != null);
			if (GameHost.Find<NicknamePrompt>() != null)
			{
				host.Step();
				Name(name, gender);
				Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<UI.ShipyardUI>() != null);
			}
			host.Step(30);
			return host;
		}

		// A returning player "Ace" as the server keeps it: a fighter (with the modules given) in each slot; slot fields
		// and player fields may be added.
		public static JObject Ace(object player = null, params object[] slots)
		{
			JObject ace = JObject.FromObject(new { id = "ace", nickname = "Ace", softCurrency = 1000, hardCurrency = 30, rating = 1000, techUnlocks = new[] { "Ballistic1x1", "Armor1x1", "Reactor1x1", "Engine1x1" } });
			ace.Merge(player == null ? new JObject() : JObject.FromObject(player));
			ace["slots"] = new JArray(slots.Select(o =>
			{
				JObject slot = JObject.FromObject(new { blueprint = "Fighter1", durability = 20, ready = true, main = "" });
				slot.Merge(JObject.FromObject(o));
				string[] modules = slot["modules"]?.ToObject<string[]>() ?? new string[0];
				slot["main"] = new JObject { ["blueprint"] = "Fighter1", ["modules"] = new JArray(modules.Select(m => m.Split('@', ',')).Select(m => new JObject { ["name"] = m[0], ["x"] = int.Parse(m[1]), ["y"] = int.Parse(m[2]) })) }.ToString();
				slot.Remove("modules");
				return slot;
			}));
			return new JObject { ["ace"] = ace };
		}

		// Gender, name and confirm on the name prompt; the refusal it shows, if any.
		public static string Name(string name, string gender = "Male")
		{
			GameHost.Press(gender + "Button");
			NicknamePrompt prompt = GameHost.Find<NicknamePrompt>();
			prompt.GetComponentInChildren<InputField>().text = name;
			GameHost.Press("ConfirmButton");
			return ((Text)Build.Get(prompt, "m_errorText")).text;
		}

		public static void Until(GameHost host, Func<bool> done, float seconds = 60f)
		{
			if (!host.RunUntil(done, seconds))
			{
				throw new TimeoutException("game did not get there in " + seconds + " s (scene " + GameHost.Scene + ")");
			}
		}

		// Runs the battle until done. Ships that have both lost every engine can no longer turn to each other, and
		// nothing in the game ends that: a minute on, the player forfeits with the back key, as the game offers.
		public static void Battle(GameHost host, Func<bool> done)
		{
			float stuck = float.MaxValue;
			Until(host, () =>
			{
				List<Ship> ships = All<Ship>();
				stuck = ships.Count > 1 && ships.All(s => s.isInBattle && s.GetSpeed() == 0f) ? Math.Min(stuck, Time.time) : float.MaxValue;
				if (Time.time - stuck > 60f && !done())
				{
					stuck = float.MaxValue;
					Input.SetKey(KeyCode.Escape, true);
					host.Step();
					Input.SetKey(KeyCode.Escape, false);
					GameHost.Press(All<UI.Popup.YesNoPopup>().Single().transform.FindChild("OnYesButton").GetComponent<Button>());
				}
				return done();
			}, 300f);
		}

		// A tap on the button a screen holds in the field.
		public static bool Press(object screen, string field)
		{
			return GameHost.Press((Button)Build.Get(screen, field));
		}

		// The free fighter bought into the first slot as a new player does: buy, its category, buy; the yard it reloads.
		public static UI.ShipyardUI BuyFighter(GameHost host)
		{
			UI.ShipyardUI yard = GameHost.Find<UI.ShipyardUI>();
			Press(yard, "m_sellButton");
			host.Step();
			All<UI.ShipCategory>().First(c => ((List<global::Data.Blueprint>)Build.Get(c, "m_list"))[0].name == "Fighter1").OnClick();
			Until(host, () => Build.Get(yard, "m_state").ToString() == "Buy");
			host.Step(5);
			Press(yard, "m_buyButton");
			Until(host, () => GameHost.Find<UI.ShipyardUI>() is UI.ShipyardUI y && y != yard && ((System.Collections.IList)Build.Get(y, "m_ships")).Count > 0 && y.GetShip(0) != null);
			host.Step(30);
			return GameHost.Find<UI.ShipyardUI>();
		}

		// Modules ("name@x,y") dropped on the ship as the module handler drops them.
		public static void Place(Ship ship, params string[] modules)
		{
			foreach (string m in modules)
			{
				string[] p = m.Split('@', ',');
				ShipBuilding.Modules.Module module = UnityEngine.Object.Instantiate(Data.ModuleDatabase.Instance.GetModulePrefab(p[0]));
				module.SetKey(p[0]);
				ship.AddCurrentToUndo();
				ship.PlaceModule(int.Parse(p[1]), int.Parse(p[2]), module, true);
			}
		}

		public static readonly string[] FullFighter = { "Ballistic1x1@0,0", "Ballistic1x1@2,0", "Armor1x1@0,1", "Reactor1x1@1,1", "Armor1x1@2,1", "Armor1x1@0,2", "Engine1x1@1,2", "Armor1x1@2,2" };

		// What the SDK stand-ins were asked since the mark.
		public static List<string> Calls(int mark)
		{
			return CallLog.Lines.Skip(mark).ToList();
		}

		public static List<T> All<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectsOfType<T>().ToList();
		}
	}
}
