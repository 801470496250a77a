/*
 * Holds the player's ship slots as sent by the server, plus per-slot repair timers, durabilities
 * and iteration counts kept on the client. A ShipsLoadedEvent rebuilds the slots from JSON strings
 * and then switches to the PlayerMenu scene. A slot purchase applies the new currency values and
 * asks the server to reload ships. Only the iteration counts persist: they are written to a JSON
 * file on disable and read back on enable. A change to a slot's main or support data raises
 * ShipBuiltEvent.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UI.Popup;

public class Shipyard : BehaviourSingleton<Shipyard>
{
	public class SlotData
	{
		public string main;
		public string support;
		public string playerName;
		public int rating;
		public int mods;
		public bool canSell;
	}

	public class ShipBuiltEvent : EventManager.IEvent
	{
		
	}

	public class ShipSoldEvent : EventManager.IEvent
	{
		
	}

	private int m_slotsOpen;
	/// <summary>
	/// Keys are slot indices 0..n-1 in server order; SetShips replaces the whole dictionary.
	/// </summary>
	private Dictionary<int, SlotData> m_slotDatas = new Dictionary<int, SlotData>();
	/// <summary>
	/// Values are absolute Time.realtimeSinceStartup deadlines, not remaining durations.
	/// </summary>
	private Dictionary<int, float> m_timers = new Dictionary<int, float>();
	private Dictionary<int, int> m_durabilities = new Dictionary<int, int>();
	private Dictionary<int, int> m_iterationCounts = new Dictionary<int, int>();
	 
	void OnEnable()
	{
		EventManager.Attach<ServerManager.ShipsLoadedEvent> (OnShipsLoaded);
		EventManager.Attach<ServerManager.ShipyardSlotPurchaseEvent> (OnSlotPurchase);
		Load ();
    }

	void OnDisable()
	{
		EventManager.Detach<ServerManager.ShipsLoadedEvent> (OnShipsLoaded);
		EventManager.Detach<ServerManager.ShipyardSlotPurchaseEvent> (OnSlotPurchase);
		// Runs on every disable and overwrites the file with the current counts.
		Save(); 
	}

	void Save()
	{
		var iterationCounts = JsonConvert.SerializeObject (m_iterationCounts);
		File.WriteAllText (Application.persistentDataPath + "/iterationCounts.json", iterationCounts);
	}

	void Load()
	{
		var path = Application.persistentDataPath;
		var iterationsFile = path + "/iterationCounts.json";
		if (File.Exists (iterationsFile))
		{
			var rawText = File.ReadAllText (iterationsFile);
			// Replaces the in-memory counts with the file's contents; without the file they start
			// empty.
			m_iterationCounts = JsonConvert.DeserializeObject<Dictionary <int, int>>(rawText);
		}
	}

	void OnSlotPurchase(ServerManager.ShipyardSlotPurchaseEvent e)
	{
		// A failed purchase still applies the server's currency values and still reloads ships;
		// the error popup is the only extra step.
		if(e.success == false)
		{
			PopupManager.Instance.ShowOkPopup("%ERROR%", e.reason, "OK", null);
		}
		PlayerData.hardCurrency = e.newHardValue;
		PlayerData.softCurrency = e.newSoftValue;
		PopupManager.Instance.HideLoadPopup();

		// The reload ends in OnShipsLoaded, which changes the scene to PlayerMenu.
		BehaviourSingleton<ServerManager>.Instance.LoadShips();

		var flowData = FirstTimeFlow.Instance.data;
		if(flowData.OnSlotPurchase != null)
			flowData.OnSlotPurchase();


	}

	void OnShipsLoaded(ServerManager.ShipsLoadedEvent e)
	{
		SetShips(e.ships);
		UI.Doors.Instance.CloseAndChangeScene ("PlayerMenu");
	}

	public void SetTimerAndDurabilities(Dictionary<int, float> timers, Dictionary<int, int> durabilities)
	{
		foreach (var kvp in timers)
		{
			// Incoming values are seconds remaining, so 120 at realtime 500 is stored as 620.
			// Above 30 seconds a notification is scheduled for the slot; otherwise any pending
			// notification for it is cleared.
			m_timers[kvp.Key] = Time.realtimeSinceStartup + kvp.Value;
			if (kvp.Value > 30)
			{
				Singleton<LocalNotificationWrapper>.Instance.CreateLocalNotification((int) kvp.Value, BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%SHIP_READY_NOTIFICATION%"), kvp.Key);
			}
			else
			{
				Singleton<LocalNotificationWrapper>.Instance.ClearNotification(kvp.Key);
			}
		}

		foreach (var kvp in durabilities)
		{
			m_durabilities[kvp.Key] = kvp.Value;
		}
	}

	public int slotsOpen { get { return m_slotsOpen; } }

	public float GetRepairEndTime(int slot)
	{
		if (m_timers.ContainsKey (slot))
		{
			return m_timers [slot];
		}
		return -1;
	}

	public void SetTimer(int slot, float newTime)
	{
		m_timers [slot] = Time.realtimeSinceStartup + newTime;
	}

	public void ResetIterationCount (int slot)
	{
		if (m_iterationCounts.ContainsKey (slot))
		{
			m_iterationCounts [slot] = 0;
		}
	}

	public int AddIterationCount (int slot)
	{
		if (!m_iterationCounts.ContainsKey (slot))
		{
			m_iterationCounts.Add (slot, 0);
		}
		// The entry is created at 0 on first use, so the first call for a slot returns 1.
		return ++m_iterationCounts [slot];
	}

	public void SetDurability(int slot, int amount)
	{
		m_durabilities [slot] = amount;
	}
	 
	public int GetDurability(int slot)
	{
		// A stored deadline below zero makes durability report int.MaxValue. A slot with no timer
		// and no durability reports 0.
		if (m_timers.ContainsKey (slot) && m_timers [slot] < 0)
		{
			return int.MaxValue;
		}
		if (m_durabilities.ContainsKey (slot))
		{
			return m_durabilities [slot];
		}
		return 0;
	}
    
    private void SetShips(string[] ships)
    {
        m_slotDatas.Clear();
        int i;
        for(i = 0; i < ships.Length; i++)
        {
            m_slotDatas.Add(i, JsonConvert.DeserializeObject<SlotData>(ships[i]));
        }
        // After the loop i equals ships.Length, so slotsOpen is the number of slots received.
        m_slotsOpen = i;
        
    }

	internal int GetMods(int slot)
	{
		return m_slotDatas [slot].mods;
	}

	/// <summary>
	/// Overwrites the mods value that GetMods reads. The slot must already exist, or the dictionary
	/// indexer throws.
	/// </summary>
	internal void SetSlotMask(int slot, int mask)
	{
		m_slotDatas [slot].mods = mask;
	}

    private void SaveShipOnServer(int slot, bool battleReady)
    {
        // The current nickname is stamped into the slot before the whole SlotData is serialized to
        // JSON.
        this.m_slotDatas[slot].playerName = PlayerData.nickname;
        string json = JsonConvert.SerializeObject(this.m_slotDatas[slot]);
        DebugWrapper.Log("SlotData: " + json);
        BehaviourSingleton<ServerManager>.Instance.UploadShip(json, slot, battleReady);
    }

	public void SaveShipToBulk(int i,int rating)
	{
        
	}
    
    public bool SetSlotMain(string data, int slot)
    {
        // ShipBuiltEvent fires only when the data actually changes; assigning the same string
        // returns false.
        bool changed = m_slotDatas[slot].main != data;
        m_slotDatas[slot].main = data;
        if (changed)
        {
            EventManager.Send<ShipBuiltEvent>(new ShipBuiltEvent());

            return true;
        }
        return false;
    }
    
    public int GetNumberOfSlots()
    {
        return this.m_slotDatas.Count;
    }

	public void SetSlotSell(bool value, int slot)
	{
		m_slotDatas [slot].canSell = value;
	}

    public bool SetSlotSupport(string data, int slot)
    {
        bool changed = m_slotDatas[slot].support != data;
        m_slotDatas[slot].support = data;
        if (changed)
        {
            EventManager.Send<ShipBuiltEvent>(new ShipBuiltEvent());

            return true;
        }
        return false;
    }

    public void SaveSlotOnServer(int slot, bool battleReady)
    {
        SaveShipOnServer(slot, battleReady);
    }

    /// <summary>
    /// ShipSoldEvent is sent even if the slot was already empty, and mods and canSell are left as
    /// they were.
    /// </summary>
    public void ClearSlot(int slot)
    {
        
        m_slotDatas[slot].main = string.Empty;
        m_slotDatas[slot].support = string.Empty;
        EventManager.Send<ShipSoldEvent>(new ShipSoldEvent());
    }
    
    /// <summary>
    /// Counts slots with non-empty main data; support data alone does not count.
    /// </summary>
    public int GetActualShipsCount()
    {
        int count = 0;
        foreach (var kvp in this.m_slotDatas)
        {
            if (!string.IsNullOrEmpty(kvp.Value.main))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// An unknown slot returns an empty string instead of throwing, unlike GetSlotData and GetMods.
    /// </summary>
    public string GetMainShipData(int slot)
    {
        if (m_slotDatas.ContainsKey(slot))
        {
            return m_slotDatas[slot].main;
        }
		return string.Empty;
    }

    public string GetSupportShipData(int slot)
    {
        if (m_slotDatas.ContainsKey(slot))
        {
            return m_slotDatas[slot].support;
        }
        return string.Empty;
    }

	public SlotData GetSlotData(int slot)
	{
		return m_slotDatas [slot];
	}

}
