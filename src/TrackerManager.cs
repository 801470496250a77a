/*
 * Fans each tracking event out to every BaseTracker among this object's children, all sharing one
 * attribute dictionary. Start initializes the trackers it finds and sends GameStart. A send clears
 * the dictionary, adds any caller attribute, appends the standard player fields and passes the
 * same dictionary to each tracker in turn. PrepareEvent, AddEventAttribute and FlushPreparedEvent
 * build that dictionary step by step for events with several attributes.
 */
using System.Collections.Generic;
using UnityEngine;
using TrackDictionary = System.Collections.Generic.Dictionary<string, TrackValue>;

public class TrackerManager : BehaviourSingleton<TrackerManager>
{
    TrackDictionary reqDict = new TrackDictionary();
    List<BaseTracker> trackers = new List<BaseTracker>();
    TrackEventName preparedEvent;
    
    void Start()
    {
        BaseTracker[] resArray = GetComponentsInChildren<BaseTracker>();
        foreach (var tracker in resArray)
        {
            tracker.Init();
            trackers.Add(tracker);
        }
        TrackerManager.Instance.SendEvent(TrackEventName.TE_GameStart);
    }
       
    /// <summary>
    /// Dictionary.Add rejects duplicates, so if the caller already used one of these keys (Level,
    /// Credits, Celestium, Ships, League, Techs, Nickname), this throws ArgumentException.
    /// </summary>
    void PrepareRequiredData()
    {
        reqDict.Add("Level", new TrackValue(PlayerData.playerLevel));
        reqDict.Add("Credits", new TrackValue(PlayerData.softCurrency));
        reqDict.Add("Celestium", new TrackValue(PlayerData.hardCurrency));
        reqDict.Add("Ships", new TrackValue(Shipyard.Instance.GetActualShipsCount()));
        // This value is kept when no league matches the rating.
        string league = "error language";
        var leagueData = PlayerData.GetLeagueForRating(PlayerData.rating);
        if(leagueData != null)
        {
            league = Utils.Localization.Localizer.Instance.ConvertLang(leagueData.name, "english");
        }
        reqDict.Add("League", new TrackValue(league));
        reqDict.Add("Techs", new TrackValue(PlayerData.techUnlocks.Count));
        reqDict.Add("Nickname", new TrackValue(PlayerData.nickname));
    }

    void ProcessEvent(TrackEventName eventId)
    {
        foreach (var tracker in trackers)
        {
            tracker.SendEvent(eventId, reqDict);
        }
    }

    void DefaultSendEvent(TrackEventName eventId)
    {
        PrepareRequiredData();
        ProcessEvent(eventId);
    }

    public void SendEvent(TrackEventName eventId)
    {
        reqDict.Clear();
        DefaultSendEvent(eventId);
    }

    public void SendEvent(TrackEventName eventId, string attr_name, int value)
    {
        reqDict.Clear();
        reqDict.Add(attr_name, new TrackValue(value));
        DefaultSendEvent(eventId);
    }

    public void SendEvent(TrackEventName eventId, string attr_name, string value)
    {
        reqDict.Clear();
        reqDict.Add(attr_name, new TrackValue(value));
        DefaultSendEvent(eventId);
    }

    /// <summary>
    /// Attributes added after this call accumulate until FlushPreparedEvent. A plain SendEvent in
    /// between clears them and sends its own event.
    /// </summary>
    public void PrepareEvent(TrackEventName eventId)
    {
        reqDict.Clear();
        preparedEvent = eventId;
    }

    public void AddEventAttribute(string name, int value)
    {
        reqDict.Add(name, new TrackValue(value));
    }

    public void AddEventAttribute(string name, float value)
    {
        reqDict.Add(name, new TrackValue(value));
    }

    public void AddEventAttribute(string name, string value)
    {
        reqDict.Add(name, new TrackValue(value));
    }

    public void FlushPreparedEvent()
    {
        // TE_TERMINATOR marks that no event is pending; resetting to it after sending makes a
        // second flush do nothing.
        if (preparedEvent != TrackEventName.TE_TERMINATOR)
        {
            DefaultSendEvent(preparedEvent);
            preparedEvent = TrackEventName.TE_TERMINATOR;
        }
    }
}
