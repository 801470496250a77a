// Stands in for the UTNotifications local-notifications plug-in: keeps the scheduled notifications by id.
using System;
using System.Collections.Generic;
using Plugins;

namespace UTNotifications
{
	public class Manager
	{
		private bool m_enabled;

		// id -> "due time (UTC) | title | text"
		public readonly Dictionary<int, string> Scheduled = new Dictionary<int, string>();

		public static Manager Instance { get; } = new Manager();

		public bool NotificationsEnabled()
		{
			return m_enabled;
		}

		public void SetNotificationsEnabled(bool enabled)
		{
			CallLog.Add("UTNotifications", "SetNotificationsEnabled", enabled);
			m_enabled = enabled;
		}

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile)
		{
			CallLog.Add("UTNotifications", "ScheduleNotification", triggerInSeconds, title, text, id, notificationProfile);
			// This only records the entry, so no notification is ever shown and userData is
			// dropped, unlike the plug-in.
			Scheduled[id] = DateTime.UtcNow.AddSeconds(triggerInSeconds).ToString("u") + " | " + title + " | " + text;
		}

		public void CancelNotification(int id)
		{
			CallLog.Add("UTNotifications", "CancelNotification", id);
			Scheduled.Remove(id);
		}

		public void CancelAllNotifications()
		{
			CallLog.Add("UTNotifications", "CancelAllNotifications");
			Scheduled.Clear();
		}
	}
}
