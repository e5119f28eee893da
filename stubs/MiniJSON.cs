// Stand-in for the MiniJSON library: objects decode to Hashtable, arrays to ArrayList, numbers to double,
// plus string, bool and null; the parsing and writing are handed to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
    // Returns null when the text is not JSON.
    public static object JsonDecode(string json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
                return ToObject(doc.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static object ToObject(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = ToObject(p.Value);
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    public static string JsonEncode(object json)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                Write(writer, json);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private static void Write(Utf8JsonWriter w, object value)
    {
        switch (value)
        {
            case null: w.WriteNullValue(); break;
            case string s: w.WriteStringValue(s); break;
            case bool b: w.WriteBooleanValue(b); break;
            case char c: w.WriteStringValue(c.ToString()); break;
            case Enum en: w.WriteStringValue(en.ToString()); break;
            case IDictionary dict:
                w.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
                break;
            case IEnumerable items:
                w.WriteStartArray();
                foreach (object item in items) Write(w, item);
                w.WriteEndArray();
                break;
            default: w.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
        }
    }
}
