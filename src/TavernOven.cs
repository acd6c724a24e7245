/*
 * Bakes whatever sits in the oven slot. The door follows the power source's PowerChanged event,
 * and Update starts or stops the bake button's animation when the slot fills or empties. Pressing
 * the button with the door open closes the door and disables the button and slotted object for two
 * seconds. EndBake then reopens the door and advances the slotted object by name: uncooked to
 * cooked, cooked to burnt, or a piggybank is dropped and tokens appear.
 */
using UnityEngine;

public class TavernOven : MonoBehaviour
{
    [SerializeField]
    private GenericButtonInteractable bakeButton;
    [SerializeField]
    private ObjectSlot pieSlot;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private Animation doorAnim;
    [SerializeField]
    private Sprite cookedPieSprite;
    [SerializeField]
    private Sprite burntPieSprite;
    [SerializeField]
    private PoweredObject powerSource;
    [SerializeField]
    private GameObject tokenParent;

    private bool doorOpen;
    /// <summary>
    /// Slot state from the previous frame, used to detect filling and emptying; it starts false, so
    /// an empty slot on the first frame calls StopImmediate once.
    /// </summary>
    private bool slotWasEmpty;

    private void Start()
    {
        // The door follows only power changes raised after this subscription.
        powerSource.PowerChanged += OnPowerChanged;
    }

    private void Update()
    {
        if (InGameOptions.Paused)
        {
            return;
        }

        if (slotWasEmpty && pieSlot.currentObject != null)
        {
            bakeButton.GetComponent<AnimatingSprite>().StartAnimating();
        }
        else if (!slotWasEmpty && pieSlot.currentObject == null)
        {
            bakeButton.GetComponent<AnimatingSprite>().StopImmediate();
        }

        slotWasEmpty = pieSlot.currentObject == null;
    }

    private void OnPowerChanged(bool powerOn)
    {
        SetDoorOpen(powerOn);
    }

    private void SetDoorOpen(bool open)
    {
        doorOpen = open;

        if (open)
        {
            doorAnim.Play("ovendoor_open");
            AudioController.Instance.PlaySound("PieMachine_DoorOpen");
            AudioController.Instance.PlaySound("Pie_Catch_High");
        }
        else
        {
            doorAnim.Play("ovendoor_close");
            AudioController.Instance.PlaySound("PieMachine_DoorClose");
        }
    }

    private void SetCollidersEnabled(bool collidersEnabled)
    {
        bakeButton.enabled = collidersEnabled;

        if (pieSlot.currentObject != null)
        {
            pieSlot.currentObject.enabled = collidersEnabled;
        }
    }

    private void StartBake()
    {
        // The attached AudioSource is at volume 1 during a bake and at 0 once the bake ends.
        GetComponent<AudioSource>().volume = 1.0f;

        anim.SetBool("cooking", true);
        SetDoorOpen(false);
        // Colliders stay off for the two seconds, so neither the button nor the slotted object can
        // be used mid-bake.
        CustomCoroutine.WaitThenExecute(2.0f, EndBake);
        SetCollidersEnabled(false);
    }

    private void EndBake()
    {
        GetComponent<AudioSource>().volume = 0.0f;

        anim.SetBool("cooking", false);
        SetDoorOpen(true);
        bakeButton.ButtonUp();
        SetCollidersEnabled(true);

        // The object's name holds its baked state, so baking a cooked pie a second time burns it.
        if (pieSlot.currentObject != null)
        {
            if (pieSlot.currentObject.name == "UncookedPie")
            {
                pieSlot.currentObject.name = "CookedPie";
                pieSlot.currentObject.Sprite.sprite = cookedPieSprite;
            }
            else if (pieSlot.currentObject.name == "CookedPie")
            {
                pieSlot.currentObject.name = "BurntPie";
                pieSlot.currentObject.Sprite.sprite = burntPieSprite;
            }
            else if (pieSlot.currentObject.name.ToLower().Contains("piggybank"))
            {
                if (tokenParent != null)
                {
                    tokenParent.SetActive(true);
                }

                // The piggybank is dropped and the slot cleared, so later bakes leave it alone.
                pieSlot.currentObject.Drop();
                pieSlot.currentObject = null;
            }
        }
    }

    private void OnButtonDown(GenericButtonInteractable button)
    {
        bakeButton.GetComponent<AnimatingSprite>().StopImmediate();

        if (doorOpen)
        {
            StartBake();
        }
        else
        {
            // With the door closed nothing bakes, and the button releases itself after 0.3
            // seconds.
            CustomCoroutine.WaitThenExecute(0.3f, button.ButtonUp);
        }
    }

    private void OnButtonUp(GenericButtonInteractable button)
    {
    }
}
