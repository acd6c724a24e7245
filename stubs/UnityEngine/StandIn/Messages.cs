// The stand-in's message dispatch: Unity's messages and SendMessage calls find a method by name on the
// behaviour's class or its base classes, whatever its access; a derived class's method hides its base's.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        /// <summary>The method of that name taking paramCount parameters, nearest the class first.</summary>
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + paramCount;
            MethodInfo found;
            if (cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(Declared))
                {
                    if (method.Name == name && method.GetParameters().Length == paramCount && !method.IsGenericMethodDefinition)
                    {
                        found = method;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            cache[key] = found;
            return found;
        }

        private static object Call(object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Calls a parameterless message on a behaviour if its class has it; returns what it returned.</summary>
        internal static object CallLifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo method = Find(mb.GetType(), name, 0);
            return method == null ? null : Call(mb, method, null);
        }

        /// <summary>Calls a parameterless method of any object by name (ScriptableObject's Awake and OnEnable).</summary>
        internal static object CallMethod(object target, string name)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return Call(target, method, null);
                }
            }
            return null;
        }

        /// <summary>Sends a message to every MonoBehaviour of the GameObject; answers whether one received it.</summary>
        internal static bool Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options, bool engineMessage)
        {
            bool received = false;
            if (go != null && !go.destroyed && (engineMessage || go.activeInHierarchy))
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed)
                    {
                        continue;
                    }
                    MethodInfo one = Find(mb.GetType(), name, 1);
                    MethodInfo none = Find(mb.GetType(), name, 0);
                    if (one != null && (hasArg || none == null) && Accepts(one, arg))
                    {
                        Call(mb, one, new[] { arg ?? DefaultOf(one.GetParameters()[0].ParameterType) });
                        received = true;
                    }
                    else if (none != null)
                    {
                        Call(mb, none, null);
                        received = true;
                    }
                }
            }
            ReportMissing(go, name, received, options);
            return received;
        }

        private static bool Accepts(MethodInfo method, object arg)
        {
            Type type = method.GetParameters()[0].ParameterType;
            return arg == null ? true : type.IsInstanceOfType(arg);
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        internal static void ReportMissing(GameObject go, string name, bool received, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver! (" + (go == null ? "null" : go.name) + ")");
            }
        }
    }
}
