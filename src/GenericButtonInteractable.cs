/*
 * Push button that shows a down sprite and plays a sound on click. It notifies subclasses through
 * OnButtonDown and OnButtonUp, and an optional receiver through SendMessage with itself as the
 * argument. It returns up after autoUpTime, or whenever ButtonUp is called.
 */
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class GenericButtonInteractable : EnvironmentInteractable
{
    [SerializeField] private Sprite upSprite;
    [SerializeField] private Sprite downSprite;
    [SerializeField] private GameObject messageReceiver;
    [SerializeField] private float autoUpTime;
    [SerializeField] private string upSound = "Breaker_Flip 1";
    [SerializeField] private string downSound = "Breaker_Flip 2";

	#region Custom
    protected virtual void OnButtonDown() { }
    protected virtual void OnButtonUp() { }

    public override void OnCursorSelectEnd()
    {
        OnButtonDown();
        if (messageReceiver != null)
        {
            messageReceiver.SendMessage("OnButtonDown", this);
        }
        GetComponent<SpriteRenderer>().sprite = downSprite;
        AudioController.Instance.PlaySound(downSound);
        // With autoUpTime zero or less, the button stays down until something calls ButtonUp.
        if (autoUpTime > 0f)
        {
            CustomCoroutine.WaitThenExecute(autoUpTime, ButtonUp);
        }
    }

    public void ButtonUp()
    {
        OnButtonUp();
        if (messageReceiver != null)
        {
            messageReceiver.SendMessage("OnButtonUp", this);
        }
        GetComponent<SpriteRenderer>().sprite = upSprite;
        AudioController.Instance.PlaySound(upSound);
    }
    #endregion

}
