/*
 * Wraps the UTNotifications manager to schedule and cancel local notifications, and turns
 * notifications on when the singleton is constructed if they were off. Fixed ids let callers
 * cancel a notification later: 100 to 102 are the return reminders and 200 is the arena-ready
 * notice.
 */
using System;
using UnityEngine;
using Utils.Localization;

public class LocalNotificationWrapper : Singleton<LocalNotificationWrapper>
{
    private const int COME_BACK_ID_START = 100;
    private const int FLEET_ARENA_ID = 200;

    public LocalNotificationWrapper()
    {
        if (UTNotifications.Manager.Instance.NotificationsEnabled() == false)
        {
            UTNotifications.Manager.Instance.SetNotificationsEnabled(true);
        }
    }

    /// <summary>
    /// The delay is counted in seconds from now; passing the same id to ClearNotification cancels
    /// this notification.
    /// </summary>
    public void CreateLocalNotification(int timeToNotificationInSeconds, string message, int id)
    {
        UTNotifications.Manager.Instance.ScheduleNotification(timeToNotificationInSeconds, "Starside Arena", message, id, null, "starside");
    }

    public void ClearNotifications()
    {
        UTNotifications.Manager.Instance.CancelAllNotifications();
    }

    public void ClearNotification(int id)
    {
        UTNotifications.Manager.Instance.CancelNotification(id);
    }

    public void CreateComebackNotifications()
    {
        // One day is 86400 seconds, which gives delays of 172800, 604800 and 1209600 seconds for
        // the three messages.
        int oneDay = 1 * 24 * 60 * 60;
        int twoDays = oneDay * 2;
        int oneWeek = oneDay * 7;
        int twoWeeks = oneDay * 14;
        UTNotifications.Manager.Instance.ScheduleNotification(twoDays, Application.productName, Localizer.Instance.Convert("%COMEBACK_NOTIFICATION_1%"), COME_BACK_ID_START, null, "starside");
        UTNotifications.Manager.Instance.ScheduleNotification(oneWeek, Application.productName, Localizer.Instance.Convert("%COMEBACK_NOTIFICATION_2%"), COME_BACK_ID_START + 1, null, "starside");
        UTNotifications.Manager.Instance.ScheduleNotification(twoWeeks, Application.productName, Localizer.Instance.Convert("%COMEBACK_NOTIFICATION_3%"), COME_BACK_ID_START + 2, null, "starside");
    }

    public void CreateFFANotification()
    {
        // This is scheduled only from player level 5 upward and only when more than 30 seconds
        // remain. The int cast drops the fraction, so a timer of 45.9 s schedules the notification
        // at 45 s.
        if (PlayerData.playerLevel >= 5 && PlayerData.FFATimer > 30f)
        {
            UTNotifications.Manager.Instance.ScheduleNotification((int) PlayerData.FFATimer, "Starside Arena", Localizer.Instance.Convert("%FFA_READY_NOTIFICATION%"), FLEET_ARENA_ID, null, "starside");
        }
    }
}
