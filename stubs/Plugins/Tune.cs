// Stands in for the Tune (formerly MAT) attribution SDK (TuneSDK).
using Plugins;

namespace TuneSDK
{
	public static class Tune
	{
		public static void Init(string advertiserId, string conversionKey)
		{
			CallLog.Add("Tune", "Init", advertiserId, conversionKey);
		}

		public static void AutomateIapEventMeasurement(bool automate)
		{
			CallLog.Add("Tune", "AutomateIapEventMeasurement", automate);
		}

		public static void MeasureSession()
		{
			// This only logs, and no session is sent to the attribution service as the real SDK
			// does.
			CallLog.Add("Tune", "MeasureSession");
		}

		public static void SetDebugMode(bool debug)
		{
			CallLog.Add("Tune", "SetDebugMode", debug);
		}
	}
}
