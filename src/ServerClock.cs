/*
 * Keeps a static offset between the client clock and a server timestamp so that client times can
 * be shifted to server time. It also provides helpers that convert Unix-style seconds to and from
 * DateTime. Setting ServerTimeStamp is the only step that changes Delta.
 */
using System;

class ServerClock
{
    private static DateTime _ServerTimeStamp = DateTime.UtcNow;
    private static DateTime _ClientTimeStamp = DateTime.UtcNow;

    public static TimeSpan TimeOffset = TimeSpan.Zero;
    public static DateTime Now;

    // Timestamp received from the server.
    public static DateTime ServerTimeStamp
    {
        get
        {
            return _ServerTimeStamp;
        }
        set
        {
            _ServerTimeStamp = value;
            _ClientTimeStamp = DateTime.UtcNow;
            // Now becomes the server timestamp itself, since client time plus (server minus
            // client) equals server time, and nothing else in this class updates it.
            Now = ToServerTime(_ClientTimeStamp);
        }
    }

    // Client time at which the server timestamp was last set.
    public static DateTime ClientTimeStamp
    {
        get
        {
            return _ClientTimeStamp;
        }
    }

    // The difference between the client and the server.
    public static TimeSpan Delta
    {
        get
        {
            return ServerTimeStamp.Subtract(ClientTimeStamp);
        }
    }

    // Converts client time to server time.
    public static DateTime ToServerTime(DateTime clientTime)
    {
        return clientTime.Add(Delta);
    }

    public static DateTime ToDateTime(long serverTimeStamp)
    {
        // This counts seconds since the Unix epoch, and the result has an unspecified
        // DateTimeKind.
        return new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(serverTimeStamp);
    }

    public static TimeSpan ToTimeSpan(long seconds)
    {
        return new TimeSpan(seconds * TimeSpan.TicksPerSecond);

    }

    public static long ToTimestamp(DateTime serverTime)
    {
        DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        // The cast truncates toward zero, so 90.7 seconds after the epoch gives 90.
        return (long)(serverTime - unixEpoch).TotalSeconds;
    }

    public static DateTime Min(DateTime a, DateTime b)
    {
        // On equal ticks, Min and Max both return b, and DateTimeKind is not considered.
        return a.Ticks < b.Ticks ? a : b;
    }

    public static DateTime Max(DateTime a, DateTime b)
    {
        return a.Ticks > b.Ticks ? a : b;
    }

    public static TimeSpan Min(TimeSpan a, TimeSpan b)
    {
        return a.Ticks < b.Ticks ? a : b;
    }

    public static TimeSpan Max(TimeSpan a, TimeSpan b)
    {
        return a.Ticks > b.Ticks ? a : b;
    }
}
