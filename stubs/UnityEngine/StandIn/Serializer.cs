// Unity's serialization rules as the stand-in needs them: which fields are serialized, the never-null
// defaults a new component's serialized fields get, and the deep copy Instantiate makes of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Serializer
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 7;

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

        /// <summary>The serialized fields of a class: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
            {
                bool all = IsStandInType(t);
                foreach (FieldInfo field in t.GetFields(Declared))
                {
                    if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || field.IsInitOnly && !all || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (all || field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>A [Serializable] class of the game's (or a list/array) that Unity would never leave null.</summary>
        private static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static object NewInstance(Type t)
        {
            return t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Gives null serialized strings, arrays, lists and [Serializable] classes an empty value, as Unity's deserializer does.</summary>
        internal static void FillDefaults(object target)
        {
            FillDefaults(target, 0);
        }

        private static void FillDefaults(object target, int depth)
        {
            if (depth > MaxDepth || IsStandInType(target.GetType()))
            {
                return;
            }
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                Type t = field.FieldType;
                object value = field.GetValue(target);
                if (value != null)
                {
                    if (IsSerializableClass(t))
                    {
                        FillDefaults(value, depth + 1);
                    }
                    continue;
                }
                if (t == typeof(string))
                {
                    field.SetValue(target, "");
                }
                else if (t.IsArray && t.GetArrayRank() == 1)
                {
                    field.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (IsList(t))
                {
                    field.SetValue(target, Activator.CreateInstance(t));
                }
                else if (IsSerializableClass(t) && depth < MaxDepth)
                {
                    object created = NewInstance(t);
                    FillDefaults(created, depth + 1);
                    field.SetValue(target, created);
                }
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
            if (t.IsValueType || !(IsSerializableClass(t) || IsStandInType(t)) || value is Delegate)
            {
                return value;
            }
            object clone = NewInstance(t);
            foreach (FieldInfo field in SerializedFields(t))
            {
                field.SetValue(clone, Copy(field.GetValue(value), map, depth + 1));
            }
            return clone;
        }
    }
}
