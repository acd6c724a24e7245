// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke; the engine's messages (Awake, Start,
// Update...) are found by reflection and called by the stand-in's frame loop (StandIn.Player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Invocation> invocations = new List<Invocation>();

        /// <summary>
        /// This flag starts false here, while in Unity it starts true.
        /// </summary>
        public bool useGUILayout { get; set; }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartRoutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = Messages.Find(GetType(), methodName, value != null ? 1 : 0);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
            return StartRoutine((IEnumerator)method.Invoke(this, args), methodName);
        }

        private Coroutine StartRoutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine, methodName);
            coroutines.Add(coroutine);
            coroutine.Step(Phase.Start);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.root == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.methodName == methodName)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Stop();
            }
        }

        public void Invoke(string methodName, float time)
        {
            invocations.Add(new Invocation(methodName, Time.time + time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invocations.Add(new Invocation(methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            invocations.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            invocations.RemoveAll(i => i.methodName == methodName);
        }

        public bool IsInvoking()
        {
            return invocations.Count > 0;
        }

        public bool IsInvoking(string methodName)
        {
            return invocations.Exists(i => i.methodName == methodName);
        }
    }

    /// <summary>A pending Invoke or InvokeRepeating call.</summary>
    internal class Invocation
    {
        internal readonly string methodName;
        internal float dueTime;
        internal readonly float repeatRate;

        internal Invocation(string methodName, float dueTime, float repeatRate)
        {
            this.methodName = methodName;
            this.dueTime = dueTime;
            this.repeatRate = repeatRate;
        }
    }
}
