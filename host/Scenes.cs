// The host's scene building: a scene rooted at one of the game's components, its serialized references
// given blank placeholder objects the way a scene would hold them; and the input line of a frame.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>
    /// Builds the scenes the host runs: a game component type is found by name, a named scene is
    /// opened, and the extras and then the root component each get a fresh GameObject. Each built
    /// component's empty serialized UnityEngine.Object references are given blank placeholders. A
    /// component-typed reference builds another component the same way, up to PlaceholderDepth
    /// levels below the root. Apply turns one line of input into a key press, a mouse position or a
    /// button press.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The root is built at depth 0, and its component references are built at depth 1. Those
        /// references' own component references are built at depth 2, and at depth 2 component
        /// references stay null.
        /// </summary>
        private const int PlaceholderDepth = 2;

        /// <summary>A component class of the game by its name or full name.</summary>
        public static Type FindComponentType(string name)
        {
            // Only the "Game" assembly is searched, and the first match in GetTypes order wins if
            // two namespaces share a short name.
            foreach (Type type in Assembly.Load("Game").GetTypes())
            {
                if ((type.FullName == name || type.Name == name) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>Opens a scene whose root holds the component, plus the extra components that exist.</summary>
        public static Component Open(Type type, string sceneName, string[] extras)
        {
            Player.OpenScene(sceneName);
            // Extras the game lacks are skipped. The others are built before the root, so they
            // exist when the root starts.
            foreach (string extra in extras)
            {
                Type extraType = FindComponentType(extra);
                if (extraType != null)
                {
                    Build(extraType, extra, 0);
                }
            }
            return Build(type, type.Name, 0);
        }

        private static Component Build(Type type, string name, int depth)
        {
            GameObject go = new GameObject(name);
            // The object stays inactive while its references are filled, so Unity runs the
            // component's Awake and OnEnable only once the placeholders are set.
            go.SetActive(false);
            // A type the object already carries is reused rather than added a second time.
            Component component = go.GetComponent(type) ?? go.AddComponent(type);
            FillReferences(component, depth);
            go.SetActive(true);
            return component;
        }

        /// <summary>Gives each empty serialized reference (for an engine component, each empty settable
        /// asset property, such as a clip or a sprite) a blank object of its type.</summary>
        private static void FillReferences(object target, int depth)
        {
            // Engine components are filled through their public settable asset properties, since
            // their fields are not reflected here. Component and GameObject properties are left
            // alone.
            if (target.GetType().Assembly == typeof(Component).Assembly)
            {
                foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    bool asset = property.CanWrite && property.GetIndexParameters().Length == 0 && typeof(UnityEngine.Object).IsAssignableFrom(property.PropertyType)
                        && !typeof(Component).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(GameObject);
                    if (asset && !(property.GetValue(target) as UnityEngine.Object))
                    {
                        property.SetValue(target, Placeholder(property.PropertyType, property.Name, depth));
                    }
                }
                return;
            }
            // DeclaredOnly on each base class reaches private serialized fields that inherited
            // lookups would not return.
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // This is Unity's field rule: the field is public or marked SerializeField,
                    // and it is not marked NonSerialized.
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (!serialized || field.IsDefined(typeof(NonSerializedAttribute), false) || !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType) || field.GetValue(target) as UnityEngine.Object)
                    {
                        continue;
                    }
                    object placeholder = Placeholder(field.FieldType, field.Name, depth);
                    // A null placeholder (abstract type, depth limit, no parameterless
                    // constructor) leaves the field empty.
                    if (placeholder != null)
                    {
                        field.SetValue(target, placeholder);
                    }
                }
            }
        }

        private static object Placeholder(Type type, string name, int depth)
        {
            if (type == typeof(GameObject))
            {
                return new GameObject(name);
            }
            // A Transform cannot be added as a component, so a new GameObject's transform is used
            // instead.
            if (type.IsAbstract || type == typeof(Transform))
            {
                return type == typeof(Transform) ? new GameObject(name).transform : null;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return depth < PlaceholderDepth ? Build(type, name, depth + 1) : null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return ScriptableObject.CreateInstance(type);
            }
            if (type.GetConstructor(Type.EmptyTypes) != null)
            {
                UnityEngine.Object blank = (UnityEngine.Object)Activator.CreateInstance(type);
                blank.name = name;
                return blank;
            }
            return null;
        }

        /// <summary>Applies one input line: a key, "mouse X Y", a button name, or nothing.</summary>
        public static void Apply(string line)
        {
            KeyCode key;
            if (line.Length == 0)
            {
                return;
            }
            // The parse is culture-invariant, so "mouse 1.5 2" works under any locale.
            if (line.StartsWith("mouse "))
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Mouse.Position = new Vector3(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture), 0f);
            }
            else if (Enum.TryParse(line, out key) && !int.TryParse(line, out _))
            {
                Keys.Press(key);
            }
            else
            {
                Buttons.Press(line);
            }
        }
    }
}
