// The stand-in's engine loop: the one entry the host and the tests call to run frames. Each frame is
// 1/60 s: pending Starts, FixedUpdate and physics, Update, Invokes and coroutines, Starts of objects
// made there, LateUpdate, end-of-frame coroutines, destroys and scene loads, in Unity's order.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal enum Phase { Start, FixedUpdate, Update, EndOfFrame }

    public static class Player
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> scheduledDestroys = new List<KeyValuePair<Object, float>>();
        private static float fixedAccumulator;

        /// <summary>Raised by Reset; classes with static state subscribe in their static constructor and clear it.</summary>
        public static event Action Resetting;
        /// <summary>Raised each fixed step, after FixedUpdate (physics runs here).</summary>
        internal static event Action FixedStep;
        /// <summary>Raised each frame after LateUpdate.</summary>
        internal static event Action LateFrame;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>Every line logged through Debug since the last Reset.</summary>
        public static List<string> Log { get; } = new List<string>();
        /// <summary>The errors and exceptions logged since the last Reset.</summary>
        public static List<string> Errors { get; } = new List<string>();
        /// <summary>Whether log lines are also written to the console.</summary>
        public static bool Echo { get; set; } = true;

        /// <summary>Destroys every object (without messages, so static references to them compare equal to null) and clears the engine's static state, for a fresh run.</summary>
        public static void Reset()
        {
            // Objects are only flagged as destroyed: no OnDisable or OnDestroy runs, whereas Unity
            // sends both whenever it destroys objects, scene unloads included.
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            scheduledDestroys.Clear();
            fixedAccumulator = 0f;
            QuitRequested = false;
            Log.Clear();
            Errors.Clear();
            Resetting?.Invoke();
        }

        /// <summary>Opens a new empty scene of that name at once, as the active one.</summary>
        public static void OpenScene(string name)
        {
            SceneManager.OpenNow(name);
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; answers whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>Runs one frame of 1/60 s.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            InputState.NextFrame();
            // Every frame lasts the fixed Time.FrameLength whatever real time it took, unlike a
            // Unity player, which measures each frame's real length.
            float scaled = Time.FrameLength * Time.timeScale;
            Time.unscaledTime += Time.FrameLength;
            Time.timeAsDoubleValue += scaled;
            RunStarts();
            fixedAccumulator += scaled;
            while (Time.fixedDeltaTime > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    CallOnRunning("FixedUpdate");
                    FixedStep?.Invoke();
                }
                finally
                {
                    Time.inFixedStep = false;
                }
                StepCoroutines(Phase.FixedUpdate);
            }
            CallOnRunning("Update");
            RunInvocations();
            StepCoroutines(Phase.Update);
            // Objects made during Update or its coroutines start before LateUpdate, as in Unity.
            RunStarts();
            CallOnRunning("LateUpdate");
            LateFrame?.Invoke();
            StepCoroutines(Phase.EndOfFrame);
            RunDestroys();
            SceneManager.ProcessLoads();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        /// <summary>The GameObjects of the loaded scenes, a snapshot.</summary>
        internal static List<GameObject> LiveObjects()
        {
            objects.RemoveAll(o => o.destroyed);
            return objects.FindAll(o => o.IsLive);
        }

        private static List<MonoBehaviour> RunningBehaviours()
        {
            List<MonoBehaviour> running = new List<MonoBehaviour>();
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        running.Add(mb);
                    }
                }
            }
            return running;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in RunningBehaviours())
            {
                if (mb.awoken && !mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    object result = Messages.CallLifecycle(mb, "Start");
                    if (result is System.Collections.IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        private static void CallOnRunning(string message)
        {
            foreach (MonoBehaviour mb in RunningBehaviours())
            {
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Messages.CallLifecycle(mb, message);
                }
            }
        }

        private static void RunInvocations()
        {
            foreach (MonoBehaviour mb in RunningBehaviours())
            {
                foreach (Invocation invocation in mb.invocations.ToArray())
                {
                    if (mb.destroyed || !mb.invocations.Contains(invocation) || Time.time < invocation.dueTime)
                    {
                        continue;
                    }
                    if (invocation.repeatRate > 0f)
                    {
                        invocation.dueTime += invocation.repeatRate;
                    }
                    else
                    {
                        mb.invocations.Remove(invocation);
                    }
                    Messages.CallLifecycle(mb, invocation.methodName);
                }
            }
        }

        private static void StepCoroutines(Phase phase)
        {
            foreach (MonoBehaviour mb in RunningBehaviours())
            {
                foreach (Coroutine coroutine in mb.coroutines.ToArray())
                {
                    coroutine.Step(phase);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            scheduledDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> entry in scheduledDestroys.ToArray())
            {
                if (Time.time >= entry.Value)
                {
                    scheduledDestroys.Remove(entry);
                    if (entry.Key)
                    {
                        DestroyNow(entry.Key);
                    }
                }
            }
        }

        /// <summary>Destroys an object now: OnDisable and OnDestroy, then it compares equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                List<Transform> tree = new List<Transform>(go.transform.SelfAndDescendants());
                foreach (Transform t in tree)
                {
                    foreach (Component c in t.gameObject.components.ToArray())
                    {
                        Lifecycle.Disable(c as MonoBehaviour);
                    }
                }
                foreach (Transform t in tree)
                {
                    foreach (Component c in t.gameObject.components.ToArray())
                    {
                        Lifecycle.Finish(c as MonoBehaviour);
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                go.transform.DetachFromParent();
            }
            else if (obj is Component component)
            {
                if (component is Transform)
                {
                    // A Transform is silently left alone here; Unity also refuses to destroy it,
                    // but logs an error saying so.
                    return;
                }
                Lifecycle.Disable(component as MonoBehaviour);
                Lifecycle.Finish(component as MonoBehaviour);
                component.destroyed = true;
                component.gameObject?.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void WriteLog(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Log.Add(text);
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                Errors.Add(text);
            }
            if (Echo)
            {
                if (type == LogType.Log)
                {
                    Console.Out.WriteLine(text);
                }
                else
                {
                    Console.Error.WriteLine(type + ": " + text);
                }
            }
        }
    }
}
