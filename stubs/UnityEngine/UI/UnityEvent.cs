// Stand-ins for UnityEngine.Events.UnityEvent and UnityEvent<T0>: events whose runtime listeners
// are added, removed and called in order (a copy made by Instantiate starts without them).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>The listener list shared by the UnityEvent kinds.</summary>
    public abstract class UnityEventBase
    {
        [System.NonSerialized]
        internal readonly List<System.Delegate> listeners = new List<System.Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        /// <summary>Calls every listener, in the order added.</summary>
        public void Invoke()
        {
            foreach (System.Delegate call in listeners.ToArray())
            {
                ((UnityAction)call)();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        /// <summary>Calls every listener with the argument, in the order added.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (System.Delegate call in listeners.ToArray())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
