/*
 * Elevator button that either calls the carriage to a fixed floor or, inside the carriage, sends
 * it up or down. It acts only while the carriage is powered, and carriage buttons also need the
 * carriage occupied. The up and down carriage buttons can also be pressed with the EnterDoor and
 * MoveDown inputs. The current sprite doubles as the pressed flag.
 */
using UnityEngine;

/// <summary>
/// Toggle elevator up down
/// </summary>
public class ElevatorButtonInteractable : EnvironmentInteractable
{
	[SerializeField] ElevatorCarriage carriage;

    [SerializeField] private bool upButton;
    [SerializeField] private Sprite buttonUp;
    [SerializeField] private Sprite buttonDown;

    [SerializeField] private bool isCallButton;
    [SerializeField] private int callFloor;

    public override CursorType GetInteractionType()
    {
        // A Default cursor marks the button as not clickable: the carriage is unpowered, or this
        // is a carriage button while nobody is inside.
        if (!(carriage.PoweredOn) || (!(carriage.Occupied) && !isCallButton))
        {
            return CursorType.Default;
        }
        return base.GetInteractionType();
    }

    public override void OnCursorSelectEnd()
    {
        if (carriage.PoweredOn)
        {
            if (carriage.Occupied || isCallButton)
            {
                // A button already showing buttonDown ignores further presses until ButtonUp
                // resets it.
                if (GetComponent<SpriteRenderer>().sprite != buttonDown)
                {
                    if (isCallButton)
                    {
                        AudioController.Instance.PlayRandomSound("Breaker_Flip");
                        GetComponent<SpriteRenderer>().sprite = buttonDown;
                        // Call buttons release themselves after half a second; carriage buttons
                        // stay down until ButtonUp is called.
                        CustomCoroutine.WaitThenExecute(0.5f, ButtonUp);
                        // Calling from the floor the carriage is already on only animates the
                        // button.
                        if (carriage.currentFloor != callFloor)
                        {
                        	carriage.GoToFloor(callFloor);
                        }
                    }
                    else
                    {
                        AudioController.Instance.PlayRandomSound("Breaker_Flip");
                        carriage.ButtonPressed(upButton);
                        GetComponent<SpriteRenderer>().sprite = buttonDown;
                    }
                }
            }
        }
    }

    public void ButtonUp()
    {
        // Silent during the first half second after level load, so buttons reset as the scene
        // starts make no click.
        if (Time.timeSinceLevelLoad > 0.5f)
        {
            AudioController.Instance.PlayRandomSound("Breaker_Flip");
        }
        GetComponent<SpriteRenderer>().sprite = buttonUp;
    }

    #region Monobehaviours
    void Update()
    {
        if (InGameOptions.Paused)
            return;

        // Keys work only for carriage buttons, under the same conditions as clicking.
        if (carriage.PoweredOn && carriage.Occupied && !isCallButton)
        {
            if (upButton && Input.GetButtonDown("EnterDoor"))
            {
                OnCursorSelectEnd();
            }
            else if (!upButton && Input.GetButtonDown("MoveDown"))
            {
                OnCursorSelectEnd();
            }
        }
    }
    #endregion
}
