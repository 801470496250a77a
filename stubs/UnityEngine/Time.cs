// Stand-in for the Unity engine: Time, advanced by EngineLoop.DeltaTime each frame (real time follows the frames too).
namespace UnityEngine
{
	public static class Time
	{
		static double ms_time;

		public static float time => (float)ms_time;
		public static float deltaTime => EngineLoop.DeltaTime;
		public static float fixedDeltaTime => EngineLoop.DeltaTime;
		public static float realtimeSinceStartup => (float)ms_time;
		internal static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			ms_time += EngineLoop.DeltaTime;
		}

		internal static void Reset()
		{
			frameCount = 0;
			ms_time = 0;
		}
	}
}
