/*
 * Maps record values to what SQLite stores and back. SqlType picks the declared storage class and
 * DefaultFor the value for NOT NULL columns. ToDb turns a CLR value into a bindable value by its
 * runtime type, and FromDb turns a stored value back by column type. The readers below accept
 * either the native storage form or text, so a value written in another form still reads back.
 */
using System;
using System.Globalization;
using System.Text;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// Converts values between the CLR types the records use and the values stored in SQLite:
    /// integers, booleans and enums as INTEGER, dates as UTC text "yyyy-MM-dd HH:mm:ss.fffffff"
    /// (so text comparison orders them), GUIDs as text (16 bytes in BLOB columns), the rest as is.
    /// </summary>
    public static class SQLiteValues
    {
        /// <summary>
        /// Seven fraction digits keep every tick of a DateTime, so a value written and read back is
        /// unchanged.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>
        /// ToDateTime tries these in turn: the written form, a trimmed fraction, whole seconds, ISO
        /// text with a T and an optional offset, and a bare date.
        /// </summary>
        private static readonly string[] DateTimeFormats =
        {
            DateTimeFormat, "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd"
        };

        /// <summary>The SQLite type a column of the given type is declared with.</summary>
        public static string SqlType(ColumnType type)
        {
            // Only the integer-like types, Single and Blob get their own class; every other type,
            // DateTime and Guid included, is declared TEXT.
            switch (type)
            {
                case ColumnType.Int32:
                case ColumnType.Int64:
                case ColumnType.Boolean:
                case ColumnType.Byte:
                    return "INTEGER";
                case ColumnType.Single:
                    return "REAL";
                case ColumnType.Blob:
                    return "BLOB";
                default:
                    return "TEXT";
            }
        }

        /// <summary>The value a NOT NULL column takes instead of null.</summary>
        public static object DefaultFor(ColumnType type)
        {
            // Branches on storage class, so a TEXT column gets an empty string unless it is a
            // DateTime, which gets the current UTC time; an empty Guid column reads back as
            // Guid.Empty through ToGuid.
            switch (SqlType(type))
            {
                case "INTEGER":
                    return 0L;
                case "REAL":
                    return 0.0;
                case "BLOB":
                    return new byte[0];
            }
            return type == ColumnType.DateTime ? FormatDateTime(DateTime.UtcNow) : string.Empty;
        }

        /// <summary>The value to bind for a parameter of unknown column.</summary>
        public static object ToDb(object value)
        {
            return ToDb(value, null);
        }

        /// <summary>The value to bind for a column of the given type (null when not known).</summary>
        public static object ToDb(object value, ColumnType? type)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            // bool must be caught here as 1 or 0: its type code lies outside the integer range
            // tested below, so it would otherwise be written as the text True or False. A Guid is
            // 16 bytes only for a Blob column, else hyphenated text.
            switch (value)
            {
                case string s:
                    return s;
                case bool b:
                    return b ? 1L : 0L;
                case DateTime dt:
                    return FormatDateTime(dt);
                case DateTimeOffset dto:
                    return FormatDateTime(dto.UtcDateTime);
                case Guid g:
                    return type == ColumnType.Blob ? (object)g.ToByteArray() : g.ToString("D");
                case byte[] bytes:
                    return bytes;
                case float f:
                    return (double)f;
                case double d:
                    return d;
                case decimal m:
                    return (double)m;
                case char c:
                    return c.ToString();
                case TimeSpan ts:
                    return ts.Ticks;
                // Reinterprets the bits, so values above long.MaxValue come out negative:
                // ulong.MaxValue is stored as -1.
                case ulong ul:
                    return unchecked((long)ul);
                case System.Drawing.Bitmap bitmap:
                    return VELBELIO.Shared.ImageUtils.SaveThumbnail(bitmap);
            }
            // Convert.GetTypeCode gives an enum its underlying integer code, so enums and the
            // remaining integer types are stored as Int64; anything else becomes invariant-culture
            // text.
            if (value is Enum || value is IConvertible)
            {
                TypeCode code = Convert.GetTypeCode(value);
                if (code >= TypeCode.SByte && code <= TypeCode.UInt64)
                {
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                }
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The CLR value of a stored value for a column of the given type; null for NULL.</summary>
        public static object FromDb(object raw, ColumnType type)
        {
            if (raw == null || raw is DBNull)
            {
                return null;
            }
            // The narrowing casts are unchecked and keep the low bits: a stored 300 read as Byte
            // gives 44, and 4294967297 read as Int32 gives 1.
            switch (type)
            {
                case ColumnType.Int32:
                    return unchecked((int)ToInt64(raw));
                case ColumnType.Int64:
                    return ToInt64(raw);
                case ColumnType.Byte:
                    return unchecked((byte)ToInt64(raw));
                case ColumnType.Boolean:
                    return ToBoolean(raw);
                case ColumnType.Single:
                    return (float)Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                case ColumnType.DateTime:
                    return ToDateTime(raw);
                case ColumnType.Guid:
                    return ToGuid(raw);
                case ColumnType.Blob:
                    return raw as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(raw, CultureInfo.InvariantCulture));
                default:
                    if (raw is byte[] text)
                    {
                        return Encoding.UTF8.GetString(text);
                    }
                    // Round-trip format keeps every digit of a REAL read from a text column, so
                    // the text parses back to the same double.
                    if (raw is double dbl)
                    {
                        return dbl.ToString("R", CultureInfo.InvariantCulture);
                    }
                    return Convert.ToString(raw, CultureInfo.InvariantCulture);
            }
        }

        public static string FormatDateTime(DateTime value)
        {
            // Only Local values are converted; Utc and Unspecified values are written unchanged,
            // so an Unspecified time is taken to be UTC.
            if (value.Kind == DateTimeKind.Local)
            {
                value = value.ToUniversalTime();
            }
            return value.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static long ToInt64(object raw)
        {
            // Doubles are cast, truncating toward zero: 2.9 gives 2 and -2.9 gives -2. Text is
            // tried as an integer, then as a float, so "3.7" gives 3.
            switch (raw)
            {
                case long l:
                    return l;
                case int i:
                    return i;
                case double d:
                    return (long)d;
                case bool b:
                    return b ? 1 : 0;
                case string s:
                    long parsed;
                    if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                    {
                        return parsed;
                    }
                    return (long)double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return Convert.ToInt64(raw, CultureInfo.InvariantCulture);
        }

        private static bool ToBoolean(object raw)
        {
            string s = raw as string;
            bool parsed;
            // bool.TryParse ignores case, so "true" and "FALSE" both parse; other text goes
            // through ToInt64, where "0" is false and "2" is true.
            if (s != null && bool.TryParse(s, out parsed))
            {
                return parsed;
            }
            return ToInt64(raw) != 0;
        }

        private static DateTime ToDateTime(object raw)
        {
            // Integer storage is read as Unix epoch time. Both text parses treat text without an
            // offset as UTC and return a Utc-kind value.
            if (raw is long || raw is int)
            {
                return VELBELIO.Data.DF.Utils.SQLiteDateTimeConverter.FromUnixEpochTime(ToInt64(raw));
            }
            string s = Convert.ToString(raw, CultureInfo.InvariantCulture);
            const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            DateTime result;
            if (DateTime.TryParseExact(s, DateTimeFormats, CultureInfo.InvariantCulture, styles, out result))
            {
                return result;
            }
            return DateTime.Parse(s, CultureInfo.InvariantCulture, styles);
        }

        private static Guid ToGuid(object raw)
        {
            byte[] bytes = raw as byte[];
            if (bytes != null)
            {
                // Exactly 16 bytes are the binary layout ToDb writes for Blob columns; any other
                // byte array is read as the UTF-8 text of a GUID.
                return bytes.Length == 16 ? new Guid(bytes) : Guid.Parse(Encoding.UTF8.GetString(bytes));
            }
            string s = Convert.ToString(raw, CultureInfo.InvariantCulture);
            return s.Length == 0 ? Guid.Empty : Guid.Parse(s);
        }
    }
}
