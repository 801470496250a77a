/*
 * Logging wrappers whose bodies are empty, so calls through them output nothing.
 */
using UnityEngine;

public class DebugWrapper
{
	public static void Log(object o)
	{
	}

	public static void LogWarning(object o)
	{
	}
}
