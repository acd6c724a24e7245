// Stand-in for UnityEngine.PlayerPrefs: typed key/value preferences kept in the file
// playerprefs.json in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Preferences by key, each an int, float or string. Loaded from the file on first use and
    /// written back on every change and on Save. A reset drops the in-memory copy.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";

        private static readonly object gate = new object();
        private static Dictionary<string, object> values;

        static PlayerPrefs()
        {
            StandIn.Player.Resetting += () =>
            {
                lock (gate)
                {
                    values = null;
                }
            };
        }

        public static void SetString(string key, string value)
        {
            Set(key, value ?? string.Empty);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Get(key, defaultValue);
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (Values.Remove(key))
                {
                    // The removal reaches the file at once here, whereas Unity writes it to disk
                    // only on Save or at quit.
                    WriteFile();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values.Clear();
                // As with Set, the cleared store is written at once rather than at Save or quit as
                // in Unity.
                WriteFile();
            }
        }

        /// <summary>Writes all preferences to the file.</summary>
        public static void Save()
        {
            lock (gate)
            {
                WriteFile();
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = ReadFile();
                }
                return values;
            }
        }

        private static string FilePath
        {
            // Unity keeps preferences in a store that depends on the platform (the registry on
            // Windows, a plist on macOS), whereas this stub keeps them as a JSON file inside
            // Application.persistentDataPath, beside the game's own files.
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        private static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            lock (gate)
            {
                Values[key] = value;
                // Every Set writes the whole file at once, unlike Unity, which holds changes in
                // memory and writes them to disk on Save or when the application quits.
                WriteFile();
            }
        }

        /// <summary>The stored value if the key holds one of type T, else the default.</summary>
        private static T Get<T>(string key, T defaultValue)
        {
            if (key == null)
            {
                return defaultValue;
            }
            lock (gate)
            {
                object value;
                if (Values.TryGetValue(key, out value) && value is T typed)
                {
                    return typed;
                }
                return defaultValue;
            }
        }

        private static Dictionary<string, object> ReadFile()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return result;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    JsonElement root = document.RootElement;
                    JsonElement group;
                    if (root.TryGetProperty("strings", out group))
                    {
                        foreach (JsonProperty p in group.EnumerateObject())
                        {
                            result[p.Name] = p.Value.GetString() ?? string.Empty;
                        }
                    }
                    if (root.TryGetProperty("ints", out group))
                    {
                        foreach (JsonProperty p in group.EnumerateObject())
                        {
                            result[p.Name] = p.Value.GetInt32();
                        }
                    }
                    if (root.TryGetProperty("floats", out group))
                    {
                        foreach (JsonProperty p in group.EnumerateObject())
                        {
                            result[p.Name] = p.Value.ValueKind == JsonValueKind.String
                                ? float.Parse(p.Value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture)
                                : p.Value.GetSingle();
                        }
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException)
            {
                // A damaged file counts as empty, as lost preferences do in Unity.
                result.Clear();
            }
            return result;
        }

        private static void WriteFile()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    writer.WriteStartObject();
                    writer.WriteStartObject("strings");
                    foreach (KeyValuePair<string, object> pair in Values)
                    {
                        if (pair.Value is string s)
                        {
                            writer.WriteString(pair.Key, s);
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteStartObject("ints");
                    foreach (KeyValuePair<string, object> pair in Values)
                    {
                        if (pair.Value is int i)
                        {
                            writer.WriteNumber(pair.Key, i);
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteStartObject("floats");
                    foreach (KeyValuePair<string, object> pair in Values)
                    {
                        if (pair.Value is float f)
                        {
                            if (float.IsFinite(f))
                            {
                                writer.WriteNumber(pair.Key, f);
                            }
                            else
                            {
                                writer.WriteString(pair.Key, f.ToString("R", CultureInfo.InvariantCulture));
                            }
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteEndObject();
                }
                File.WriteAllBytes(FilePath, stream.ToArray());
            }
        }
    }
}
