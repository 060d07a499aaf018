// The project's own SolJSON parser (missing from the first commit, written from its callers).
using System;
using System.Globalization;
using System.Text;
using SolJSON.Types;

namespace SolJSON.Convert.JSHelper
{
    /// <summary>
    /// Parses JSON text (RFC 8259) into a JsonObject tree.
    /// </summary>
    public class JsonToJsonObject
    {
        private readonly string m_text;
        /// <summary>
        /// Index of the next unread character; each reader moves it past what it consumed, and Fail
        /// reports it.
        /// </summary>
        private int m_pos;

        private JsonToJsonObject(string text)
        {
            m_text = text;
        }

        /// <summary>
        /// Returns null for null, empty or malformed text: the callers test the mapped result
        /// against null ("a reply that fails to parse", UI_Feedback) rather than catching.
        /// </summary>
        public static JsonObject Convert(string json)
        {
            try
            {
                // Parse throws FormatException for null, empty or malformed text and for bad
                // escapes; all of these become null here.
                return Parse(json);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Like Convert, but malformed text throws a FormatException naming the position.
        /// </summary>
        public static JsonObject Parse(string json)
        {
            if (json == null)
            {
                throw new FormatException("JSON text is null");
            }
            JsonToJsonObject p = new JsonToJsonObject(json);
            JsonObject value = p.ReadValue();
            p.SkipSpace();
            // Only whitespace may follow the single top-level value, so "1 2" reads 1, skips to
            // position 2 and fails there.
            if (p.m_pos < json.Length)
            {
                p.Fail("end of text");
            }
            return value;
        }

        private void Fail(string expected)
        {
            // For example, a missing colon gives "JSON: expected ':' at position 5".
            throw new FormatException(string.Format("JSON: expected {0} at position {1}", expected, m_pos));
        }

        private void SkipSpace()
        {
            // Only the four JSON whitespace characters are skipped; any other space character
            // counts as content and fails the parse.
            while (m_pos < m_text.Length && (m_text[m_pos] == ' ' || m_text[m_pos] == '\t' || m_text[m_pos] == '\n' || m_text[m_pos] == '\r'))
            {
                m_pos++;
            }
        }

        private bool Next(char c)
        {
            // On a miss, the position stays after the skipped whitespace, and the caller either
            // tries another character or fails.
            SkipSpace();
            if (m_pos < m_text.Length && m_text[m_pos] == c)
            {
                m_pos++;
                return true;
            }
            return false;
        }

        private JsonObject ReadValue()
        {
            SkipSpace();
            if (m_pos >= m_text.Length)
            {
                Fail("a value");
            }
            char c = m_text[m_pos];
            if (c == '{')
            {
                m_pos++;
                JsonDictonary dic = new JsonDictonary();
                // An empty object needs no key; otherwise key-value pairs repeat while a comma
                // follows.
                if (Next('}')) return dic;
                do
                {
                    SkipSpace();
                    string key = ReadString();
                    if (!Next(':')) Fail("':'");
                    dic[key] = ReadValue();
                } while (Next(','));
                // A trailing comma, as in {"a":1,}, fails earlier, in ReadString, which finds '}'
                // where a quote must be.
                if (!Next('}')) Fail("',' or '}'");
                return dic;
            }
            if (c == '[')
            {
                m_pos++;
                JsonArray array = new JsonArray();
                // In [1,] the second ReadValue meets ']', falls through to ReadNumber, finds no
                // digits and fails with "a value".
                if (Next(']')) return array;
                do
                {
                    array.Add(ReadValue());
                } while (Next(','));
                if (!Next(']')) Fail("',' or ']'");
                return array;
            }
            if (c == '"') return new JsonString(ReadString(), false);
            // Word matches the literal only, so "[truex]" reads true and then fails at x,
            // expecting ',' or ']'.
            if (Word("true")) return new JsonBool(true);
            if (Word("false")) return new JsonBool(false);
            if (Word("null")) return new JsonNull();
            // Any other character must start a number; unknown characters fail there as "a value".
            return ReadNumber();
        }

        private bool Word(string word)
        {
            if (string.CompareOrdinal(m_text, m_pos, word, 0, word.Length) == 0)
            {
                m_pos += word.Length;
                return true;
            }
            return false;
        }

        private int Digits()
        {
            int start = m_pos;
            while (m_pos < m_text.Length && m_text[m_pos] >= '0' && m_text[m_pos] <= '9') m_pos++;
            return m_pos - start;
        }

        private JsonObject ReadNumber()
        {
            int start = m_pos;
            if (m_pos < m_text.Length && m_text[m_pos] == '-') m_pos++;
            int first = m_pos;
            int n = Digits();
            // A number needs an integer part with no leading zero: "0" and "-0.5" pass, but "01"
            // and ".5" fail. The position is reset to the number's start for the error message.
            if (n == 0 || (n > 1 && m_text[first] == '0')) { m_pos = start; Fail("a value"); }
            if (m_pos < m_text.Length && m_text[m_pos] == '.')
            {
                m_pos++;
                // A fraction needs at least one digit, so "1." fails; the exponent below has the
                // same rule, so "1e" fails.
                if (Digits() == 0) Fail("a digit");
            }
            if (m_pos < m_text.Length && (m_text[m_pos] == 'e' || m_text[m_pos] == 'E'))
            {
                m_pos++;
                if (m_pos < m_text.Length && (m_text[m_pos] == '+' || m_text[m_pos] == '-')) m_pos++;
                if (Digits() == 0) Fail("a digit");
            }
            // The number keeps its text as written, e.g. "-1.5e3", so JsonObjectToObject can parse
            // it for each target type.
            return new JsonNumber(m_text.Substring(start, m_pos - start));
        }

        private string ReadString()
        {
            if (m_pos >= m_text.Length || m_text[m_pos] != '"') Fail("'\"'");
            int start = ++m_pos;
            while (m_pos < m_text.Length && m_text[m_pos] != '"')
            {
                // A backslash also skips the character after it, so an escaped quote does not end
                // the string; decoding is left to Unescape.
                m_pos += m_text[m_pos] == '\\' ? 2 : 1;
            }
            if (m_pos >= m_text.Length) Fail("'\"'");
            // The inner text is cut first, then m_pos++ steps past the closing quote.
            return Unescape(m_text.Substring(start, m_pos++ - start));
        }

        /// <summary>
        /// Decodes the escapes of a JSON string's inner text (\" \\ \/ \b \f \n \r \t \uXXXX).
        /// </summary>
        public static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Raw characters below space, such as a literal newline, are rejected; inside a
                // string they must be escaped.
                if (c < ' ') throw new FormatException("JSON: control character in string");
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (++i >= s.Length) throw new FormatException("JSON: bad escape");
                switch (s[i])
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (i + 4 >= s.Length || !int.TryParse(s.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw new FormatException("JSON: bad \\u escape");
                        }
                        // Each escape gives one UTF-16 unit, so a surrogate pair arrives as two
                        // escapes appended in turn.
                        sb.Append((char)code);
                        // This skips the four hex digits, and the loop's i++ then moves past the
                        // last one.
                        i += 4;
                        break;
                    default:
                        throw new FormatException("JSON: bad escape");
                }
            }
            return sb.ToString();
        }
    }
}
