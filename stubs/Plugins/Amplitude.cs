// Stands in for the Amplitude analytics SDK.
using System.Collections.Generic;
using Plugins;

public class Amplitude
{
	private static Amplitude s_instance;
	public bool logging;

	public static Amplitude Instance
	{
		get { return s_instance ?? (s_instance = new Amplitude()); }
	}

	public void init(string apiKey)
	{
		CallLog.Add("Amplitude", "init", apiKey);
	}

	public void logRevenue(string productId, int quantity, double price)
	{
		CallLog.Add("Amplitude", "logRevenue", productId, quantity, price);
	}

	/// <summary>
	/// Only records the call; Amplitude's SDK uploads the event.
	/// </summary>
	public void logEvent(string evt, IDictionary<string, object> properties)
	{
		CallLog.Add("Amplitude", "logEvent", evt, properties);
	}
}
