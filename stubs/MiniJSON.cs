// Stand-in for the MiniJSON library (namespace MiniJSON, static class Json) used by
// src/Datacenter.cs and src/StartScene.cs. Written from what those callers use: Deserialize
// turns JSON text into plain objects, Serialize turns those objects back into JSON text.
// Parsing is handed on to System.Text.Json (JsonDocument).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Parses JSON text. Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
        /// integers that fit a long become long, other numbers double, then string, bool and null.
        /// Returns null for null, empty or whitespace-only text and for text that is not valid JSON
        /// (callers test the result of an "as Dictionary" cast for null). A leading byte order
        /// mark is ignored. When a key repeats inside one object, the last value wins.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            json = json.TrimStart('\uFEFF');
            if (json.Trim().Length == 0)
            {
                return null;
            }
            try
            {
                var options = new JsonDocumentOptions { MaxDepth = 512 };
                using (JsonDocument doc = JsonDocument.Parse(json, options))
                {
                    return FromElement(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        static object FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                {
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        dict[p.Name] = FromElement(p.Value);
                    }
                    return dict;
                }
                case JsonValueKind.Array:
                {
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(FromElement(item));
                    }
                    return list;
                }
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                {
                    string raw = e.GetRawText();
                    bool integral = raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0;
                    long l;
                    if (integral && e.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return e.GetDouble();
                }
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes a value as compact JSON text. Handles null, string, char, bool, every built-in
        /// number type, IDictionary (keys written with ToString) and IList; any other value is
        /// written as the JSON string of its ToString() (enums therefore as their name).
        /// Non-ASCII text such as Chinese is written as is; quotes, backslashes and control
        /// characters are escaped. Non-finite floats (NaN, Infinity) are written as strings.
        /// </summary>
        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            WriteValue(sb, obj);
            return sb.ToString();
        }

        static void WriteValue(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
                return;
            }
            switch (value)
            {
                case string s:
                    WriteString(sb, s);
                    return;
                case char c:
                    WriteString(sb, c.ToString());
                    return;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    return;
                case sbyte or byte or short or ushort or int or uint or long or ulong:
                    sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    return;
                case float f:
                    if (float.IsNaN(f) || float.IsInfinity(f))
                        WriteString(sb, f.ToString(CultureInfo.InvariantCulture));
                    else
                        sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
                    return;
                case double d:
                    if (double.IsNaN(d) || double.IsInfinity(d))
                        WriteString(sb, d.ToString(CultureInfo.InvariantCulture));
                    else
                        sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                    return;
                case decimal m:
                    sb.Append(m.ToString(CultureInfo.InvariantCulture));
                    return;
                case IDictionary dict:
                {
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry entry in dict)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(sb, entry.Key.ToString());
                        sb.Append(':');
                        WriteValue(sb, entry.Value);
                    }
                    sb.Append('}');
                    return;
                }
                case IList list:
                {
                    sb.Append('[');
                    bool first = true;
                    foreach (object item in list)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteValue(sb, item);
                    }
                    sb.Append(']');
                    return;
                }
                default:
                    WriteString(sb, value.ToString());
                    return;
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
