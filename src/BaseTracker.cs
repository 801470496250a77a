/*
 * Base for analytics trackers. Each subclass sets its bit in MyAwake, which Awake calls, and
 * overrides Init and SendEvent. Granted tests that bit against the TrackPermissions mask for an
 * event, and returns false when the event is unlisted or TrackPermissions is absent. ConvertArray
 * turns TrackValue attributes into plain objects, giving subclasses first claim on each one
 * through CustomProcessing.
 */
using UnityEngine;
using System.Collections.Generic;
using TrackDictionary = System.Collections.Generic.Dictionary<string, TrackValue>;

public class BaseTracker : MonoBehaviour
{
    private int myMask;

    void Awake()
    {
        MyAwake();
    }

    protected virtual void MyAwake()
    {
        
    }

    protected void SetMask(int mask)
    {
        myMask = mask;
    }

    public virtual void Init()
    {

    }

    public virtual void SendEvent(TrackEventName eventId, TrackDictionary attributes)
    {
    }

    protected virtual bool CustomProcessing(string attr_name, TrackValue attr_val)
    {
        bool bResult = false;

        return bResult;
    }

    protected virtual Dictionary<string, object> ConvertArray(TrackEventName eventId, TrackDictionary attributes)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        foreach (var attr in attributes)
        {
            // Attributes a subclass handles itself are left out of the result, and a value whose
            // kind matches no case is skipped as well.
            if (CustomProcessing(attr.Key, attr.Value) == false)
            {
                switch (attr.Value.GetType())
                {
                    case TrackValue.HETVType.eBool:
                        dictionary.Add(attr.Key, attr.Value.GetBValue());
                        break;
                    case TrackValue.HETVType.eFloat:
                        dictionary.Add(attr.Key, attr.Value.GetFValue());
                        break;
                    case TrackValue.HETVType.eInt:
                        dictionary.Add(attr.Key, attr.Value.GetIValue());
                        break;
                    case TrackValue.HETVType.eString:
                        dictionary.Add(attr.Key, attr.Value.GetSValue());
                        break;
                }
            }

        }
        return dictionary;
    }

    protected float GetPriceBySKU(string sku)
    {
        float price = 0.0f;
        // An unknown SKU gives 0, and when a SKU appears twice the later entry wins.
        foreach (var p_tuple in Settings.Instance.iap_prices)
        {
            if (p_tuple.Key == sku)
            {
                price = p_tuple.Value;
            }
        }
        return price;
    }

    /// <summary>
    /// Rounds value up to a multiple of base_value. For 2500 with 1000: 2500/1000 = 2, and 2000
    /// &lt; 2500, so the result is 3000. Exact multiples stay unchanged. A base_value of 0 throws
    /// DivideByZeroException.
    /// </summary>
    protected int RoundTo(int value, int base_value)
    {
        int multiples = value / base_value;
        if (multiples * base_value < value)
        {
            multiples++;
        }
        return multiples * base_value;
    }

    protected bool Granted(TrackEventName eventId)
    {
        bool bResult = false;

        if (TrackPermissions.Instance != null)
        {
            // The whole list is scanned, so if an event is listed twice the last entry decides.
            foreach (var el in TrackPermissions.Instance.permissions)
            {
                if (el.nameId == eventId)
                {
                    bResult = (el.tracker_mask & myMask) != 0;
                }
            }
        }

        return bResult;
    }
}
