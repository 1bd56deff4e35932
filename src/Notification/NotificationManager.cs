using System;
using System.Collections.Generic;
using UnityEngine;

namespace Notification
{
    /// <summary>
    /// Local notices that tell the player, while the game is away, when timed work is done. Owners
    /// register a callback that schedules their notice from the time then remaining. When the game
    /// is paused each callback runs; when it resumes every scheduled notice is cancelled. Nothing is
    /// scheduled while the pref NotificationsEnabled is not 1.
    /// </summary>
    public class NotificationManager
    {
        private const string PREF_NOTIFICATIONS_ENABLED = "NotificationsEnabled";

        private class LocalNotification
        {
            public DateTime FireTime;
            public string Title;
            public string Message;
        }

        private static NotificationManager sInstance;

        private List<KeyValuePair<object, Action>> mScheduleCallbacks = new List<KeyValuePair<object, Action>>();
        private List<LocalNotification> mScheduledNotifications = new List<LocalNotification>();
        private PauseManager mPauseManager;

        public static NotificationManager Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new NotificationManager();
                }
                return sInstance;
            }
        }

        private bool NotificationsEnabled
        {
            get { return PlayerPrefs.GetInt(PREF_NOTIFICATIONS_ENABLED) == 1; }
        }

        /// <summary>
        /// Follows the pauses of the scene's PauseManager, and cancels what was scheduled since the
        /// game is in front now.
        /// </summary>
        public void Init()
        {
            PauseManager pauseManager = UnityEngine.Object.FindObjectOfType<PauseManager>();
            if (pauseManager != mPauseManager)
            {
                if (mPauseManager != null)
                {
                    mPauseManager.ApplicationPaused -= PauseManager_ApplicationPaused;
                }
                mPauseManager = pauseManager;
                if (mPauseManager != null)
                {
                    mPauseManager.ApplicationPaused += PauseManager_ApplicationPaused;
                }
            }
            CancelAllLocalNotifications();
        }

        private void PauseManager_ApplicationPaused(PauseManager sender, bool pauseStatus)
        {
            CancelAllLocalNotifications();
            if (pauseStatus && NotificationsEnabled)
            {
                // A copy, so a callback may unregister itself.
                foreach (KeyValuePair<object, Action> entry in mScheduleCallbacks.ToArray())
                {
                    entry.Value();
                }
            }
        }

        public void RegisterScheduleNotificationCallback(object owner, Action callback)
        {
            mScheduleCallbacks.Add(new KeyValuePair<object, Action>(owner, callback));
        }

        public void UnregisterScheduleNotificationCallback(object owner, Action callback)
        {
            mScheduleCallbacks.RemoveAll(entry => entry.Key == owner && entry.Value == callback);
        }

        /// <summary>
        /// Schedules a notice to show secondsFromNow seconds from now.
        /// </summary>
        public void RegisterLocalNotification(int secondsFromNow, string title, string message, string sound = null, string icon = null, string action = null, Dictionary<string, object> userData = null, bool repeat = false)
        {
            if (!NotificationsEnabled)
            {
                return;
            }
            LocalNotification notification = new LocalNotification
            {
                FireTime = DateTime.UtcNow.AddSeconds(secondsFromNow),
                Title = title,
                Message = message,
            };
            mScheduledNotifications.Add(notification);
            Debug.Log("Notification scheduled for " + notification.FireTime.ToString("u") + ": " + title + " - " + message);
        }

        private void CancelAllLocalNotifications()
        {
            mScheduledNotifications.Clear();
        }

        /// <summary>
        /// Turns the notices on or off; turning them off cancels what is scheduled.
        /// </summary>
        public void ToggleNotifications()
        {
            PlayerPrefs.SetInt(PREF_NOTIFICATIONS_ENABLED, NotificationsEnabled ? 0 : 1);
            if (!NotificationsEnabled)
            {
                CancelAllLocalNotifications();
            }
        }
    }
}
