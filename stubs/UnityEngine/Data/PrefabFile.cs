// Stand-in for the contents of a Unity prefab asset: Resources.Load of a prefab path gives a blank
// GameObject, unless a file "<path>.prefab.json" beside it under Resources describes what the prefab
// holds. That file is a tree of objects, each with the components (by class name) the game's code
// looks up on it and their serialized fields:
//   { "components": [ { "type": "DialogueBubble", "fields": { "text": "Body/Text", "respondToClicks": true } } ],
//     "children": [ { "name": "Body", "children": [ { "name": "Text", "components": [ { "type": "SequentialText" } ] } ] } ] }
// A child may give its local "position": { "x": 1, "y": 0 } (as a prefab's transform holds it).
// A string given to a field of an engine-object type (GameObject, Transform, a component) is the path
// of an object inside the prefab ("" is the root), and the field gets that object or its component of
// the field's type; every other field value is read with JsonUtility's rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    internal static class PrefabFile
    {
        /// <summary>The file that describes the prefab at a Resources path (relative to root).</summary>
        public static string PathFor(string root, string key)
        {
            return Path.Combine(root, key + ".prefab.json");
        }

        /// <summary>A prefab (in no scene) named after the path, holding what its file describes, if any.</summary>
        public static GameObject Build(string name, string file)
        {
            GameObject prefab = GameObject.CreatePrefab(name);
            if (!File.Exists(file))
            {
                return prefab;
            }
            JsonNode description = JsonNode.Parse(File.ReadAllText(file));
            List<KeyValuePair<Component, JsonObject>> pending = new List<KeyValuePair<Component, JsonObject>>();
            AddContents(prefab, description as JsonObject, pending);
            // Fields are set once the whole tree exists, so they may point at any object in it.
            foreach (KeyValuePair<Component, JsonObject> entry in pending)
            {
                SetFields(prefab, entry.Key, entry.Value);
            }
            return prefab;
        }

        private static void AddContents(GameObject target, JsonObject node, List<KeyValuePair<Component, JsonObject>> pending)
        {
            if (node == null)
            {
                return;
            }
            foreach (JsonNode entry in (node["components"] as JsonArray) ?? new JsonArray())
            {
                string typeName = (string)entry["type"];
                Type type = FindComponentType(typeName);
                if (type == null)
                {
                    throw new InvalidOperationException("Prefab '" + target.name + "' names an unknown component: " + typeName);
                }
                Component component = target.GetComponent(type) ?? target.AddComponent(type);
                JsonObject fields = entry["fields"] as JsonObject;
                if (fields != null)
                {
                    pending.Add(new KeyValuePair<Component, JsonObject>(component, fields));
                }
            }
            foreach (JsonNode child in (node["children"] as JsonArray) ?? new JsonArray())
            {
                GameObject childObject = GameObject.CreatePrefab((string)child["name"] ?? "GameObject");
                childObject.transform.SetParent(target.transform, false);
                if (child["position"] is JsonObject at)
                {
                    childObject.transform.localPosition = new Vector3((float?)at["x"] ?? 0f, (float?)at["y"] ?? 0f, (float?)at["z"] ?? 0f);
                }
                AddContents(childObject, child as JsonObject, pending);
            }
        }

        private static void SetFields(GameObject prefab, Component component, JsonObject fields)
        {
            JsonObject plain = new JsonObject();
            FieldInfo[] serialized = JsonFieldRules.FieldsOf(component.GetType());
            foreach (KeyValuePair<string, JsonNode> field in fields)
            {
                FieldInfo info = serialized.FirstOrDefault(f => f.Name == field.Key);
                bool isReference = info != null && typeof(Object).IsAssignableFrom(info.FieldType)
                    && field.Value is JsonValue value && value.GetValueKind() == JsonValueKind.String;
                if (isReference)
                {
                    info.SetValue(component, Resolve(prefab, (string)field.Value, info.FieldType));
                }
                else
                {
                    plain[field.Key] = field.Value == null ? null : field.Value.DeepClone();
                }
            }
            if (plain.Count > 0)
            {
                JsonUtility.FromJsonOverwrite(plain.ToJsonString(), component);
            }
        }

        /// <summary>The object at a path inside the prefab, as the field's type wants it.</summary>
        private static Object Resolve(GameObject prefab, string path, Type fieldType)
        {
            Transform found = path.Length == 0 ? prefab.transform : prefab.transform.Find(path);
            if (found == null)
            {
                throw new InvalidOperationException("Prefab '" + prefab.name + "' has no object at " + path);
            }
            if (fieldType == typeof(GameObject))
            {
                return found.gameObject;
            }
            return found.gameObject.GetComponent(fieldType);
        }

        private static Type FindComponentType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    if ((t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
