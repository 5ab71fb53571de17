/*
 * Decoding walks a JsonDocument recursively; encoding checks each value's runtime type and appends
 * text to one StringBuilder, so the two directions share no code.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

/// <summary>
/// JSON text to and from the untyped form the game reads: Hashtable for objects, ArrayList for
/// arrays, string, bool, null, and numbers as int, else long, else double.
/// </summary>
public static class JSON
{
    /// <summary>
    /// Text that is not JSON throws a JsonException; ConfigController.LoadConfig relies on that to
    /// fall back to an empty table.
    /// </summary>
    public static object JsonDecode(string json)
    {
        // The document is disposed on return, so Decode copies every value out into plain objects
        // first.
        using (JsonDocument doc = JsonDocument.Parse(json))
        {
            return Decode(doc.RootElement);
        }
    }

    static object Decode(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    // A repeated key keeps its last value.
                    table[p.Name] = Decode(p.Value);
                }
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(Decode(item));
                }
                return list;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                int i;
                long l;
                // Tried in order: 5 decodes to int, 3000000000 to long, and 1.5 or 1e20 to double.
                if (e.TryGetInt32(out i))
                {
                    return i;
                }
                if (e.TryGetInt64(out l))
                {
                    return l;
                }
                return e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                // Null and any other kind decode to null.
                return null;
        }
    }

    public static string JsonEncode(object value)
    {
        StringBuilder sb = new StringBuilder();
        Encode(value, sb);
        return sb.ToString();
    }

    static void Encode(object value, StringBuilder sb)
    {
        if (value == null)
        {
            sb.Append("null");
        }
        else if (value is string || value is char || value is Enum)
        {
            // Enums go out as their name in quotes; strings and chars are escaped by the
            // serializer.
            sb.Append(JsonSerializer.Serialize(value.ToString()));
        }
        else if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
        }
        else if (value is IDictionary)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                Encode(entry.Key.ToString(), sb);
                sb.Append(':');
                Encode(entry.Value, sb);
            }
            sb.Append('}');
        }
        else if (value is IEnumerable)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in (IEnumerable)value)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                Encode(item, sb);
            }
            sb.Append(']');
        }
        else if (value is float)
        {
            // R keeps the value round-trippable, and the invariant culture keeps a dot as the
            // decimal separator.
            sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
        }
        else if (value is double)
        {
            sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
        }
        else
        {
            // Integers and every other type are written unquoted in their invariant string form.
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
