// Stand-in for UnityEngine.SceneManagement: scenes by name, loaded singly or additively, at once (in the
// frame's end) or asynchronously with activation held by allowSceneActivation. Engine scenes are not
// written: a loaded scene holds no objects of its own.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>A loaded scene's record; Scene is a handle to it.</summary>
    internal sealed class SceneData
    {
        private static int nextHandle = 1;
        internal readonly string name;
        internal readonly int handle;
        internal bool loaded = true;

        internal SceneData(string name)
        {
            this.name = name;
            handle = nextHandle++;
        }
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name { get { return data?.name; } }
        public int handle { get { return data == null ? 0 : data.handle; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public bool IsValid() { return data != null; }
        /// <summary>
        /// Every scene reports -1 here, a value Unity gives only to a scene that is not in the
        /// build settings.
        /// </summary>
        public int buildIndex { get { return -1; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Player.LiveObjects())
            {
                if (go.sceneData == data && go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object other) { return other is Scene s && s.data == data; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<PendingLoad> pending = new List<PendingLoad>();
        private static SceneData active;
        internal static SceneData DontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad");

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>A load that is asked for and not yet done.</summary>
        private sealed class PendingLoad
        {
            internal string name;
            internal LoadSceneMode mode;
            internal AsyncOperation operation;
            internal int framesLoading;
        }

        static SceneManager()
        {
            Player.Resetting += Reset;
        }

        private static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            active = null;
            DontDestroyOnLoadScene = new SceneData("DontDestroyOnLoad");
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        /// <summary>The scene new objects go to; an untitled one is made when none is loaded.</summary>
        internal static SceneData ActiveSceneData
        {
            get
            {
                if (active == null)
                {
                    active = new SceneData("Untitled");
                    loaded.Add(active);
                }
                return active;
            }
        }

        public static int sceneCount { get { return loaded.Count; } }
        /// <summary>
        /// This counts the loaded scenes here, unlike Unity, which counts the scenes listed in the
        /// build settings.
        /// </summary>
        public static int sceneCountInBuildSettings { get { return loaded.Count; } }

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveSceneData);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !loaded.Contains(scene.data))
            {
                return false;
            }
            Scene previous = new Scene(active);
            active = scene.data;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(loaded.Find(s => s.name == name));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Any name is queued and later opens a scene of that name, unlike Unity, which logs an
            // error and loads nothing for a scene not in the build settings.
            pending.Add(new PendingLoad { name = sceneName, mode = mode });
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The index only becomes a scene name such as "scene 2", whereas Unity loads the scene
            // at that position in the build settings.
            LoadScene("scene " + sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            PendingLoad load = new PendingLoad { name = sceneName, mode = mode, operation = new AsyncOperation() };
            pending.Add(load);
            return load.operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync("scene " + sceneBuildIndex, mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        /// <summary>
        /// The scene is unloaded at once and the operation is already complete on return, while in
        /// Unity the unload runs over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation operation = new AsyncOperation();
            if (scene.data != null && loaded.Contains(scene.data))
            {
                Unload(scene.data);
            }
            operation.Complete();
            return operation;
        }

        /// <summary>Makes a new scene active at once, destroying the objects of the others (the host's boot).</summary>
        internal static void OpenNow(string sceneName)
        {
            Open(sceneName, LoadSceneMode.Single);
        }

        /// <summary>Advances the pending loads; called by the frame loop at the end of each frame.</summary>
        internal static void ProcessLoads()
        {
            foreach (PendingLoad load in pending.ToArray())
            {
                if (load.operation != null)
                {
                    load.framesLoading++;
                    load.operation.loadProgress = Mathf.Min(0.9f, load.framesLoading * 0.3f);
                    if (load.operation.loadProgress < 0.9f || !load.operation.allowSceneActivation)
                    {
                        continue;
                    }
                }
                pending.Remove(load);
                Open(load.name, load.mode);
                load.operation?.Complete();
            }
        }

        private static void Open(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData scene in loaded.ToArray())
                {
                    Unload(scene);
                }
            }
            SceneData data = new SceneData(sceneName);
            loaded.Add(data);
            Scene previous = new Scene(active);
            if (mode == LoadSceneMode.Single || active == null)
            {
                active = data;
                Time.levelLoadTime = Time.time;
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
            if (active == data)
            {
                activeSceneChanged?.Invoke(previous, new Scene(data));
            }
        }

        private static void Unload(SceneData scene)
        {
            foreach (GameObject go in Player.LiveObjects())
            {
                if (go.sceneData == scene && go.transform.parent == null)
                {
                    Player.DestroyNow(go);
                }
            }
            scene.loaded = false;
            loaded.Remove(scene);
            if (active == scene)
            {
                active = loaded.Count > 0 ? loaded[0] : null;
            }
            sceneUnloaded?.Invoke(new Scene(scene));
        }
    }
}
