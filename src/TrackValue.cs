/*
 * Holds one tracking attribute value of int, float, string or bool, and the constructor used fixes
 * which kind it is. Each typed getter returns the stored value only when the kind matches.
 * Otherwise it logs an error and returns 0, 0.0f, an empty string or false.
 * BaseTracker.ConvertArray reads GetType to choose the getter.
 */
using UnityEngine;

public class TrackValue {

    public enum HETVType
    {
        eUndefined = 0,
        eInt = 1,
        eFloat = 2,
        eString = 3,
        eBool = 4,
    };

    int i_value;
    float f_value;
    string s_value = string.Empty;
    bool b_value;

    HETVType myType;

    public TrackValue(int value)
    {
        myType = HETVType.eInt;
        i_value = value;
    }

    public TrackValue(float value)
    {
        myType = HETVType.eFloat;
        f_value = value;
    }

    public TrackValue(string value)
    {
        myType = HETVType.eString;
        s_value = value;
    }

    public TrackValue(bool value)
    {
        myType = HETVType.eBool;
        b_value = value;
    }

    /// <summary>
    /// This has the same signature as object.GetType, so it hides that method and returns the
    /// stored kind instead of a runtime Type.
    /// </summary>
    public HETVType GetType() 
    { 
        return myType; 
    }

    public int GetIValue() 
    { 
        int result = 0;
        if (myType != HETVType.eInt) 
        { 
            Debug.LogError("Error in TrackValue, wrong type"); 
        } 
        else 
        { 
            result = i_value; 
        }
        return result;
    }

    public float GetFValue() 
    { 
        float result = 0.0f;
        if (myType != HETVType.eFloat) 
        { 
            Debug.LogError("Error in TrackValue, wrong type"); 
        }
        else 
        { 
            result = f_value; 
        }
        return result;
    }

    public string GetSValue() 
    { 
        string result = string.Empty;
        if (myType != HETVType.eString) 
        { 
            Debug.LogError("Error in TrackValue, wrong type"); 
        }
        else 
        { 
            result = s_value; 
        }
        return result;
    }

    public bool GetBValue() 
    { 
        bool result = false; 
        if (myType != HETVType.eBool) 
        { 
            Debug.LogError("Error in TrackValue, wrong type"); 
        }
        else 
        { 
            result = b_value; 
        }
        return result;
    }

    /// <summary>
    /// This hides object.ToString rather than overriding it, so only calls made through a
    /// TrackValue-typed reference reach it.
    /// </summary>
    public string ToString()
    {
        switch (myType)
        {
            case HETVType.eInt: return i_value.ToString();
            case HETVType.eBool: return b_value.ToString();
            case HETVType.eFloat: return f_value.ToString();
            default: return s_value;
        }
    }
}
