/*
 * Turns a CLR value into a JsonObject tree by checking types in a fixed order. The order is null,
 * exact primitives, existing JsonObject, IList, IDictionary, classes and structs by public
 * properties, and enums. Lists, dictionary values and property values recurse through Convert. A
 * type that matches no branch throws.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using SolJSON.Types;
using System.Collections;

namespace SolJSON.Convert.JSHelper
{
    public class ObjectToJsonObject
    {
        public static JsonObject Convert(object obj)
        {
            if (obj == null)
            {
                return new JsonNull();
            }

            Type objType = obj.GetType();
            // Enums are excluded here so they skip the struct branch and reach the enum branch.
            bool isValueType = objType.IsValueType && !objType.IsEnum;
            // Only these exact types match. A boxed short or decimal, for example, goes on to the
            // later branches.
            if (objType == typeof(int))
            {
                JsonNumber number = new JsonNumber((int)obj);
                return number;
            }
            else if (objType == typeof(long))
            {
                JsonNumber number = new JsonNumber((long)obj);
                return number;
            }
            else if (objType == typeof(float))
            {
                JsonNumber number = new JsonNumber((float)obj);
                return number;
            }
            else if (objType == typeof(double))
            {
                JsonNumber number = new JsonNumber((double)obj);
                return number;
            }
            else if (objType == typeof(bool))
            {
                JsonBool @bool = new JsonBool((bool)obj);
                return @bool;
            }
            else if (objType == typeof(string))
            {
                JsonString @string = new JsonString((string)obj, false);
                return @string;
            }
            else if (typeof(JsonObject).IsAssignableFrom(objType))
            {
                // Already-built JSON nodes pass through unchanged, and this check runs before the
                // list and dictionary checks.
                return (JsonObject)obj;
            }
            else if (typeof(IList).IsAssignableFrom(objType))
            {
                // Arrays implement IList, so they become JsonArray too.
                var list = obj as IList;
                var jsonArray = new JsonArray();
                foreach (var i in list)
                {
                    jsonArray.Add(Convert(i));
                }

                return jsonArray;
            }
            else if (typeof(IDictionary).IsAssignableFrom(objType))
            {
                var dic = obj as IDictionary;
                var dicjson = new JsonDictonary();

                foreach (DictionaryEntry i in dic)
                {
                    // Keys become their ToString text, so an int key 5 becomes "5".
                    var key = i.Key.ToString();
                    var value = Convert(i.Value);
                    dicjson.Add(key, value);
                }

                return dicjson;
            }
            //struct could not use isclass
            else if (objType.IsClass ||isValueType)
            {

                var dic = new JsonDictonary();

                // Only public properties are read; fields are not written out.
                var properties = objType.GetProperties();
                foreach (var i in properties)
                {
                    // A struct's property of its own type (DateTime.Date, Vector3.normalized) would recurse without end.
                    if (isValueType && i.PropertyType == objType) continue;
                    dic.Add(i.Name, Convert(i.GetGetMethod().FastInvoke(obj)));
                }

                return dic;
            }
            else if (objType.IsEnum)
            {
                // The unboxing cast requires the enum's underlying type to be int, and the value
                // is written as its number, not its name.
                JsonNumber number = new JsonNumber((int)obj);
                return number;
            }
            else
            {
                throw new Exception("unhandle object type " + objType.Name);
            }
        }
    }
}
