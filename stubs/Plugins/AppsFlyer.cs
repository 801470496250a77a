// Stands in for the AppsFlyer attribution SDK.
using System.Collections.Generic;
using Plugins;

public static class AppsFlyer
{
	public static void init(string devKey)
	{
		CallLog.Add("AppsFlyer", "init", devKey);
	}

	public static void setAppID(string appId)
	{
		CallLog.Add("AppsFlyer", "setAppID", appId);
	}

	/// <summary>
	/// Only records the call; AppsFlyer's SDK sends the event.
	/// </summary>
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		CallLog.Add("AppsFlyer", "trackRichEvent", eventName, eventValues);
	}
}
