/*
 * Schedules and cancels Android local notifications by calling static methods on a Java
 * notification manager class, and keeps the scheduled IDs in PlayerPrefs as JSON. Init loads that
 * list lazily, and Save, Send and CancelAllNotifications each call it first and stop if it fails.
 * Send records each new ID and saves it. CancelAllNotifications cancels everything on the Java
 * side, cancels each stored ID one by one, then clears the list and saves it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Core;

/// <summary>
/// Local notification object.
/// </summary>
class LocalNotification
{
    /// <summary>
    /// persistant pending notification list (IDs)
    /// </summary>
    static PendingNotifications storedNotifications;

    /// <summary>
    /// Control for plugin initialization.
    /// </summary>
    public static bool isInitialized = false;
    /// <summary>
    /// The Java class whose static SetNotification, CancelAll and CancelNotification methods are
    /// called. mainActivityClassName below is passed to SetNotification.
    /// </summary>
    static string fullClassName = "net.agasper.unitynotification.UnityNotificationManager";
    static string mainActivityClassName = "com.unity3d.player.UnityPlayerActivity";

    /// <summary>
    /// Its integer value is passed to SetNotification; Send always passes Inexact.
    /// </summary>
    public enum NotificationExecuteMode
    {
        Inexact,
        Exact,
        ExactAndAllowWhileIdle
    }

    /// <summary>
    /// JsonUtility serializes objects with fields and not a bare list, so the IDs are kept in this
    /// wrapper. items holds every ID scheduled since the last cancel.
    /// </summary>
    public class PendingNotifications
    {
        public List<int> items;

        public PendingNotifications()
        {
            items = new List<int>();
        }
    }


    /// <summary>
    /// Initialize plugin and load persistent data.
    /// </summary>
    public static bool Init()
    {
        // After the first successful call, later calls return at once, so PlayerPrefs is read only
        // once per run.
        if (isInitialized)
        {
            return true;
        }

        try
        {
            LocalNotification.storedNotifications = new PendingNotifications();

            if (PlayerPrefs.HasKey(Core.Constants.PLAYER_PREFS_LOCAL_NOTIFICATIONS))
            {
                string json = PlayerPrefs.GetString(Core.Constants.PLAYER_PREFS_LOCAL_NOTIFICATIONS);
                LocalNotification.storedNotifications = JsonUtility.FromJson<PendingNotifications>(json);

                // A null result is replaced with an empty list so that Send can always add to
                // items.
                if (LocalNotification.storedNotifications == null)
                {
                    LocalNotification.storedNotifications = new PendingNotifications();
                }
            }
            LocalNotification.isInitialized = true;
        }
        catch (System.Exception)
        {
        }

        // If anything threw, isInitialized stays false and every caller stops early.
        return LocalNotification.isInitialized;
    }

    /// <summary>
    /// Save all persistent data.
    /// </summary>
    public static bool Save()
    {
        if (Init() == false)
        {
            return false;
        }

        string json = JsonUtility.ToJson(storedNotifications);
        PlayerPrefs.SetString(Core.Constants.PLAYER_PREFS_LOCAL_NOTIFICATIONS, json);
        PlayerPrefs.Save();

        if (App.verbose)
        {
            Debug.Log("Saving Local Notifications:\n" + json);
        }

        return true;
    }

    /// <summary>
    /// Show a notification message on the given date in the future
    /// </summary>
    /// <param name="delay">delay time of the message is shown, in seconds</param>
    /// <param name="title">name of notification</param>
    /// <param name="message">message of notification</param>
    public static void Send(long delay, string title, string message)
    {
        // This offset ID is the value passed to the plugin, stored, and later cancelled.
        int newID = 100 + App.getNID();

        try
        {
            // Used only for the log line; the Java call gets the relative delay.
            DateTime midEpoch = DateTime.Now;
            midEpoch = midEpoch.AddSeconds((double)delay);

            if (Init() == false)
            {
                return;
            }

            AndroidJavaClass jc = new AndroidJavaClass(fullClassName);//calls class UnityNotificationManager.java, under net.agasper.unitynotification;
            if (jc != null)
            {
                NotificationExecuteMode mode = NotificationExecuteMode.Inexact;
                string iconname = "notify_icon_big";

                // delay is converted from seconds to milliseconds, so 60 becomes 60000.
                jc.CallStatic("SetNotification", newID, delay * 1000, title, message, message, 0, 0, 1, iconname, "notify_icon_small", 0x4444FF, (int)mode, mainActivityClassName);
            }

            // The ID is recorded only if the Java call did not throw; an exception skips both
            // recording and saving.
            storedNotifications.items.Add(newID);
            Save();

            if (App.verbose)
            {
                Debug.LogWarning("+ Local Notification: " + title + ",id:" + newID + "\nSheduled Time:" + midEpoch.ToString("yyyy/MM/dd HH:mm:ss"));
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Unable to send notification:" + title + ",id:" + newID + "\n" + e.ToString());
        }

    }

    /// <summary>
    /// Cancel all notifications.
    /// </summary>
    public static void CancelAllNotifications()
    {
        try
        {
            if (Init() == false)
            {
                return;
            }

            AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
            if (jc != null)
            {
                jc.CallStatic("CancelAll");
            }

            if ((storedNotifications != null) && (storedNotifications.items != null) && (storedNotifications.items.Count > 0))
            {
                for (int i = 0; i < storedNotifications.items.Count; i++)
                {
                    int notificationId = storedNotifications.items[i];

                    if (App.verbose)
                    {
                        Debug.Log(" - Notification ID: " + notificationId + "\n");
                    }

                    // Each stored ID is cancelled on its own as well, on top of the CancelAll call
                    // above.
                    AndroidJavaClass cancelClass = new AndroidJavaClass(fullClassName);
                    if (cancelClass != null)
                    {
                        cancelClass.CallStatic("CancelNotification", notificationId);
                    }
                }
            }

            // The list is reset and saved even when it was already empty.
            storedNotifications = new PendingNotifications();
            Save();
        }
        catch (System.Exception e)
        {
            // If a step before the reset throws, the stored IDs are kept, so a later call tries
            // them again.
            Debug.LogWarning("Error cancelling all local notification: " + e.ToString());
        }
    }
}
