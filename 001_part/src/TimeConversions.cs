/*
 * Converts between DateTime and whole-second offsets from one fixed UTC epoch, and between
 * DateTime and 100-nanosecond counts from another.
 */
using System;

internal static class TimeConversions {
    private static readonly DateTime UnixEpoch = new DateTime(0x7b2, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static readonly DateTime FileTimeEpoch = new DateTime(0x641, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static int ToUnixSeconds(DateTime dateTime) {
        // The int cast truncates fractional seconds toward zero.
        return (int) (dateTime - UnixEpoch).TotalSeconds;
    }

    public static DateTime FromUnixSeconds(int seconds) {
        return UnixEpoch.AddSeconds((double) seconds);
    }

    public static long ToFileTime(DateTime dateTime) {
        return (long) ((dateTime - FileTimeEpoch).TotalSeconds * 10000000.0);
    }

    public static DateTime FromFileTime(long fileTime) {
        // Integer division drops the sub-second remainder first, so 25,000,000 becomes 2 seconds
        // past the epoch.
        return FileTimeEpoch.AddSeconds((double) (fileTime / 10000000L));
    }
}
