/*
 * Lets Json.NET read and write Date values as encoded strings, using DecodeDate on the string
 * token when reading and EncodeDate when writing.
 */
using VELBELIO.Data.DB;
using TaldaTor.Shared;
using Newtonsoft.Json;
using System;

namespace VELBELIO.Data.NextDB.Utils
{
	public class MyFamilyDateConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
			=> objectType == typeof(Date);

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return ((string)reader.Value).DecodeDate();
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is Date dt)
			{
				writer.WriteValue(dt.EncodeDate());
			}
			else
			{
				// Any value that is not a Date, including null, is written as an empty string.
				writer.WriteValue("");
			}
		}
	}
}
