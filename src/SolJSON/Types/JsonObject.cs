// The project's own SolJSON value types (missing from the first commit, written from their callers).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SolJSON.Types
{
    /// <summary>
    /// A JSON value; ToString gives its JSON text.
    /// </summary>
    public abstract class JsonObject
    {
    }

    public class JsonNull : JsonObject
    {
        public override string ToString()
        {
            return "null";
        }
    }

    public class JsonBool : JsonObject
    {
        public bool Value;

        public JsonBool(bool value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value ? "true" : "false";
        }
    }

    /// <summary>
    /// Keeps the number as its JSON text, so no width or precision is lost before mapping.
    /// </summary>
    public class JsonNumber : JsonObject
    {
        /// <summary>
        /// Written out verbatim by ToString, so text given to the string constructor must already
        /// be a JSON number; nothing here parses or checks it.
        /// </summary>
        public string Text;

        public JsonNumber(string text)
        {
            Text = text;
        }

        /// <summary>
        /// The invariant culture keeps the text in JSON form whatever the thread's culture, so the
        /// sign is always a plain '-', e.g. -42 gives "-42".
        /// </summary>
        public JsonNumber(int value) : this(value.ToString(CultureInfo.InvariantCulture)) { }
        public JsonNumber(long value) : this(value.ToString(CultureInfo.InvariantCulture)) { }
        /// <summary>
        /// "R" gives text that parses back to the same value, e.g. 0.1f gives "0.1" rather than the
        /// digits of a widened double; the invariant culture keeps '.' as the decimal point where
        /// some cultures would write ','.
        /// </summary>
        public JsonNumber(float value) : this(value.ToString("R", CultureInfo.InvariantCulture)) { }
        public JsonNumber(double value) : this(value.ToString("R", CultureInfo.InvariantCulture)) { }

        public override string ToString()
        {
            return Text;
        }
    }

    public class JsonString : JsonObject
    {
        public string Value;

        /// <summary>
        /// escaped: the text is still in JSON escaped form (without quotes) and is unescaped here.
        /// </summary>
        public JsonString(string value, bool escaped)
        {
            // With escaped false the value is kept as given, null included, and ToString then
            // writes null instead of a quoted string.
            Value = escaped ? SolJSON.Convert.JSHelper.JsonToJsonObject.Unescape(value) : value;
        }

        /// <summary>
        /// s must not be null, since the foreach would throw; ToString guards this itself. Every
        /// char at or above space, non-ASCII included, is copied unescaped; only the quote, the
        /// backslash and control chars change.
        /// </summary>
        public static string Quote(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        public override string ToString()
        {
            return Value == null ? "null" : Quote(Value);
        }
    }

    public class JsonArray : JsonObject, IEnumerable<JsonObject>
    {
        /// <summary>
        /// Items keep the order they were added in; duplicates and null entries are stored as
        /// given.
        /// </summary>
        private readonly List<JsonObject> m_items = new List<JsonObject>();

        public int Count { get { return m_items.Count; } }

        /// <summary>
        /// An index outside 0..Count-1 throws from the list; items can only be appended, through
        /// Add.
        /// </summary>
        public JsonObject this[int index] { get { return m_items[index]; } }

        public void Add(JsonObject value)
        {
            m_items.Add(value);
        }

        public IEnumerator<JsonObject> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public override string ToString()
        {
            // Items are joined with commas and no spaces, each by its own ToString, so nested
            // arrays and objects write themselves recursively, e.g. [1,"a",[true]].
            return "[" + string.Join(",", m_items) + "]";
        }
    }

    /// <summary>
    /// A JSON object; keys keep their order, and a repeated key keeps the last value.
    /// </summary>
    public class JsonDictonary : JsonObject, IEnumerable<KeyValuePair<string, JsonObject>>
    {
        /// <summary>
        /// One value per key, with keys compared case-sensitively by the default string comparer.
        /// </summary>
        private readonly Dictionary<string, JsonObject> m_items = new Dictionary<string, JsonObject>();

        public int Count { get { return m_items.Count; } }

        /// <summary>
        /// Null for a key that is not there.
        /// </summary>
        public JsonObject this[string key]
        {
            // A key stored with a null value reads the same as a missing one, so ContainsKey is
            // the way to tell them apart; a null key throws from TryGetValue.
            get { JsonObject v; return m_items.TryGetValue(key, out v) ? v : null; }
            set { m_items[key] = value; }
        }

        public void Add(string key, JsonObject value)
        {
            // Assigns through the dictionary's indexer, so a repeated key replaces the earlier
            // value instead of throwing as Dictionary.Add would.
            m_items[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return m_items.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, JsonObject>> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (KeyValuePair<string, JsonObject> i in m_items)
            {
                // The builder holds only "{" before the first entry, so each later entry gets a
                // leading comma, e.g. {"a":1,"b":null}.
                if (sb.Length > 1) sb.Append(',');
                // Keys go through Quote, and a null value is written as null rather than calling
                // ToString on it.
                sb.Append(JsonString.Quote(i.Key)).Append(':').Append(i.Value == null ? "null" : i.Value.ToString());
            }
            return sb.Append('}').ToString();
        }
    }
}
