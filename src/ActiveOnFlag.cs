/*
 * Shows or hides a target object based on a condition that subclasses supply by overriding
 * FlagActive; the check runs once in Start and, if checkOnUpdate is set, on every unpaused frame.
 */
using UnityEngine;

public class ActiveOnFlag : MonoBehaviour 
{
    [SerializeField]
    protected bool enableIfFlag;
    [SerializeField]
    protected bool checkOnUpdate;

    [SerializeField]
    protected GameObject objectActive;
	
    void Start()
    {
        // If the target is this object and it gets deactivated, Unity stops calling Update, so
        // per-frame checks stop with it.
        if (objectActive == null)
            objectActive = gameObject;

        CheckActive();
    }

    void Update()
    {
        if (InGameOptions.Paused) return;

        if (checkOnUpdate)
            CheckActive();

    }

    protected virtual bool FlagActive()
    {
        return false;
    }

    void CheckActive()
    {
        if (objectActive != null)
        {
            // enableIfFlag sets the polarity: when it is false, a met condition hides the target.
            if (FlagActive())
                objectActive.SetActive(enableIfFlag);
            else
                objectActive.SetActive(!enableIfFlag);
        }
    }


}
