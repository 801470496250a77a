/*
 * Sends events granted to the AppsFlyer mask bit as AppsFlyer rich events under the name from
 * TrackPermissions. The attributes passed in are not forwarded: each event carries one entry,
 * keyed by the enum name, with the value "1".
 */
using UnityEngine;
using System.Collections.Generic;
using TrackDictionary = System.Collections.Generic.Dictionary<string, TrackValue>;

public class AppsFlyerTracker : BaseTracker
{
    [SerializeField]
    private string AppsFlyerKey;

    [SerializeField]
    private string AppID;

    protected override void MyAwake()
    {
        base.MyAwake();
        SetMask((int)TrackerMask.AppsFlyer);
    }

    public override void Init()
    {
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
        Debug.Log("Init_AppsFlyerTracker");
    }

    public override void SendEvent(TrackEventName eventId, TrackDictionary attributes)
    {
        if (Granted(eventId) == true)
        {
            Dictionary<string, string> evt = new Dictionary<string, string>();
            evt.Add(eventId.ToString(), "1");

            AppsFlyer.trackRichEvent(TrackPermissions.Instance.GetTrackEventName(eventId), evt);
        }
    }
}
