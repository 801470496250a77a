/*
 * Forwards tracking events permitted for the AMPLITUDE mask bit to the Amplitude SDK. Init uses
 * the debug key in debug builds and the Google Play key otherwise, then configures
 * Amplitude.Instance. SendEvent does nothing while that instance is null. Attributes are converted
 * through the base class, except a CelestiumPack attribute, which is logged as revenue instead of
 * being copied.
 */
using UnityEngine;
using System.Collections.Generic;
using TrackDictionary = System.Collections.Generic.Dictionary<string, TrackValue>;

public class AmplitudeTracker : BaseTracker
{
    private Amplitude amplitude;

    [SerializeField]
    private string AppStoreKey;

    [SerializeField]
    private string GooglePlayKey;

    [SerializeField]
    private string DebugKey;

    private string actualKey;
    
    protected override void MyAwake()
    {
        base.MyAwake();
        SetMask((int)TrackerMask.AMPLITUDE);
    }

    public override void Init()
    {
        if (Debug.isDebugBuild == true) 
        { 
            actualKey = DebugKey; 
        } 
        else 
        { 
            actualKey = GooglePlayKey; 
        }

        amplitude = Amplitude.Instance;
        if (amplitude != null)
        {
            amplitude.logging = true;
			amplitude.init(actualKey);
        }
    }

    /// <summary>
    /// A CelestiumPack value holds a product SKU. It is logged as one unit of revenue at the price
    /// found in Settings, which is 0 when the SKU is unknown, and it is left out of the event
    /// dictionary.
    /// </summary>
    protected override bool CustomProcessing(string attr_name, TrackValue attr_val)
    {
        bool isCustom = false;
        if(attr_name == "CelestiumPack")
        {
            string product = attr_val.ToString();
            float d_price = GetPriceBySKU(product);

            amplitude.logRevenue(attr_val.ToString(), 1, d_price);
            isCustom = true;
        }
        return isCustom;
    }

    public override void SendEvent(TrackEventName eventId, TrackDictionary attributes)
    {
        if (Granted(eventId) == true)
        {
            if (amplitude != null)
            {
                base.SendEvent(eventId, attributes);
                Dictionary<string, object> evt = ConvertArray(eventId, attributes);
                amplitude.logEvent(TrackPermissions.Instance.GetTrackEventName(eventId), evt);
            }
        }
    } 
}
