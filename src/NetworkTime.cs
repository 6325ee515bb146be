using System;
using UnityEngine;

/// <summary>
/// Server clock. SyncServerMS takes the server's time (ms since the Unix epoch) and the time
/// elapsed since then is measured with the local realtime clock. Timestamps given to the other
/// methods are server seconds.
/// </summary>
public class NetworkTime
{
    long serverMS;              // Server time at the last sync (ms)
    float syncRealtime;         // Time.realtimeSinceStartup at the last sync
    bool synced;

    public NetworkTime()
    {
        serverMS = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        syncRealtime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Null, empty or unparsable values are ignored.
    /// </summary>
    public void SyncServerMS(string ms)
    {
        long value;
        if (string.IsNullOrEmpty(ms) || !long.TryParse(ms, out value))
        {
            return;
        }
        serverMS = value;
        syncRealtime = Time.realtimeSinceStartup;
        synced = true;
    }

    /// <summary>
    /// Milliseconds since the last sync.
    /// </summary>
    public long getElapsedMS()
    {
        return (long)((Time.realtimeSinceStartup - syncRealtime) * 1000f);
    }

    /// <summary>
    /// Current server time in ms.
    /// </summary>
    public long Now()
    {
        return serverMS + getElapsedMS();
    }

    /// <summary>
    /// Current server time in seconds.
    /// </summary>
    public long GetServerSyncInSeconds()
    {
        return Now() / 1000;
    }

    /// <summary>
    /// Seconds from now until the timestamp (negative once it has passed).
    /// </summary>
    public int SecondsTo(long ts)
    {
        return (int)(ts - GetServerSyncInSeconds());
    }

    /// <summary>
    /// Also gives the time left (never negative) as "HH:MM:SS", or "Nd HH:MM:SS" when showDays is
    /// set and a day or more is left.
    /// </summary>
    public long SecondsTo(long ts, ref string text, bool showDays = false)
    {
        long seconds = ts - GetServerSyncInSeconds();
        TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, seconds));
        if (showDays && span.Days > 0)
        {
            text = string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", span.Days, span.Hours, span.Minutes, span.Seconds);
        }
        else
        {
            text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }
        return seconds;
    }

    public long SecondsTo(long ts, out TimeSpan timeLeft)
    {
        long seconds = ts - GetServerSyncInSeconds();
        timeLeft = TimeSpan.FromSeconds(seconds);
        return seconds;
    }

    /// <summary>
    /// Seconds from the timestamp until now.
    /// </summary>
    public long SecondsElapsed(long ts)
    {
        return GetServerSyncInSeconds() - ts;
    }

    /// <summary>
    /// A duration as "HH:MM:SS", or "Nd HH:MM:SS" from one day on.
    /// </summary>
    public string SecondsToString(long seconds)
    {
        TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, seconds));
        if (span.Days > 0)
        {
            return string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", span.Days, span.Hours, span.Minutes, span.Seconds);
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", span.Hours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// Time since the timestamp in its largest unit: "3d", "5h", "12m" or "40s".
    /// </summary>
    public string SecondsElapsedToString(long ts)
    {
        long seconds = Math.Max(0, SecondsElapsed(ts));
        if (seconds >= 86400) { return (seconds / 86400) + "d"; }
        if (seconds >= 3600) { return (seconds / 3600) + "h"; }
        if (seconds >= 60) { return (seconds / 60) + "m"; }
        return seconds + "s";
    }

    /// <summary>
    /// A server time in ms as a UTC date and time.
    /// </summary>
    public string TimestampToString(long ms)
    {
        DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms);
        return date.ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
    }

    public string Log()
    {
        return string.Format("Synced: {0}\nServer MS at sync: {1}\nElapsed MS: {2}\nNow: {3}", synced, serverMS, getElapsedMS(), TimestampToString(Now()));
    }
}
