// Stand-in for MiniJSON (the public-domain one-file JSON reader/writer, namespace MiniJSON): Json.Deserialize and
// Json.Serialize, handed on to System.Text.Json. Deserialize gives Dictionary<string,object>, List<object>, long (whole
// numbers), double (other numbers), string, bool and null; null for null or malformed text, never throws.
// Serialize writes dictionaries, lists/arrays, strings, bools, numbers (invariant culture, floats round-trip) and null;
// anything else (enums, chars...) as its ToString() string, as MiniJSON does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		public static object Deserialize(string json) {
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) {
					return FromElement(doc.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object FromElement(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) {
					dict[p.Name] = FromElement(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray()) {
					list.Add(FromElement(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l)) {
					return l;
				}
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		public static string Serialize(object obj) {
			using (MemoryStream ms = new MemoryStream()) {
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
					Write(w, obj);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value) {
			if (value == null) {
				w.WriteNullValue();
			} else if (value is string) {
				w.WriteStringValue((string)value);
			} else if (value is bool) {
				w.WriteBooleanValue((bool)value);
			} else if (value is IDictionary) {
				w.WriteStartObject();
				foreach (DictionaryEntry de in (IDictionary)value) {
					w.WritePropertyName(de.Key.ToString());
					Write(w, de.Value);
				}
				w.WriteEndObject();
			} else if (value is IDictionary<string, object>) {
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> kv in (IDictionary<string, object>)value) {
					w.WritePropertyName(kv.Key);
					Write(w, kv.Value);
				}
				w.WriteEndObject();
			} else if (value is IEnumerable) {
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value) {
					Write(w, item);
				}
				w.WriteEndArray();
			} else if (value is int || value is long || value is short || value is byte || value is sbyte || value is uint || value is ushort || value is ulong) {
				w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			} else if (value is float || value is double || value is decimal) {
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(d) || double.IsInfinity(d)) {
					// NaN and infinities are written as 0 here, while MiniJSON formats them with
					// ToString("R") and so puts NaN or Infinity text into the output.
					w.WriteNumberValue(0);
				} else if (value is float) {
					w.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture));
				} else {
					w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture));
				}
			} else {
				w.WriteStringValue(value.ToString());
			}
		}
	}
}
