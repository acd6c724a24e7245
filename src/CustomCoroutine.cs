using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs delayed and conditional callbacks from a hidden runner object that survives scene loads, so
/// a callback still runs after its caller is disabled or destroyed. The runner is made on first use
/// and made again if it was destroyed.
/// </summary>
public class CustomCoroutine : MonoBehaviour
{
    private static CustomCoroutine runner;

    private static CustomCoroutine Runner
    {
        get
        {
            if (runner == null)
            {
                GameObject runnerObject = new GameObject("CustomCoroutine");
                runnerObject.hideFlags = HideFlags.HideInHierarchy;
                DontDestroyOnLoad(runnerObject);
                runner = runnerObject.AddComponent<CustomCoroutine>();
            }
            return runner;
        }
    }

    /// <summary>
    /// Runs action once delay seconds have passed, counted in unscaled time when unscaledTime is true
    /// (so it also runs at a time scale of 0). It waits at least one frame, so float.MinValue means
    /// the next frame.
    /// </summary>
    public static void WaitThenExecute(float delay, Action action, bool unscaledTime = false)
    {
        Runner.StartCoroutine(DoWaitThenExecute(delay, action, unscaledTime));
    }

    /// <summary>
    /// A coroutine to yield on that lasts while the condition holds.
    /// </summary>
    public static Coroutine WaitOnCondition(Func<bool> condition)
    {
        return Runner.StartCoroutine(DoWaitOnCondition(condition));
    }

    /// <summary>
    /// Runs action once the condition holds.
    /// </summary>
    public static void WaitOnConditionThenExecute(Func<bool> condition, Action action)
    {
        Runner.StartCoroutine(DoWaitOnConditionThenExecute(condition, action));
    }

    private static IEnumerator DoWaitThenExecute(float delay, Action action, bool unscaledTime)
    {
        float startTime = unscaledTime ? Time.unscaledTime : Time.time;
        do
        {
            yield return null;
        }
        while ((unscaledTime ? Time.unscaledTime : Time.time) - startTime < delay);
        action();
    }

    private static IEnumerator DoWaitOnCondition(Func<bool> condition)
    {
        yield return new WaitWhile(condition);
    }

    private static IEnumerator DoWaitOnConditionThenExecute(Func<bool> condition, Action action)
    {
        yield return new WaitUntil(condition);
        action();
    }
}
