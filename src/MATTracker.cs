/*
 * Registers with the Tune SDK in Awake, enables automatic IAP measurement, records a session and
 * sets the MAT bit. Init calls Tune.Init again and sets debug mode in debug builds.
 */
using TuneSDK;
using UnityEngine;

public class MATTracker : BaseTracker
{
    [SerializeField]
    private string advertiserId;

    [SerializeField]
    private string conversionKey;

    protected override void MyAwake()
    {
        Tune.Init(advertiserId, conversionKey);
        Tune.AutomateIapEventMeasurement(true);
        Tune.MeasureSession();

        base.MyAwake();
        SetMask((int)TrackerMask.MAT);
    }

    public override void Init()
    {
        Tune.Init(advertiserId, conversionKey);
        Tune.SetDebugMode(Debug.isDebugBuild);
    }

}
