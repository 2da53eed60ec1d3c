/*
 * Json.NET converter for Date and every subclass, writing the same text the DateExtensions codec
 * stores, so JSON and database hold one format.
 */
using System;
using Newtonsoft.Json;
using VELBELIO.Data.DB;

namespace TaldaTor.Shared
{
    /// <summary>Json.NET converter writing a Date as its encoded text (EncodeDate) and back.</summary>
    public class TaldaTorDateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Date).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string text = reader.Value as string;
            // A null or empty JSON string reads as a null Date; other text goes through
            // DecodeDate, which falls back to date parsing or free text.
            return string.IsNullOrEmpty(text) ? null : text.DecodeDate();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value writes an empty string, because EncodeDate gives null for null; that
            // string reads back as null.
            writer.WriteValue((value as Date).EncodeDate() ?? string.Empty);
        }
    }
}
