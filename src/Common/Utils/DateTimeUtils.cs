using System;

namespace Hotfix.Common.Utils
{
    /// <summary>
    /// Conversions between timestamps (seconds since 1970-01-01 UTC, as the server sends them) and
    /// DateTime.
    /// </summary>
    public static class DateTimeUtils
    {
        /// <summary>
        /// The moment as local time of this device.
        /// </summary>
        public static DateTime TimeStampToDateTime(this long timeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timeStamp).LocalDateTime;
        }

        /// <summary>
        /// The moment as UTC; callers add a zone offset to the stamp first to read a server's
        /// wall clock.
        /// </summary>
        public static DateTime TimeStampToDateTimeUtc(this long timeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timeStamp).UtcDateTime;
        }

        /// <summary>
        /// A DateTime of unspecified kind is taken as local time, e.g. the Date of a local time.
        /// </summary>
        public static long DateTimeToTimeStamp(this DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime();
            return new DateTimeOffset(utc).ToUnixTimeSeconds();
        }
    }
}
