/*
 * Turns a column-to-value dictionary into compact JSON text and back. ToToken writes each value as
 * a JSON primitive or as a one-key tagged object. FromToken reverses this by token type, so
 * integers come back as Int64, other numbers as double, and tagged objects as their original type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELBELIO.Data.DF.Utils
{
    /// <summary>
    /// Writes a row's values by column name as JSON text and reads them back with their types:
    /// integers come back as Int64, DateTime, byte[] and Guid values are tagged so they keep their type.
    /// </summary>
    public static class DataObjectDictionarySerializer
    {
        /// <summary>
        /// An object holding any of these keys is read back as that type, checked in this order,
        /// whatever other keys it has.
        /// </summary>
        private const string DateTag = "$date";
        private const string BytesTag = "$bytes";
        private const string GuidTag = "$guid";

        public static string SerializeDictionary(string tableName, IDictionary<string, object> dictionary)
        {
            var json = new JObject();
            if (dictionary != null)
            {
                foreach (var pair in dictionary)
                    json[pair.Key] = ToToken(pair.Value);
            }
            return json.ToString(Formatting.None);
        }

        /// <summary>
        /// Null or empty text gives an empty dictionary.
        /// </summary>
        public static IDictionary<string, object> DeserializeDictionary(string tableName, string text)
        {
            var result = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(text))
                return result;

            JObject json;
            // DateParseHandling.None keeps ISO-looking strings as strings, so only tagged objects
            // become DateTime values.
            using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                json = JObject.Load(reader);
            foreach (var property in json.Properties())
                result[property.Name] = FromToken(property.Value);
            return result;
        }

        private static JToken ToToken(object value)
        {
            if (value == null || value is DBNull)
                return JValue.CreateNull();
            // The "o" format and RoundtripKind when reading keep every tick and the DateTime Kind.
            if (value is DateTime dt)
                return new JObject { [DateTag] = dt.ToString("o", CultureInfo.InvariantCulture) };
            if (value is byte[] bytes)
                return new JObject { [BytesTag] = Convert.ToBase64String(bytes) };
            if (value is Guid g)
                return new JObject { [GuidTag] = g.ToString() };
            // Enums and the narrower integers come back as Int64, not their own type; decimal and
            // float come back as double.
            if (value is Enum)
                return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is string || value is bool || value is long || value is int || value is short || value is byte
                || value is double || value is float || value is decimal)
                return new JValue(value);
            return new JValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    var obj = (JObject)token;
                    if (obj[DateTag] != null)
                        return DateTime.Parse((string)obj[DateTag], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    if (obj[BytesTag] != null)
                        return Convert.FromBase64String((string)obj[BytesTag]);
                    if (obj[GuidTag] != null)
                        return Guid.Parse((string)obj[GuidTag]);
                    // An untagged object is returned as its compact JSON text rather than a nested
                    // dictionary.
                    return obj.ToString(Formatting.None);
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.String:
                    return token.Value<string>();
                default:
                    return token.ToString(Formatting.None);
            }
        }
    }
}
