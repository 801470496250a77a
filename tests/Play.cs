using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Plugins;
using UnityEngine;
using UnityEngine.UI;

namespace TestsB
{
	// Starts the game through the host as the program does, as a player would reach each screen.
	static class Play
	{
		public static string DataFile => Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json");
		public static JObject Data => JObject.Parse(File.ReadAllText(DataFile));

		// The first scene: the singletons awake, nobody logged in. prefs: PlayerPrefs the player's folder already holds.
		public static GameHost Boot(string dataPath = null, object prefs = null)
		{
			var host = new GameHost(dataPath);
			if (prefs != null)
			{
				Directory.CreateDirectory(host.DataPath);
				File.WriteAllText(Path.Combine(host.DataPath, "PlayerPrefs.json"), JObject.FromObject(prefs).ToString());
			}
			host.Boot();
			return host;
		}

		// A guest on the PlayerMenu; a new one names the pilot first. done: the first-time flow was finished before.
		public static GameHost Menu(string name = "Pilot", bool done = false, string dataPath = null)
		{
			GameHost host = Boot(dataPath, done ? new { FirstTimeFlowState = "AllDone" } : null);
			Until(host, () => GameHost.Press("GuestButton"));
			Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<UI.ShipyardUI>() != null || GameHost.Find<NicknamePrompt>() != null);
			if (GameHost.Find<NicknamePrompt>() != null)
			{
				host.Step();
				Name(name);
				Until(host, () => GameHost.Scene == "PlayerMenu" && GameHost.Find<UI.ShipyardUI>() != null);
			}
			host.Step(30);
			return host;
		}

		// Gender, name and confirm on the name prompt; the refusal it shows, if any.
		public static string Name(string name)
		{
			GameHost.Press("MaleButton");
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
