// Stand-in for UnityEngine.ScriptableObject: a data object that is not attached to a GameObject,
// made by CreateInstance, which sends it Awake and OnEnable as Unity does.
using System;

namespace UnityEngine
{
    /// <summary>Base class of data assets.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>
        /// Gives serialized string, array, list and class fields empty values before the
        /// subclass's initializers run, so those without one are never null, as in Unity.
        /// </summary>
        public ScriptableObject()
        {
            JsonFieldRules.FillNulls(this, 0);
        }

        /// <summary>A new instance of T, after its Awake and OnEnable.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>A new instance of the type, after its Awake and OnEnable; null for types that can't be made.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            return Create(type, null);
        }

        /// <summary>
        /// Makes an instance, lets the caller fill it (as an asset's data is loaded), then sends
        /// Awake and OnEnable.
        /// </summary>
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type) || type.ContainsGenericParameters)
            {
                return null;
            }
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            if (fill != null)
            {
                fill(instance);
            }
            StandIn.Messages.CallMethod(instance, "Awake");
            StandIn.Messages.CallMethod(instance, "OnEnable");
            return instance;
        }
    }
}
