using System;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Converts between DateTime and the Unix epoch seconds that SQLite stores for dates.
    /// </summary>
    public static class SQLiteDateTimeConverter
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Whole seconds since 1970-01-01; an Unspecified kind is read as UTC, a Local one is converted to UTC.
        /// </summary>
        public static long ToUnixEpochTime(DateTime value)
        {
            if (value.Kind == DateTimeKind.Local)
                value = value.ToUniversalTime();
            return (value.Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// The UTC DateTime of the given Unix epoch seconds.
        /// </summary>
        public static DateTime FromUnixEpochTime(long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }
    }
}
