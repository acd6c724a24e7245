// Unity's serialization rules as the stand-in needs them: which fields are serialized, the never-null
// defaults a new component's serialized fields get, and the deep copy Instantiate makes of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Serializer
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = JsonFieldRules.MaxDepth;

        private static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
        }

        /// <summary>True for types declared by the stand-in itself, whose whole state counts as serialized.</summary>
        private static bool IsStandInType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        /// <summary>The serialized fields of a class (Unity's rules); for the stand-in's own classes, all their fields.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            if (!IsStandInType(type))
            {
                return JsonFieldRules.FieldsOf(type);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Declared))
                {
                    if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>Gives null serialized strings, arrays, lists and [Serializable] classes an empty value, as Unity's deserializer does.</summary>
        internal static void FillDefaults(object target)
        {
            if (!IsStandInType(target.GetType()))
            {
                JsonFieldRules.FillNulls(target, 0);
            }
        }

        /// <summary>Copies the serialized fields of source into target, deeply, pointing references at their copies in map.</summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, Copy(field.GetValue(source), map, 0));
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object obj)
            {
                Object copy;
                return map.TryGetValue(obj, out copy) ? copy : obj;
            }
            Type t = value.GetType();
            if (depth > MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(Copy(item, map, depth + 1));
                }
                return copy;
            }
            if (value is IDictionary dictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[entry.Key] = Copy(entry.Value, map, depth + 1);
                }
                return copy;
            }
            if (t.IsValueType || !(JsonFieldRules.KindOf(t) == SerialKind.Composite || IsStandInType(t)) || value is Delegate)
            {
                return value;
            }
            object clone = JsonFieldRules.CreateInstance(t);
            foreach (FieldInfo field in SerializedFields(t))
            {
                field.SetValue(clone, Copy(field.GetValue(value), map, depth + 1));
            }
            return clone;
        }
    }
}
