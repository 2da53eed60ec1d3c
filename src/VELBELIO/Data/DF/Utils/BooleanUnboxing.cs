using System;
using System.Globalization;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Reads booleans from boxed database values: bool, any number (non-zero is true) or text
    /// ("True"/"False" or a number). Null and DBNull give false, or null for ToNBool.
    /// </summary>
    public static class BooleanUnboxing
    {
        public static bool ToBool(this object value)
        {
            return ToNBool(value) ?? false;
        }

        public static bool? ToNBool(this object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is bool b)
                return b;
            if (value is string s)
            {
                if (s.Length == 0)
                    return null;
                bool parsed;
                if (bool.TryParse(s, out parsed))
                    return parsed;
                return long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture) != 0;
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
        }
    }
}
