// Stand-in for UnityEngine.Resources: assets by path from the Resources folder beside the running
// program. Files there load as TextAssets, or as ScriptableObjects filled from their JSON; prefabs
// as GameObjects built from a "<path>.prefab.json" if there is one (PrefabFile); other assets come
// back as blank placeholders named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets from "Resources/" next to the program. A path names a file without its
    /// extension (.json, .txt, .csv, .bytes, .xml or none). A ScriptableObject asset is kept as a
    /// JSON file of its fields; the optional key "m_Script" names its class, for loads that ask for
    /// a base type. Loaded assets are cached, so a path and type give the same object each time.
    /// </summary>
    public static class Resources
    {
        private static readonly string[] extensions = { ".json", ".txt", ".csv", ".bytes", ".xml", "" };

        private static readonly Dictionary<string, List<Object>> cache = new Dictionary<string, List<Object>>();

        static Resources()
        {
            StandIn.Player.Resetting += () => cache.Clear();
        }

        /// <summary>The asset at the path, whatever its type (a prefab placeholder if no file is there).</summary>
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>The asset of type T at the path, or null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>The asset of the type at the path, or null.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            if (key.Length == 0 || systemTypeInstance == null || !typeof(Object).IsAssignableFrom(systemTypeInstance))
            {
                return null;
            }
            List<Object> loaded;
            if (!cache.TryGetValue(key, out loaded))
            {
                loaded = new List<Object>();
                cache[key] = loaded;
            }
            loaded.RemoveAll(o => o == null);
            foreach (Object asset in loaded)
            {
                if (systemTypeInstance.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }
            Object created = Create(key, systemTypeInstance);
            if (created != null)
            {
                loaded.Add(created);
            }
            return created;
        }

        /// <summary>The assets of type T in the folder (and its subfolders) or file at the path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>All assets in the folder (and its subfolders) or file at the path.</summary>
        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        private static Object[] LoadAll(string path, Type type)
        {
            string key = Normalize(path);
            List<Object> found = new List<Object>();
            List<string> assetPaths = new List<string>();
            string folder = Path.Combine(Root, key);
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                    string extension = Path.GetExtension(relative);
                    if (extension.Length > 0 && extensions.Contains(extension.ToLowerInvariant()))
                    {
                        relative = relative.Substring(0, relative.Length - extension.Length);
                    }
                    if (!assetPaths.Contains(relative))
                    {
                        assetPaths.Add(relative);
                    }
                }
            }
            else if (FindFile(key) != null)
            {
                assetPaths.Add(key);
            }
            foreach (string assetPath in assetPaths)
            {
                Object asset = LoadFromFile(assetPath, type);
                if (asset != null)
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        /// <summary>A text or data asset backed by a file; placeholders are not made up for folders.</summary>
        private static Object LoadFromFile(string assetPath, Type type)
        {
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                return Load(assetPath, typeof(TextAsset));
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && ResolveDataType(FindFile(assetPath), type) != null)
            {
                return Load(assetPath, type);
            }
            return null;
        }

        /// <summary>The folder that Resources paths are relative to.</summary>
        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Trim().Replace('\\', '/').Trim('/');
        }

        /// <summary>The file for a Resources path, trying each known extension; null if none exists.</summary>
        private static string FindFile(string key)
        {
            foreach (string extension in extensions)
            {
                string file = Path.Combine(Root, key + extension);
                if (File.Exists(file))
                {
                    return file;
                }
            }
            return null;
        }

        private static Object Create(string key, Type type)
        {
            string name = key.Substring(key.LastIndexOf('/') + 1);
            string file = FindFile(key);
            if (type == typeof(TextAsset) || (file != null && type.IsAssignableFrom(typeof(TextAsset))))
            {
                return file == null ? null : new TextAsset(File.ReadAllBytes(file), name);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // A data asset with no file is not there: Unity answers null.
                return file == null ? null : CreateData(file, type, name);
            }
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                // A prefab, in no scene, as Unity keeps prefabs: blank, or holding what its
                // "<path>.prefab.json" describes (see PrefabFile).
                return PrefabFile.Build(name, PrefabFile.PathFor(Root, key));
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                return null;
            }
            Object placeholder = MakeBlank(type);
            placeholder.name = name;
            return placeholder;
        }

        /// <summary>A ScriptableObject asset: the JSON file's class (or the asked type), filled from the file.</summary>
        private static ScriptableObject CreateData(string file, Type type, string name)
        {
            Type concrete = ResolveDataType(file, type);
            if (concrete == null)
            {
                return null;
            }
            string json = ReadText(file);
            return ScriptableObject.Create(concrete, instance =>
            {
                instance.name = name;
                if (!string.IsNullOrWhiteSpace(json))
                {
                    JsonUtility.FromJsonOverwrite(json, instance);
                }
            });
        }

        /// <summary>
        /// The class to make for a data asset: the one its JSON names under "m_Script" if that
        /// fits the asked type, else the asked type if it can be made.
        /// </summary>
        private static Type ResolveDataType(string file, Type type)
        {
            string scriptName = ReadScriptName(file);
            if (scriptName != null)
            {
                Type named = FindType(scriptName);
                if (named != null && type.IsAssignableFrom(named) && !named.IsAbstract)
                {
                    return named;
                }
            }
            if (type.IsAbstract || type == typeof(ScriptableObject) || type.ContainsGenericParameters)
            {
                return null;
            }
            return type;
        }

        private static string ReadScriptName(string file)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(ReadText(file)))
                {
                    JsonElement script;
                    if (document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                        && document.RootElement.TryGetProperty("m_Script", out script)
                        && script.ValueKind == System.Text.Json.JsonValueKind.String)
                    {
                        return script.GetString();
                    }
                }
            }
            catch (JsonException)
            {
            }
            return null;
        }

        private static Type FindType(string name)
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
                    if ((t.FullName == name || t.Name == name) && typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        private static string ReadText(string file)
        {
            return File.ReadAllText(file);
        }

        /// <summary>A blank object of an asset type: through its parameterless constructor, or with only Object's.</summary>
        private static Object MakeBlank(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                return (Object)ctor.Invoke(null);
            }
            Object blank = (Object)RuntimeHelpers.GetUninitializedObject(type);
            typeof(Object).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(blank, null);
            return blank;
        }
    }
}
