/*
 * Sends events granted to the Facebook mask bit through the Facebook SDK, but only after this
 * tracker has called ServerManager.FBLightInit. Update makes that call on the first frame in which
 * ServerManager.Instance exists, and events before then are dropped. Credits and Celestium are
 * rounded up before sending. A BuyCelestium event is logged as a USD purchase to Facebook and as
 * an AppsFlyer shop_buy event.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using TrackDictionary = System.Collections.Generic.Dictionary<string, TrackValue>;

public class FBTracker : BaseTracker
{
    private bool initialized;

    protected override void MyAwake()
    {
        base.MyAwake();
        SetMask((int)TrackerMask.Facebook);
    }

    public override void Init()
    {
        initialized = false;
    }

    void Update()
    {
        if(!initialized && ServerManager.Instance != null)
        {
            initialized = true;
            ServerManager.Instance.FBLightInit();
        }
    }

    /// <summary>
    /// Returning false keeps every attribute, CelestiumPack included, so SendEvent can read the SKU
    /// from the converted dictionary.
    /// </summary>
    protected override bool CustomProcessing(string attr_name, TrackValue attr_val)
    {
        bool isCustom = false;
        return isCustom;
    }

    public override void SendEvent(TrackEventName eventId, TrackDictionary attributes)
    {
        if (Granted(eventId) == true && initialized)
        {
            base.SendEvent(eventId, attributes);
            var attr_converted = ConvertArray(eventId, attributes);
            // round credits
            if (attr_converted.ContainsKey("Credits"))
            {
                // Unboxing to int requires Credits to have been added as an int TrackValue. For
                // example, 12345 becomes 13000.
                attr_converted["Credits"] = RoundTo((int)attr_converted["Credits"], 1000);
            }
            // round celestium
            if (attr_converted.ContainsKey("Celestium"))
            {
                attr_converted["Celestium"] = RoundTo((int)attr_converted["Celestium"], 10);
            }

            // Exceptions from the SDK calls below are caught and logged as a warning, so they do
            // not reach TrackerManager's loop over trackers.
            try
            {
                if (eventId == TrackEventName.TE_BuyCelestium)
                {
                    float d_price = 0.0f;
                    if (attr_converted.ContainsKey("CelestiumPack") == true)
                    {
                        // The as cast gives null when the pack is not a string; GetPriceBySKU then
                        // matches nothing and the price stays 0.
                        d_price = GetPriceBySKU(attr_converted["CelestiumPack"] as string);
                    }
                    attr_converted["usd_price"] = d_price;
                    if (FB.IsInitialized)
                    {
                        FB.LogPurchase(d_price, "USD", attr_converted);
                        
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Add("af_currency", "USD");
                        dic.Add("af_revenue", d_price.ToString());
                        AppsFlyer.trackRichEvent("shop_buy", dic);
                    }
                }
                else
                {
                    if (FB.IsInitialized)
                    {
                        FB.LogAppEvent(TrackPermissions.Instance.GetTrackEventName(eventId), null, attr_converted);
                    }
                }
            }
            catch
            {
                Debug.LogWarning("FBTracker:SendEvent error when call facebookSDK");
            }
        }
    }
}
