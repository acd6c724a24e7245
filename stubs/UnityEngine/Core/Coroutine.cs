// Stand-in for UnityEngine.Coroutine and the yield instructions: a coroutine runs on its behaviour
// until its first yield, then resumes in the frame phase that its yield instruction waits for.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour behaviour;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private int yieldFrame;
        private float resumeTime;
        internal bool finished;
        private readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour behaviour, IEnumerator routine, string methodName)
        {
            this.behaviour = behaviour;
            root = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            stack.Clear();
            behaviour.coroutines.Remove(this);
        }

        private bool Ready(Phase phase)
        {
            switch (waitingFor)
            {
                case null:
                    return phase == Phase.Update && Time.frameCount > yieldFrame;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.frameCount > yieldFrame && Time.time >= resumeTime;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate && Time.frameCount > yieldFrame;
                case Coroutine other:
                    return other.finished;
                case AsyncOperation operation:
                    return phase == Phase.Update && operation.isDone;
                default:
                    return phase == Phase.Update && Time.frameCount > yieldFrame;
            }
        }

        /// <summary>Resumes the coroutine if what it waits for has come in this phase.</summary>
        internal void Step(Phase phase)
        {
            if (finished || (phase != Phase.Start && !Ready(phase)))
            {
                return;
            }
            while (!finished)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (finished)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        foreach (Coroutine waiter in waiters)
                        {
                            waiter.Step(Phase.Update);
                        }
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is Coroutine))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    resumeTime = Time.time + wait.seconds;
                }
                if (current is Coroutine child)
                {
                    if (child.finished)
                    {
                        continue;
                    }
                    child.waiters.Add(this);
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true, checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < waitUntil)
                {
                    return true;
                }
                waitUntil = -1f;
                return false;
            }
        }
    }

    /// <summary>A scene load or unload in progress; activation of a load can be held with allowSceneActivation.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal float loadProgress;
        internal bool done;
        internal Action whenActivated;

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : loadProgress; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A plain event here, so a handler added after Complete is never called; Unity calls such
        /// a late handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            loadProgress = 1f;
            done = true;
            completed?.Invoke(this);
        }
    }
}
