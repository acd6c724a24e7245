// Stand-in for the writing half of Unity's JsonUtility: turns an object's serialized fields into
// JSON text in Unity's layout.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Writes serialized fields as JSON. Enums are written as integers, UnityEngine.Object
    /// references as {"instanceID":N}, and null strings, lists and classes as empty values.
    /// </summary>
    internal sealed class JsonWriter
    {
        private readonly StringBuilder builder = new StringBuilder();
        private readonly bool pretty;

        public JsonWriter(bool pretty)
        {
            this.pretty = pretty;
        }

        /// <summary>The JSON of an object's serialized fields.</summary>
        public static string Write(object value, bool pretty)
        {
            JsonWriter writer = new JsonWriter(pretty);
            writer.WriteComposite(value, 0, 0);
            return writer.builder.ToString();
        }

        private void WriteComposite(object value, int depth, int indent)
        {
            FieldInfo[] fields = JsonFieldRules.FieldsOf(value.GetType());
            builder.Append('{');
            bool first = true;
            foreach (FieldInfo field in fields)
            {
                SerialKind kind = JsonFieldRules.KindOf(field.FieldType);
                if (kind == SerialKind.Composite && !field.FieldType.IsValueType && depth >= JsonFieldRules.MaxDepth)
                {
                    continue;
                }
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                NewLine(indent + 1);
                WriteString(field.Name);
                builder.Append(pretty ? ": " : ":");
                WriteValue(field.GetValue(value), field.FieldType, kind, depth, indent + 1);
            }
            if (!first)
            {
                NewLine(indent);
            }
            builder.Append('}');
        }

        private void WriteValue(object value, Type type, SerialKind kind, int depth, int indent)
        {
            switch (kind)
            {
                case SerialKind.Primitive:
                    WritePrimitive(value);
                    break;
                case SerialKind.String:
                    WriteString((string)value ?? string.Empty);
                    break;
                case SerialKind.Enum:
                    builder.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    break;
                case SerialKind.UnityObject:
                    Object obj = value as Object;
                    builder.Append('{');
                    NewLine(indent + 1);
                    WriteString("instanceID");
                    builder.Append(pretty ? ": " : ":");
                    builder.Append(((object)obj == null ? 0 : obj.GetInstanceID()).ToString(CultureInfo.InvariantCulture));
                    NewLine(indent);
                    builder.Append('}');
                    break;
                case SerialKind.Composite:
                    if (value == null)
                    {
                        value = JsonFieldRules.EmptyValue(type, depth + 1);
                    }
                    if (value == null)
                    {
                        builder.Append("{}");
                    }
                    else
                    {
                        WriteComposite(value, depth + 1, indent);
                    }
                    break;
                case SerialKind.Array:
                case SerialKind.List:
                    WriteSequence((IList)value, JsonFieldRules.ElementType(type), depth, indent);
                    break;
            }
        }

        private void WriteSequence(IList items, Type elementType, int depth, int indent)
        {
            builder.Append('[');
            if (items == null || items.Count == 0)
            {
                builder.Append(']');
                return;
            }
            SerialKind kind = JsonFieldRules.KindOf(elementType);
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                NewLine(indent + 1);
                WriteValue(items[i], elementType, kind, depth, indent + 1);
            }
            NewLine(indent);
            builder.Append(']');
        }

        private void WritePrimitive(object value)
        {
            switch (value)
            {
                case bool b:
                    builder.Append(b ? "true" : "false");
                    break;
                case float f:
                    WriteReal(f.ToString("R", CultureInfo.InvariantCulture), float.IsFinite(f));
                    break;
                case double d:
                    WriteReal(d.ToString("R", CultureInfo.InvariantCulture), double.IsFinite(d));
                    break;
                case char c:
                    builder.Append(((int)c).ToString(CultureInfo.InvariantCulture));
                    break;
                default:
                    builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        private void WriteReal(string text, bool finite)
        {
            if (!finite)
            {
                // JSON has no literal for these; they are written as strings and read back as such.
                WriteString(text);
                return;
            }
            builder.Append(text);
            if (text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
            {
                builder.Append(".0");
            }
        }

        private void WriteString(string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        private void NewLine(int indent)
        {
            if (!pretty)
            {
                return;
            }
            builder.Append('\n');
            builder.Append(' ', indent * 4);
        }
    }
}
