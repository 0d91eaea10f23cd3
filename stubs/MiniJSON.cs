// Stand-in for MiniJSON: Json.Serialize / Json.Deserialize with MiniJSON's value types
// (Dictionary<string, object>, List<object>, string, long, double, bool, null), handing the
// parsing and writing on to System.Text.Json. Bad JSON deserializes to null, as in MiniJSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                // JsonDocument allows 64 levels of nesting by default, so deeper JSON, which
                // MiniJSON parses, throws and gives null here.
                using (var document = JsonDocument.Parse(json))
                {
                    return ToObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var table = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject()) table[property.Name] = ToObject(property.Value);
                    return table;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.TryGetInt64(out long integer) ? (object)integer : element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null: writer.WriteNullValue(); break;
                case string text: writer.WriteStringValue(text); break;
                case bool flag: writer.WriteBooleanValue(flag); break;
                case IDictionary table:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in table)
                    {
                        writer.WritePropertyName(entry.Key.ToString());
                        Write(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IList list:
                    writer.WriteStartArray();
                    foreach (var item in list) Write(writer, item);
                    writer.WriteEndArray();
                    break;
                case char character: writer.WriteStringValue(character.ToString()); break;
                // Utf8JsonWriter throws ArgumentException for NaN or infinity, where MiniJSON
                // writes the value's text.
                case float single: writer.WriteNumberValue(single); break;
                case double real: writer.WriteNumberValue(real); break;
                case decimal number: writer.WriteNumberValue(number); break;
                case Enum _: writer.WriteStringValue(value.ToString()); break;
                // A ulong above long.MaxValue throws OverflowException here, and a DateTime throws
                // InvalidCastException; MiniJSON writes these.
                case IConvertible convertible: writer.WriteNumberValue(convertible.ToInt64(CultureInfo.InvariantCulture)); break;
                default: writer.WriteStringValue(value.ToString()); break;
            }
        }
    }
}
