// The stand-in's calls of Unity's lifecycle messages: Awake and OnEnable when a behaviour comes alive,
// OnDisable when it or its GameObject goes inactive (stopping its coroutines), OnDestroy at its end.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Lifecycle
    {
        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb && component.gameObject.IsLive && component.gameObject.activeInHierarchy)
            {
                Wake(mb);
            }
        }

        /// <summary>Awake (once) and OnEnable (when enabled) for a behaviour whose GameObject is active.</summary>
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.CallLifecycle(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Messages.CallLifecycle(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb == null)
            {
                return;
            }
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.CallLifecycle(mb, "OnDisable");
            }
        }

        /// <summary>OnDestroy for a behaviour that woke, and the end of its coroutines and Invokes.</summary>
        internal static void Finish(MonoBehaviour mb)
        {
            if (mb == null)
            {
                return;
            }
            mb.StopAllCoroutines();
            mb.invocations.Clear();
            if (mb.awoken)
            {
                Messages.CallLifecycle(mb, "OnDestroy");
            }
        }

        /// <summary>The live GameObjects at and below go that are active in the hierarchy.</summary>
        internal static List<GameObject> ActiveObjectsBelow(GameObject go)
        {
            List<GameObject> active = new List<GameObject>();
            foreach (Transform t in go.transform.SelfAndDescendants())
            {
                if (t.gameObject.IsLive && t.gameObject.activeInHierarchy)
                {
                    active.Add(t.gameObject);
                }
            }
            return active;
        }

        /// <summary>Sends OnDisable to what went inactive and Awake/OnEnable to what came active since before.</summary>
        internal static void ApplyActivationChange(GameObject go, List<GameObject> before)
        {
            List<GameObject> after = ActiveObjectsBelow(go);
            foreach (GameObject old in before)
            {
                if (!after.Contains(old))
                {
                    foreach (Component c in old.components.ToArray())
                    {
                        if (c is MonoBehaviour mb)
                        {
                            Disable(mb);
                            mb.StopAllCoroutines();
                        }
                    }
                }
            }
            foreach (GameObject now in after)
            {
                if (!before.Contains(now))
                {
                    foreach (Component c in now.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && !mb.destroyed)
                        {
                            Wake(mb);
                        }
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || mb.gameObject == null || !mb.gameObject.IsLive || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled)
            {
                Wake(mb);
            }
            else
            {
                Disable(mb);
            }
        }
    }
}
