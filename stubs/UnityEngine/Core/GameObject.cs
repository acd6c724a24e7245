// Stand-in for UnityEngine.GameObject: components, activation with the Awake/OnEnable/OnDisable order,
// tags, layers, scenes, Find functions and the SendMessage family.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        private bool active = true;
        private string tagName = "Untagged";
        private Transform ownTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, SceneManager.ActiveSceneData)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>A GameObject in the given scene, or a prefab (in no scene) when it is null.</summary>
        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            sceneData = scene;
            Player.Register(this);
        }

        /// <summary>A blank prefab: a GameObject in no scene, whose components do not run until it is instantiated.</summary>
        internal static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, (SceneData)null);
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any int is kept as the layer here, unlike Unity, which rejects a layer outside 0 to 31
        /// with an error.
        /// </summary>
        public int layer { get; set; }
        public Scene scene { get { return new Scene(sceneData); } }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed)
                {
                    return false;
                }
                Transform parent = ownTransform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>In a loaded scene, where its components run.</summary>
        internal bool IsLive { get { return sceneData != null && !destroyed; } }

        public string tag
        {
            get { return tagName; }
            // Any string is accepted as the tag here, unlike Unity, which throws when the tag is
            // not defined in the project's tag list.
            set { tagName = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return tagName == tag;
        }

        public void SetActive(bool value)
        {
            if (value == active)
            {
                return;
            }
            List<GameObject> before = Lifecycle.ActiveObjectsBelow(this);
            active = value;
            Lifecycle.ApplyActivationChange(this, before);
        }

        /// <summary>Sets the flag without lifecycle messages (a copy being made).</summary>
        internal void SetActiveQuietly(bool value)
        {
            active = value;
        }

        internal void MoveToScene(SceneData scene)
        {
            foreach (Transform t in ownTransform.SelfAndDescendants())
            {
                t.gameObject.sceneData = scene;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Serializer.FillDefaults(component);
            component.owner = this;
            components.Add(component);
            Lifecycle.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c.GetType().Name == type)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            GetComponents(found);
            return found.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t)
                {
                    results.Add(t);
                }
            }
        }

        public Component[] GetComponents(Type type)
        {
            return components.FindAll(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (Transform t in ownTransform.SelfAndDescendants())
            {
                if (Searched(t, includeInactive))
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            foreach (Transform t in ownTransform.SelfAndDescendants())
            {
                if (Searched(t, includeInactive))
                {
                    found.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        /// <summary>As in Unity: this object is searched whatever its state, a child only if it and its parents up to this one are active.</summary>
        private bool Searched(Transform t, bool includeInactive)
        {
            for (; !includeInactive && t != ownTransform; t = t.parent)
            {
                if (!t.gameObject.activeSelf)
                {
                    return false;
                }
            }
            return true;
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInParent<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            for (Transform t = ownTransform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Messages.Send(this, methodName, value, value != null, options, false);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messages.Send(this, methodName, null, false, options, false);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            for (Transform t = ownTransform; t != null; t = t.parent)
            {
                received |= Messages.Send(t.gameObject, methodName, value, value != null, SendMessageOptions.DontRequireReceiver, false);
            }
            Messages.ReportMissing(this, methodName, received, options);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            SendMessageUpwards(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Transform t in ownTransform.SelfAndDescendants())
            {
                if (t.gameObject.activeInHierarchy)
                {
                    received |= Messages.Send(t.gameObject, methodName, parameter, parameter != null, SendMessageOptions.DontRequireReceiver, false);
                }
            }
            Messages.ReportMissing(this, methodName, received, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        /// <summary>Sends an engine message (trigger, collision) to every MonoBehaviour, disabled ones too.</summary>
        internal void SendEngineMessage(string methodName, object arg)
        {
            Messages.Send(this, methodName, arg, arg != null, SendMessageOptions.DontRequireReceiver, true);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Player.LiveObjects())
            {
                if (go.activeInHierarchy && go.transform.MatchesPath(name))
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// An undefined tag just gives an empty array here, unlike Unity, which throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Player.LiveObjects())
            {
                if (go.activeInHierarchy && go.tagName == tag)
                {
                    found.Add(go);
                }
            }
            return found.ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
