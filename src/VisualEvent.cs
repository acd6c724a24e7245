/*
 * Base class for events that start the first time the tavern camera frames this object. Sightings
 * are counted in saved environment state keyed by object name plus saveLoadID. Subclasses override
 * OnBecomeVisible and CompleteEvent, whose default deactivates the object.
 */
using UnityEngine;

public class VisualEvent : SaveLoadable
{
    [SerializeField]
    private int maxPossibleSightings;

    protected bool eventStarted;

    private bool eventCompleted;

    private void Awake()
    {
        SaveLoad.EnvironmentState savedSeenCount = GameData.GetEnvironmentState(gameObject.name + saveLoadID);
        if (savedSeenCount == null)
        {
            savedSeenCount = GameData.CreateEnvironmentState(gameObject.name + saveLoadID);
            savedSeenCount.intVal = 0;
        }
        // A maxPossibleSightings of 0 means no limit; with 2, once two sightings are saved, the
        // next Awake completes the event at once.
        if (maxPossibleSightings != 0 && savedSeenCount.intVal >= maxPossibleSightings)
        {
            CompleteEvent();
        }
    }

    private void Update()
    {
        if (InGameOptions.Paused)
            return;
        if (!eventStarted && TavernCameraController.instance.PointIsWithinFrame(transform.position, 0.0f))
        {
            // The count rises before OnBecomeVisible, and only once per object lifetime because
            // eventStarted stays set.
            GameData.GetEnvironmentState(gameObject.name + saveLoadID).intVal++;
            OnBecomeVisible();
            eventStarted = true;
        }
    }

    private void OnDisable()
    {
        // Disabling the object after its event has started also counts as completion.
        if (eventStarted && !eventCompleted)
            CompleteEvent();
    }

    /// <summary>
    /// Runs CompleteEvent after timeToComplete seconds.
    /// </summary>
    public virtual void Complete(float timeToComplete)
    {
        CustomCoroutine.WaitThenExecute(timeToComplete, () =>
        {
            eventCompleted = true;
            CompleteEvent();
        });
    }

    protected virtual void OnBecomeVisible() { }

    protected virtual void CompleteEvent()
    {
        eventCompleted = true;
        gameObject.SetActive(false);
    }
}
