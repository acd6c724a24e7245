/*
 * A pressable button that sends string messages to messageTarget. A non-empty buttonDownMessage is
 * sent on press and shows the down sprite. buttonUpMessage is sent on release, or when the cursor
 * leaves while the button is held. Without a down message, the down sprite appears only on
 * release. In that case singlePress leaves it down and disables the component, and otherwise it
 * pops back up after 0.25 s.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(SpriteRenderer))]
public class SendMessageButton : InteractableObject {
    [Header("Message")]
    [SerializeField] private GameObject messageTarget;
    [SerializeField] private string buttonUpMessage;
    [SerializeField] private string buttonDownMessage;

    [Header("Button")]
    [SerializeField] private Sprite upSprite;
    [SerializeField] private Sprite downSprite;
    [SerializeField] private bool singlePress;

    private bool buttonDown = false;

    private void OnDisable() {
        // Clears a held press so a later cursor exit does not send a release message.
        buttonDown = false;
    }

    public override CursorType GetInteractionType() {
        return CursorType.Action;
    }

    public override void OnCursorSelectStart() {
        buttonDown = true;

        if (!string.IsNullOrEmpty(buttonDownMessage)) {
            SetButtonDown();
            messageTarget.SendMessage(buttonDownMessage, SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void OnCursorExit(bool wasDragOff) {
        // Dragging off while held counts as a release, so the up message is still sent.
        if (buttonDown) OnCursorSelectEnd();
    }

    public override void OnCursorSelectEnd() {
        buttonDown = false;
        
        messageTarget.SendMessage(buttonUpMessage, SendMessageOptions.DontRequireReceiver);
        
        if (string.IsNullOrEmpty(buttonDownMessage)) {
            SetButtonDown();

            if (singlePress) {
                enabled = false;
            }
            else
                CustomCoroutine.WaitThenExecute(0.25f, () => SetButtonUp());
        }
        else
            SetButtonUp();
    }

    private void SetButtonUp() {
        GetComponent<SpriteRenderer>().sprite = upSprite;
    }

    private void SetButtonDown() {
        GetComponent<SpriteRenderer>().sprite = downSprite;
    }
}
