/*
 * Initializes Tune with automatic IAP measurement in Awake, and records a session then and on each
 * resume from pause.
 */
using TuneSDK;
using UnityEngine;

public class TuneScript : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		Tune.Init("YOUR_ADVERTISER_ID",
			"YOUR_CONVERSION_KEY");

        Tune.AutomateIapEventMeasurement(true);
        Tune.MeasureSession();
	}

	void OnApplicationPause(bool pauseStatus){
		if (!pauseStatus){
			Tune.MeasureSession();
		}
		
	}

}
