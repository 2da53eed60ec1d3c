using System;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Reads a Guid from a boxed database value (Guid, text or 16 bytes); null, DBNull and empty text give Guid.Empty.
    /// </summary>
    public static class GuidUnboxing
    {
        public static Guid Convert(object value)
        {
            if (value == null || value is DBNull)
                return Guid.Empty;
            if (value is Guid g)
                return g;
            if (value is byte[] bytes)
                return new Guid(bytes);
            var s = value.ToString();
            return s.Length == 0 ? Guid.Empty : Guid.Parse(s);
        }
    }
}
