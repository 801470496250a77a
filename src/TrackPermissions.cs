/*
 * Builds, in Awake, the table that decides which trackers receive each tracking event and under
 * which name. Each Permission pairs a TrackEventName with the string sent to the analytics
 * services and a bit mask of TrackerMask flags. BaseTracker.Granted tests a tracker's own bit
 * against that mask, and GetTrackEventName supplies the outgoing name. The first group goes to
 * Facebook and Amplitude, with purchase-type events also marked for MAT.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackPermissions : BehaviourSingleton<TrackPermissions> {

    public class Permission
    {
        public TrackEventName nameId;
        public string nameStr;
        /// <summary>
        /// This is a bitwise OR of TrackerMask values; a tracker accepts the event when its own bit
        /// is set here.
        /// </summary>
        public int tracker_mask;

        public Permission(TrackEventName _nameId, string _nameStr, int _tracker_mask)
        {
            nameId = _nameId;
            nameStr = _nameStr;
            tracker_mask = _tracker_mask;
        }
    }

    public List<Permission> permissions;

    protected override void Awake()
    {
        base.Awake();
        permissions = new List<Permission>();
        permissions.Add(new Permission(TrackEventName.TE_AchievementUnlock, "AchievementUnlock", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        permissions.Add(new Permission(TrackEventName.TE_LevelUp, "LevelUp", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        permissions.Add(new Permission(TrackEventName.TE_BuyCelestium, "BuyCelestium", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE | (int)TrackerMask.MAT));
        permissions.Add(new Permission(TrackEventName.TE_LeagueUp, "LeagueUp", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        permissions.Add(new Permission(TrackEventName.TE_BuyShip, "BuyShip", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE | (int)TrackerMask.MAT));
        permissions.Add(new Permission(TrackEventName.TE_BuyTech, "BuyTech", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE | (int)TrackerMask.MAT));
        permissions.Add(new Permission(TrackEventName.TE_FacebookConnect, "FacebookConnect", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        permissions.Add(new Permission(TrackEventName.TE_BattleFleetArena, "BattleFleetArena", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        permissions.Add(new Permission(TrackEventName.TE_BattleArena, "BattleArena", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        permissions.Add(new Permission(TrackEventName.TE_BuySlot, "BuySlot", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE | (int)TrackerMask.MAT));
        permissions.Add(new Permission(TrackEventName.TE_BuyShipUpgrade, "BuyShipUpgrade", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE | (int)TrackerMask.MAT));
        permissions.Add(new Permission(TrackEventName.TE_NextPurchaseAfterBuyCelestium, "NextPurchaseAfterBuyCelestium", (int)TrackerMask.Facebook | (int)TrackerMask.AMPLITUDE));
        // From here on the names are snake_case and only the AppsFlyer bit is set;
        // AppsFlyerTracker sends these strings as its event names.
        permissions.Add(new Permission(TrackEventName.TE_GameStart, "game_start", (int)TrackerMask.AppsFlyer));
        permissions.Add(new Permission(TrackEventName.TE_TutorialFinish, "tutorial_finish", (int)TrackerMask.AppsFlyer));
        permissions.Add(new Permission(TrackEventName.TE_LevelUp_9, "level_up_9", (int)TrackerMask.AppsFlyer));
        permissions.Add(new Permission(TrackEventName.TE_LevelUp_16, "level_up_16", (int)TrackerMask.AppsFlyer));

        permissions.Add(new Permission(TrackEventName.TE_ShopOpen, "shop_open", (int)TrackerMask.AppsFlyer));
        permissions.Add(new Permission(TrackEventName.TE_ShopTryBuy, "shop_try_buy ", (int)TrackerMask.AppsFlyer));
        permissions.Add(new Permission(TrackEventName.TE_ShopBuy, "shop_buy ", (int)TrackerMask.AppsFlyer));
    }

    public string GetTrackEventName(TrackEventName eventId)
    {
        string result_str = string.Empty;
        // Scans every entry and keeps the last match. An unlisted event yields an empty string,
        // which the trackers then send as the event name.
        foreach(var el in permissions)
        {
            if (el.nameId == eventId)
            {
                result_str = el.nameStr;
            }
        }
        return result_str;
    }
}
