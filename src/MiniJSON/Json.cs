using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrireTix.Fluvio.MiniJSON
{
	/// <summary>
	/// Reads and writes JSON as plain objects: objects as Dictionary&lt;string, object&gt;, arrays
	/// as List&lt;object&gt;, whole numbers as long, fractions as double, enums by name.
	/// </summary>
	public static class Json
	{
		private static readonly JsonSerializerOptions m_Options = new JsonSerializerOptions
		{
			Converters = { new JsonStringEnumConverter() }
		};

		/// <summary>
		/// Parses the text.
		/// </summary>
		public static object Deserialize(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return ToObject(document.RootElement);
			}
		}

		/// <summary>
		/// Writes the value as JSON; floats are written so that they read back exactly.
		/// </summary>
		public static string Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj, m_Options);
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dict[property.Name] = ToObject(property.Value);
					}
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
