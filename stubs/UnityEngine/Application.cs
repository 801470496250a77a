// Stand-in for the Unity engine: Application (paths, platform, quitting, level loads) and SceneManager.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string ms_tempDataPath;

		// GAME_DATA_PATH, created if missing; else a fresh temp folder for this process.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = ms_tempDataPath ??= Directory.CreateTempSubdirectory("game-data-").FullName;
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static RuntimePlatform platform => Enum.TryParse(Environment.GetEnvironmentVariable("GAME_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.Android;
		/// <summary>
		/// This is always English, whatever the device, unlike Unity, which reports the system's
		/// language.
		/// </summary>
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static string productName => "Game";
		public static int targetFrameRate { get; set; }
		public static string loadedLevelName => EngineLoop.CurrentScene;

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return EngineLoop.RequestScene(name);
		}

		public static void OpenURL(string url)
		{
			// This only logs the address, whereas Unity opens it in the browser.
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			EngineLoop.RequestScene(sceneName);
		}
	}
}
