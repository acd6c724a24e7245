// Stand-in for the reading half of Unity's JsonUtility: fills an object's serialized fields from
// JSON text.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Reads JSON into serialized fields. Keys that are missing leave their fields as they are,
    /// unknown keys and values of the wrong shape are skipped, and objects made here get empty
    /// values in place of null strings, lists and classes.
    /// </summary>
    internal static class JsonReader
    {
        private static readonly JsonDocumentOptions options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
            MaxDepth = 256
        };

        /// <summary>Parses the text; an ArgumentException for bad JSON or a top level that is not an object.</summary>
        public static JsonDocument Parse(string json)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                document.Dispose();
                throw new ArgumentException("JSON parse error: the top level is not an object.");
            }
            return document;
        }

        /// <summary>Reads an object's fields from a JSON object; returns the target (a new box for structs).</summary>
        public static object ReadInto(JsonElement element, object target, bool fresh, int depth)
        {
            foreach (FieldInfo field in JsonFieldRules.FieldsOf(target.GetType()))
            {
                JsonElement value;
                if (!element.TryGetProperty(field.Name, out value))
                {
                    continue;
                }
                SerialKind kind = JsonFieldRules.KindOf(field.FieldType);
                object result;
                if (TryRead(value, field.FieldType, kind, field.GetValue(target), depth, out result))
                {
                    field.SetValue(target, result);
                }
            }
            if (fresh)
            {
                JsonFieldRules.FillNulls(target, depth);
            }
            return target;
        }

        private static bool TryRead(JsonElement value, Type type, SerialKind kind, object current, int depth, out object result)
        {
            result = null;
            switch (kind)
            {
                case SerialKind.Primitive:
                    return TryReadPrimitive(value, type, out result);
                case SerialKind.String:
                    if (value.ValueKind == System.Text.Json.JsonValueKind.String)
                    {
                        result = value.GetString();
                        return true;
                    }
                    if (value.ValueKind == System.Text.Json.JsonValueKind.Null)
                    {
                        result = string.Empty;
                        return true;
                    }
                    return false;
                case SerialKind.Enum:
                    object number;
                    if (TryReadPrimitive(value, Enum.GetUnderlyingType(type), out number))
                    {
                        result = Enum.ToObject(type, number);
                        return true;
                    }
                    return false;
                case SerialKind.UnityObject:
                    // A path string names an asset under Resources (data assets kept as JSON refer
                    // to one another this way); instance ids of a past run mean nothing here.
                    if (value.ValueKind == System.Text.Json.JsonValueKind.String)
                    {
                        result = Resources.Load(value.GetString(), type);
                        return true;
                    }
                    return false;
                case SerialKind.Composite:
                    if (value.ValueKind != System.Text.Json.JsonValueKind.Object)
                    {
                        return false;
                    }
                    if (!type.IsValueType && depth >= JsonFieldRules.MaxDepth)
                    {
                        return false;
                    }
                    bool fresh = current == null;
                    object target = fresh ? JsonFieldRules.CreateInstance(type) : current;
                    result = ReadInto(value, target, fresh, depth + 1);
                    return true;
                case SerialKind.Array:
                case SerialKind.List:
                    if (value.ValueKind != System.Text.Json.JsonValueKind.Array)
                    {
                        return false;
                    }
                    result = ReadSequence(value, type, kind, depth);
                    return true;
                default:
                    return false;
            }
        }

        private static object ReadSequence(JsonElement value, Type type, SerialKind kind, int depth)
        {
            Type elementType = JsonFieldRules.ElementType(type);
            SerialKind elementKind = JsonFieldRules.KindOf(elementType);
            IList items = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(elementType));
            foreach (JsonElement item in value.EnumerateArray())
            {
                object element;
                if (!TryRead(item, elementType, elementKind, null, depth, out element) || element == null)
                {
                    element = elementType.IsValueType ? Activator.CreateInstance(elementType) : JsonFieldRules.EmptyValue(elementType, depth + 1);
                }
                items.Add(element);
            }
            if (kind == SerialKind.List)
            {
                return items;
            }
            Array array = Array.CreateInstance(elementType, items.Count);
            items.CopyTo(array, 0);
            return array;
        }

        private static bool TryReadPrimitive(JsonElement value, Type type, out object result)
        {
            result = null;
            if (type == typeof(bool))
            {
                if (value.ValueKind == System.Text.Json.JsonValueKind.True || value.ValueKind == System.Text.Json.JsonValueKind.False)
                {
                    result = value.GetBoolean();
                    return true;
                }
                if (value.ValueKind == System.Text.Json.JsonValueKind.Number)
                {
                    result = value.GetDouble() != 0;
                    return true;
                }
                return false;
            }
            double real;
            if (value.ValueKind == System.Text.Json.JsonValueKind.Number)
            {
                real = value.GetDouble();
            }
            else if (value.ValueKind == System.Text.Json.JsonValueKind.String
                && double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                // Non-finite floats are written as strings.
            }
            else
            {
                return false;
            }
            try
            {
                if (type == typeof(float))
                {
                    result = (float)real;
                }
                else if (type == typeof(double))
                {
                    result = real;
                }
                else if (type == typeof(long) && value.ValueKind == System.Text.Json.JsonValueKind.Number && value.TryGetInt64(out long l))
                {
                    result = l;
                }
                else if (type == typeof(ulong) && value.ValueKind == System.Text.Json.JsonValueKind.Number && value.TryGetUInt64(out ulong u))
                {
                    result = u;
                }
                else if (type == typeof(char))
                {
                    result = (char)(int)real;
                }
                else
                {
                    result = Convert.ChangeType(Math.Truncate(real), type, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
