// Stand-in for the Unity engine: Input, set by a host or test (SetMousePosition, SetMouseButton, SetKey); Down/Up last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<object> ms_held = new HashSet<object>();
		static readonly HashSet<object> ms_down = new HashSet<object>();
		static readonly HashSet<object> ms_up = new HashSet<object>();

		public static Vector3 mousePosition { get; private set; }

		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			Set(button, pressed);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			Set(key, pressed);
		}

		static void Set(object input, bool pressed)
		{
			if (pressed ? ms_held.Add(input) : ms_held.Remove(input))
			{
				(pressed ? ms_down : ms_up).Add(input);
			}
		}

		public static bool GetKeyDown(KeyCode key) => ms_down.Contains(key);
		public static bool GetMouseButton(int button) => ms_held.Contains(button);
		public static bool GetMouseButtonDown(int button) => ms_down.Contains(button);
		public static bool GetMouseButtonUp(int button) => ms_up.Contains(button);

		internal static void EndFrame()
		{
			ms_down.Clear();
			ms_up.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			ms_held.Clear();
			mousePosition = default;
		}
	}

	public enum KeyCode
	{
		Escape = 27
	}
}
