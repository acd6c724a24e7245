// Stand-in for UnityEngine.JsonUtility: JSON of serialized fields under Unity's rules (see
// JsonFieldRules, JsonWriter and JsonReader).
using System;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Converts objects' serialized fields to and from JSON.</summary>
    public static class JsonUtility
    {
        /// <summary>Compact JSON of the object's serialized fields; "" for null.</summary>
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        /// <summary>JSON of the object's serialized fields, indented by four spaces if asked.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            return JsonWriter.Write(obj, prettyPrint);
        }

        /// <summary>A new T read from the JSON; default for empty text.</summary>
        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        /// <summary>A new object of the type read from the JSON; null for empty text.</summary>
        public static object FromJson(string json, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            using (JsonDocument document = JsonReader.Parse(json))
            {
                object target = JsonFieldRules.CreateInstance(type);
                return JsonReader.ReadInto(document.RootElement, target, true, 0);
            }
        }

        /// <summary>Reads the JSON into an existing object; fields whose keys are missing keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            using (JsonDocument document = JsonReader.Parse(json))
            {
                JsonReader.ReadInto(document.RootElement, objectToOverwrite, false, 0);
            }
        }
    }
}
