using Newtonsoft.Json;
using System;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Utils
{
	/// <summary>
	/// Класс для сериализации/десериализации <see cref="MyFamily.Shared.Date"/>.
	/// </summary>
	/// <seealso cref="Newtonsoft.Json.JsonConverter" />
	public class MyFamilyDateConverter : JsonConverter
	{
		/// <summary>
		/// Переопределить, если объектов этого типа можно преобразовывать в JSON.
		/// </summary>
		/// <param name="objectType">Тип объекта, если JSON.NET собирается попытаться его прочитать.</param>
		/// <returns></returns>
		/// <inheritdoc cref="Newtonsoft.Json.JsonConverter.CanConvert"/>
		public override bool CanConvert(Type objectType)
		{
			// Only the exact Date type matches, so derived types are not handled by this
			// converter.
			return objectType == typeof(MyFamily.Shared.Date);
		}

		/// <summary>
		/// Читает JSON, создавая объект указанного типа.
		/// </summary>
		///<param name="reader"> &gt; Чтобы прочитать из.</param>
		///<param name="objectType">Тип создаваемого объекта.</param>
		///<param name="existingValue"> Если установить, присоединиться к объекту.</param>
		///<param name="serializer"> Вызывающий сериализатор.</param>
		/// <returns>
		///<see cref="MyFamily.Shared.Date"/>.
		/// </returns>
		/// <inheritdoc cref="Newtonsoft.Json.JsonConverter.ReadJson"/>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// The token is read as a string; DecodeDate turns the text that EncodeDate produced
			// back into a Date.
			var jsonDate = (string)reader.Value;
			return jsonDate.DecodeDate();
		}
		
		/// <summary>
		/// Записывает предоставленный объект в виде JSON.
		/// </summary>
		/// <param name="writer">Записать в.</param>
		/// <param name="value">Object для записи.</param>
		/// <param name="serializer">Вызывающий сериализатор.</param>
		/// <inheritdoc cref="Newtonsoft.Json.JsonConverter.WriteJson"/>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Anything that is not a Date, null included, is written as an empty string instead of
			// failing.
			if (!(value is MyFamily.Shared.Date date))
			{
				writer.WriteValue(string.Empty);
				return;
			}
			
			writer.WriteValue(date.EncodeDate());
		}
	}
}
