// Stand-in for the Unity engine: Debug logs to the console; UnityException.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always false here, while in the Unity editor it is true.
		/// </summary>
		public static bool isDebugBuild => false;

		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Out.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Out.WriteLine("Error: " + message);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
