/*
 * Thin entry point over the helper converters. Text is parsed to a JsonObject tree, trees or text
 * map to typed objects, and ToJSON serialises by building a tree from the object and calling its
 * ToString.
 */
using SolJSON.Convert.JSHelper;
using System;
using SolJSON.Types;

namespace SolJSON.Convert
{
    public class JsonConverter
    {
        public static JsonObject ToJsonObject(string json)
        {
            return JsonToJsonObject.Convert(json);
        }


        /// <summary>
        /// Overload choice is made at compile time: a string held in an object variable lands here
        /// and becomes a JsonString instead of being parsed.
        /// </summary>
        public static JsonObject ToJsonObject(object obj)
        {
            return ObjectToJsonObject.Convert(obj);
        }

        public static T ToObject<T>(string json)
        {
            JsonObject json_object = JsonToJsonObject.Convert(json);
            return JsonObjectToObject.Convert<T>(json_object);
        }

        public static object ToObject(System.Type type, string json)
        {
            JsonObject json_object = JsonToJsonObject.Convert(json);
            return JsonObjectToObject.Convert(type, json_object);
        }


        public static T ToObject<T>(JsonObject json_object)
        {
            return JsonObjectToObject.Convert<T>(json_object);
        }


        public static string ToJSON(object obj)
        {
            return ToJsonObject(obj).ToString();
        }
    }
}
