// Stand-in for MiniJSON (MiniJSON.Json): hands on to System.Text.Json. Objects come back as
// Dictionary<string,object>, arrays as List<object>, integers as long, other numbers as double; text that
// is not JSON gives null. Serialize writes dictionaries, lists, strings, numbers, bools and null.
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
                using (JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = Read(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement x in e.EnumerateArray()) list.Add(Read(x));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(stream)) Write(w, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case char c: w.WriteStringValue(c.ToString()); break;
                case IDictionary d:
                    w.WriteStartObject();
                    foreach (DictionaryEntry kv in d) { w.WritePropertyName(kv.Key.ToString()); Write(w, kv.Value); }
                    w.WriteEndObject();
                    break;
                // Any IEnumerable becomes an array here. MiniJSON treats only an IList as an array
                // and writes other objects as the string from ToString().
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object x in list) Write(w, x);
                    w.WriteEndArray();
                    break;
                case float f: WriteReal(w, f, f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double d: WriteReal(w, d, d.ToString("R", CultureInfo.InvariantCulture)); break;
                case decimal m: w.WriteNumberValue(m); break;
                case ulong u: w.WriteNumberValue(u); break;
                // Enums are written as their numbers here, whereas MiniJSON writes an enum as its
                // name in a string.
                case Enum _:
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); break;
                default: w.WriteStringValue(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
            }
        }

        /// <summary>JSON has no NaN or infinity: those are written as null.</summary>
        static void WriteReal(Utf8JsonWriter w, double value, string text)
        {
            if (double.IsFinite(value)) w.WriteRawValue(text);
            else w.WriteNullValue();
        }
    }
}
