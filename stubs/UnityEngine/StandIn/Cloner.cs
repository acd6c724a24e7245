// Instantiate's copy: a GameObject with its children and components, their serialized fields copied
// and references inside the copy pointed at the copy; the copy then wakes in the active scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serializer.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Messages.CallMethod(copy, "Awake");
                    Messages.CallMethod(copy, "OnEnable");
                }
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(sourceGo, null, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    Serializer.CopyFields(pair.Key, pair.Value, map);
                    if (pair.Key is Behaviour behaviour)
                    {
                        ((Behaviour)pair.Value).SetEnabledQuietly(behaviour.enabled);
                    }
                }
            }
            root.name = sourceGo.name + "(Clone)";
            Transform t = root.transform;
            if (parent != null)
            {
                t.LinkParent(parent);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldSpace)
            {
                t.position = sourceGo.transform.position;
                t.rotation = sourceGo.transform.rotation;
            }
            root.MoveToScene(parent != null ? parent.gameObject.sceneData : SceneManager.ActiveSceneData);
            Lifecycle.ApplyActivationChange(root, new List<GameObject>());
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, (SceneData)null);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.SetActiveQuietly(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (parent != null)
            {
                copy.transform.LinkParent(parent);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.owner = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                if (!child.destroyed)
                {
                    CloneTree(child.gameObject, copy.transform, map);
                }
            }
            return copy;
        }
    }
}
