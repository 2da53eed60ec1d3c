using System;
using System.Globalization;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Reads integers from boxed database values (Int32, Int64, other numbers, bool, numeric text).
    /// Null and DBNull give 0, or null for the nullable forms; a DateTime gives its Unix epoch seconds.
    /// </summary>
    public static class IntegralUnboxing
    {
        public static int ToInt32(this object value)
        {
            return ToNInt32(value) ?? 0;
        }

        public static int? ToNInt32(this object value)
        {
            long? result = ToNInt64(value);
            return result.HasValue ? (int?)unchecked((int)result.Value) : null;
        }

        public static long ToInt64(this object value)
        {
            return ToNInt64(value) ?? 0;
        }

        public static long? ToNInt64(this object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is long l)
                return l;
            if (value is int i)
                return i;
            if (value is bool b)
                return b ? 1 : 0;
            if (value is DateTime dt)
                return SQLiteDateTimeConverter.ToUnixEpochTime(dt);
            if (value is string s)
            {
                if (s.Length == 0)
                    return null;
                return long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value read from the database as int?; null and DBNull give null.
        /// </summary>
        public static int? FromDbToNInt32(this object value)
        {
            return ToNInt32(value);
        }

        /// <summary>
        /// A value read from the database as long?; null and DBNull give null.
        /// </summary>
        public static long? FromDbToNInt64(this object value)
        {
            return ToNInt64(value);
        }
    }
}
