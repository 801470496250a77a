// Stand-in for the Unity engine: Screen (size from GAME_SCREEN_WIDTH/HEIGHT, default 1080x1920) and its settings.
using System;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width => Size("GAME_SCREEN_WIDTH", 1080);
		public static int height => Size("GAME_SCREEN_HEIGHT", 1920);
		public static int sleepTimeout { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		/// <summary>
		/// The orientation, autorotate and sleep settings are only stored and change nothing else,
		/// whereas Unity applies them to the device's screen.
		/// </summary>
		public static ScreenOrientation orientation { get; set; }

		static int Size(string setting, int fallback)
		{
			return int.TryParse(Environment.GetEnvironmentVariable(setting), out int size) ? size : fallback;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
		AutoRotation = 5
	}
}
