// The project's own SolJSON mapper (missing from the first commit, written from its callers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SolJSON.Types;

namespace SolJSON.Convert.JSHelper
{
    /// <summary>
    /// Maps a JsonObject tree onto a type: public properties and fields by exact key, lists,
    /// arrays, string dictionaries, numbers of every width, strings, bools and nulls. Unknown keys
    /// are ignored and missing keys leave the member's default. The server is loose, so a number
    /// read into a string gives its text and a numeric string read into a number is parsed.
    /// </summary>
    public class JsonObjectToObject
    {
        public static T Convert<T>(JsonObject json)
        {
            object o = Convert(typeof(T), json);
            // Value types already come back as an instance, so the null test matters only for
            // reference types.
            return o == null ? default(T) : (T)o;
        }

        public static object Convert(Type type, JsonObject json)
        {
            if (json == null || json is JsonNull)
            {
                // A JSON null gives a zeroed value for value types and null for everything else.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsAssignableFrom(json.GetType()))
            {
                // A target that is itself a JsonObject type, or object, gets the node unmapped, so
                // raw subtrees can be kept.
                return json;
            }
            Type inner = Nullable.GetUnderlyingType(type);
            if (inner != null)
            {
                // Nullable targets are mapped as their inner type; a JSON null was already handled
                // above.
                return Convert(inner, json);
            }
            // The scalar text is a string's decoded value or a number's or bool's ToString; arrays
            // and objects give null here.
            string text = json is JsonString ? ((JsonString)json).Value
                : json is JsonNumber || json is JsonBool ? json.ToString() : null;
            if (type == typeof(string))
            {
                // An array or object read into a string falls back to the node's ToString.
                return text ?? json.ToString();
            }
            if (type == typeof(bool))
            {
                // Only these three spellings are true; "false", "0", other text and null text all
                // give false.
                return text == "true" || text == "1" || text == "True";
            }
            if (type.IsEnum)
            {
                long n;
                // Numeric text sets the enum by value, e.g. "2"; other text is matched to a member
                // name, ignoring case.
                return long.TryParse(text, out n) ? Enum.ToObject(type, n) : Enum.Parse(type, text, true);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (text == "true" || text == "false")
                {
                    // For numeric targets, JSON true and false become 1 and 0.
                    text = text == "true" ? "1" : "0";
                }
                if (type == typeof(float) || type == typeof(double))
                {
                    double d;
                    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                    // Floating targets parse through double, and text that does not parse leaves
                    // 0.
                    return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                }
                decimal m;
                decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out m);
                // Integral targets parse through decimal, so "1e3" gives 1000. ChangeType then
                // narrows with rounding to even, so 2.5 gives 2 and 3.5 gives 4; a value outside
                // the type's range throws OverflowException.
                return System.Convert.ChangeType(m, type, CultureInfo.InvariantCulture);
            }
            JsonArray array = json as JsonArray;
            if (array != null)
            {
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(type.GetElementType(), array.Count);
                    for (int i = 0; i < array.Count; i++)
                    {
                        result.SetValue(Convert(type.GetElementType(), array[i]), i);
                    }
                    return result;
                }
                if (typeof(IList).IsAssignableFrom(type))
                {
                    IList list = (IList)Activator.CreateInstance(type);
                    // A non-generic list gets object elements, which the IsAssignableFrom step
                    // returns as raw nodes.
                    Type element = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                    foreach (JsonObject i in array)
                    {
                        list.Add(Convert(element, i));
                    }
                    return list;
                }
                // An array read into any type other than an array or a list gives null.
                return null;
            }
            JsonDictonary dic = json as JsonDictonary;
            if (dic == null)
            {
                // A scalar read into a class type gives null, and a struct type gets its default.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            // The target type needs a parameterless constructor that Activator can call.
            object obj = Activator.CreateInstance(type);
            if (obj is IDictionary)
            {
                // Keys stay strings. Values map to the dictionary's second generic argument, or
                // stay raw nodes for a non-generic dictionary.
                Type valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
                foreach (KeyValuePair<string, JsonObject> i in dic)
                {
                    ((IDictionary)obj)[i.Key] = Convert(valueType, i.Value);
                }
                return obj;
            }
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                JsonObject v = dic[p.Name];
                // Read-only and indexed properties are skipped, and a JSON null never overwrites a
                // value-type member, so that member keeps its default.
                if (v != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && !(v is JsonNull && p.PropertyType.IsValueType))
                {
                    p.SetValue(obj, Convert(p.PropertyType, v), null);
                }
            }
            // Fields are filled after properties, with the same null rule; readonly fields are
            // skipped.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                JsonObject v = dic[f.Name];
                if (v != null && !f.IsInitOnly && !(v is JsonNull && f.FieldType.IsValueType))
                {
                    f.SetValue(obj, Convert(f.FieldType, v));
                }
            }
            return obj;
        }
    }
}
