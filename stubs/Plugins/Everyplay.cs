// Stands in for the Everyplay gameplay-recording SDK: keeps the recording state and the last recording's metadata.
using System.Collections.Generic;
using Plugins;

public static class Everyplay
{
	public delegate void ReadyForRecordingDelegate(bool enabled);

	public static event ReadyForRecordingDelegate ReadyForRecording;

	private static bool s_ready;
	private static bool s_recording;
	public static Dictionary<string, object> Metadata { get; private set; }

	public static void Initialize()
	{
		CallLog.Add("Everyplay", "Initialize");
		s_ready = true;
		s_recording = false;
		ReadyForRecording?.Invoke(true);
	}

	public static bool IsSupported()
	{
		return true;
	}

	public static bool IsReadyForRecording()
	{
		return s_ready;
	}

	public static bool IsRecording()
	{
		return s_recording;
	}

	public static void StartRecording()
	{
		CallLog.Add("Everyplay", "StartRecording");
		s_recording = true;
	}

	public static void StopRecording()
	{
		CallLog.Add("Everyplay", "StopRecording");
		s_recording = false;
	}

	public static void SetMetadata(Dictionary<string, object> metadata)
	{
		CallLog.Add("Everyplay", "SetMetadata", metadata);
		Metadata = metadata;
	}

	public static void ShowSharingModal()
	{
		// This only logs the call, whereas the real SDK opens its sharing dialog here.
		CallLog.Add("Everyplay", "ShowSharingModal");
	}
}
