/*
 * Holds a hidden compartment that opens once and stays open. Whether it is open is saved in the
 * environment state's boolVal. Awake hides the contents and restores an opened slot without
 * animation. A click opens it with animation and sound.
 */
using UnityEngine;

public class SecretSlotInteractable : EnvironmentInteractable {
    [SerializeField] private GameObject door;
    [SerializeField] private GameObject contents;
    [SerializeField] private Animation anim;

    protected bool open = false;

    private void Awake() {
        contents.SetActive(false);

        if (SaveState == null) {
            GameData.CreateEnvironmentState(SaveId);
            SaveState.boolVal = false;
        }
        // A slot already opened in the save removes the door at once instead of playing the
        // animation.
        if (SaveState.boolVal) SetOpen(true);
    }

    public override CursorType GetInteractionType() {
        return CursorType.Default;
    }

    public override void OnCursorSelectStart() {
        SetOpen(false);
    }

    protected void SetOpen(bool immediate) {
        // The open guard makes repeated calls do nothing. Subclasses also call SetOpen.
        if (!open) {
            open = true;
            SaveState.boolVal = true;
            contents.SetActive(true);

            if (immediate)
                door.SetActive(false);
            else {
                anim.Play();
                AudioController.Instance.PlaySound("PieMachine_DoorOpen");
            }
        }
    }
}
