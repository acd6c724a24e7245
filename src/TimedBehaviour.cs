using System.Collections;
using UnityEngine;

/// <summary>
/// Calls OnTimerReached every originalFrequency seconds, give or take half the volatility, while
/// enabled and not Paused. The timer runs in a coroutine started in OnEnable, so subclasses are free
/// to define their own Awake, Start and Update.
/// </summary>
public abstract class TimedBehaviour : MonoBehaviour
{
    [Header("Timer")]
    public float originalFrequency = 1f;

    /// <summary>
    /// Each interval is originalFrequency plus or minus half of this; 2 with a frequency of 5 gives
    /// 4 to 6 seconds.
    /// </summary>
    [SerializeField]
    protected float volatility;

    /// <summary>
    /// Seconds counted toward the current interval.
    /// </summary>
    protected float timer;

    private float frequency;
    private bool timerSet;
    private Coroutine ticking;

    /// <summary>
    /// While true the timer holds its count.
    /// </summary>
    protected virtual bool Paused { get { return false; } }

    protected abstract void OnTimerReached();

    /// <summary>
    /// Restarts the count and picks the next interval.
    /// </summary>
    protected void Reset()
    {
        timer = 0f;
        frequency = originalFrequency + (Random.value * volatility - volatility / 2f);
        timerSet = true;
    }

    /// <summary>
    /// Pushes the next call back by the given seconds.
    /// </summary>
    public void AddDelay(float delay)
    {
        timer -= delay;
    }

    /// <summary>
    /// The first enable picks the first interval; later ones carry on from the count left.
    /// </summary>
    private void OnEnable()
    {
        if (!timerSet)
        {
            Reset();
        }
        ticking = StartCoroutine(Tick());
    }

    /// <summary>
    /// Disabling the behaviour alone would leave the coroutine running, so it is stopped here.
    /// </summary>
    private void OnDisable()
    {
        StopCoroutine(ticking);
    }

    private IEnumerator Tick()
    {
        while (true)
        {
            yield return null;
            if (Paused)
            {
                continue;
            }

            timer += Time.deltaTime;
            if (timer >= frequency)
            {
                // The time past the interval counts toward the next one, so the ticks keep their
                // rate whatever the frame length.
                float over = timer - frequency;
                Reset();
                timer = over;
                OnTimerReached();
            }
        }
    }
}
