// Stand-in for the field rules of Unity's serializer, as JsonUtility applies them: which fields of
// which types are written and read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Kinds of value the serializer knows.</summary>
    internal enum SerialKind
    {
        None,
        Primitive,
        String,
        Enum,
        UnityObject,
        Composite,
        Array,
        List
    }

    /// <summary>
    /// Unity's serialization rules: public or [SerializeField] instance fields that are not static,
    /// const, readonly or [NonSerialized], of primitive, string, enum, UnityEngine.Object,
    /// [Serializable] class or struct, or a one-level array or List of those.
    /// </summary>
    internal static class JsonFieldRules
    {
        /// <summary>Nesting depth past which class fields are no longer followed (Unity's limit).</summary>
        public const int MaxDepth = 10;

        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        private static readonly Assembly standInAssembly = typeof(JsonFieldRules).Assembly;

        /// <summary>The kind of a field or element type, or None if Unity does not serialize it.</summary>
        public static SerialKind KindOf(Type type)
        {
            if (type.IsPrimitive)
            {
                return type == typeof(IntPtr) || type == typeof(UIntPtr) ? SerialKind.None : SerialKind.Primitive;
            }
            if (type == typeof(string))
            {
                return SerialKind.String;
            }
            if (type.IsEnum)
            {
                return SerialKind.Enum;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return SerialKind.UnityObject;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                return type.GetArrayRank() == 1 && IsElementType(element) ? SerialKind.Array : SerialKind.None;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElementType(type.GetGenericArguments()[0]) ? SerialKind.List : SerialKind.None;
            }
            return IsComposite(type) ? SerialKind.Composite : SerialKind.None;
        }

        /// <summary>The element type of an array or list kind.</summary>
        public static Type ElementType(Type type)
        {
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        }

        /// <summary>Serialized fields of a type, base classes first.</summary>
        public static FieldInfo[] FieldsOf(Type type)
        {
            return fieldCache.GetOrAdd(type, CollectFields);
        }

        /// <summary>
        /// A new instance as Unity's serializer makes one: through a parameterless constructor if
        /// the type has one, otherwise without running any constructor.
        /// </summary>
        public static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return ctor.Invoke(null);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>
        /// Gives the null string, array, list and class fields of a freshly made object empty
        /// values, as Unity's serializer never leaves them null.
        /// </summary>
        public static void FillNulls(object target, int depth)
        {
            foreach (FieldInfo field in FieldsOf(target.GetType()))
            {
                if (field.FieldType.IsValueType)
                {
                    if (!field.FieldType.IsPrimitive && KindOf(field.FieldType) == SerialKind.Composite && depth < MaxDepth)
                    {
                        object boxed = field.GetValue(target);
                        FillNulls(boxed, depth + 1);
                        field.SetValue(target, boxed);
                    }
                    continue;
                }
                if (field.GetValue(target) != null)
                {
                    continue;
                }
                object empty = EmptyValue(field.FieldType, depth + 1);
                if (empty != null)
                {
                    field.SetValue(target, empty);
                }
            }
        }

        /// <summary>An empty value of a reference type: "", an empty array or list, or a new instance.</summary>
        public static object EmptyValue(Type type, int depth)
        {
            switch (KindOf(type))
            {
                case SerialKind.String:
                    return string.Empty;
                case SerialKind.Array:
                    return Array.CreateInstance(type.GetElementType(), 0);
                case SerialKind.List:
                    return Activator.CreateInstance(type);
                case SerialKind.Composite:
                    if (depth > MaxDepth)
                    {
                        return null;
                    }
                    object instance = CreateInstance(type);
                    FillNulls(instance, depth);
                    return instance;
                default:
                    return null;
            }
        }

        private static bool IsElementType(Type type)
        {
            SerialKind kind = KindOf(type);
            return kind != SerialKind.None && kind != SerialKind.Array && kind != SerialKind.List;
        }

        private static bool IsComposite(Type type)
        {
            if (type.IsInterface || type.IsAbstract || type.IsPointer || type.IsByRef || type.ContainsGenericParameters)
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type == typeof(object))
            {
                return false;
            }
            // Framework types (Dictionary, HashSet, DateTime...) are not serialized by Unity.
            if (type.Assembly == typeof(object).Assembly || (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                return false;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                return true;
            }
            // The engine's own value types (vectors, colours...) are serialized by their fields.
            return type.IsValueType && type.Assembly == standInAssembly && type.Namespace == "UnityEngine";
        }

        private static FieldInfo[] CollectFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // The engine's own Object classes keep their state outside the serialized data.
                if (typeof(Object).IsAssignableFrom(t) && t.Assembly == standInAssembly)
                {
                    break;
                }
                chain.Add(t);
            }
            chain.Reverse();
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(field))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields.ToArray();
        }

        private static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return KindOf(field.FieldType) != SerialKind.None;
        }
    }
}
