// The start: the game server's stand-in, the settings, the scene builders and the frame loop, as Unity would run them.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
	public sealed class GameHost : IDisposable
	{
		public GameServer.Server Server { get; private set; }
		public string DataPath { get; }
		// Game seconds per real second at most (1 = real time): the server's answers take real time to arrive.
		public float Speed { get; set; } = 20f;
		readonly Stopwatch m_clock = new Stopwatch();

		// dataPath: the player's folder (PlayerPrefs, settings); a new temporary one when null.
		public GameHost(string dataPath = null)
		{
			DataPath = Path.GetFullPath(dataPath ?? Directory.CreateTempSubdirectory("game-data-").FullName);
		}

		// Starts the server on GAME_SERVER_PORT (default a free loopback port), points the game at it and loads the first scene.
		public void Boot()
		{
			EngineLoop.Reset();
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
			string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
			Server = new GameServer.Server(Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json"), Path.Combine(DataPath, "ServerState.json"));
			Server.Start(string.IsNullOrEmpty(port) ? FreePort() : int.Parse(port));
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
			Scenes.Register();
			SceneManager.LoadScene(Scenes.First);
			m_clock.Restart();
			Step();
		}

		public void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				EngineLoop.Step();
				Thread.Sleep(Math.Max(0, (int)(Time.time * 1000f / Speed - m_clock.ElapsedMilliseconds)));
			}
		}

		public void Run(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		// Steps frames until the condition holds (true) or the game time runs out (false).
		public bool RunUntil(Func<bool> done, float seconds = 60f)
		{
			for (float t = 0f; t < seconds; t += EngineLoop.DeltaTime)
			{
				if (done())
				{
					return true;
				}
				Step();
			}
			return done();
		}

		public static string Scene => EngineLoop.CurrentScene;

		public static T Find<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		public static GameObject Find(string name)
		{
			return GameObject.Find(name);
		}

		// A tap on the shown button: the event system's pointer click goes to each of its object's click handlers (the
		// button, which runs onClick when interactable; a sound trigger); true when onClick ran.
		public static bool Press(Button button)
		{
			if (button == null || !button.gameObject.activeInHierarchy)
			{
				return false;
			}
			bool live = button.enabled && button.interactable;
			var click = new PointerEventData(EventSystem.current);
			foreach (IPointerClickHandler handler in button.GetComponents<IPointerClickHandler>())
			{
				if (!(handler is Behaviour b) || b.enabled)
				{
					handler.OnPointerClick(click);
				}
			}
			return live;
		}

		public static bool Press(string name)
		{
			return Press(Find(name)?.GetComponent<Button>());
		}

		// As the app quits: every object is destroyed (OnDisable, OnDestroy: settings and prefs saved), then all is forgotten.
		public void Dispose()
		{
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				if (t.parent == null)
				{
					Object.Destroy(t.gameObject);
				}
			}
			EngineLoop.Step();
			Server?.Stop();
			Server = null;
			EngineLoop.Reset();
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
