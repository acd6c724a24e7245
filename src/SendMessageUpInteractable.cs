using UnityEngine;

/// <summary>
/// Relays cursor events as Unity messages named by a fixed prefix plus messageSuffix, passing this
/// component as the argument. For example, the suffix "Door" gives "OnInteractedDoor". Each message
/// goes to messageTarget when one is set, and otherwise upward through this object's parents. A
/// click is sent on select end when sendClickedMessage is set. Hover enter and exit are sent only
/// when their flags are set. Priority and cursor type come from inspector fields.
/// </summary>
public class SendMessageUpInteractable : EnvironmentInteractable {
    public GameObject messageTarget;
    public bool sendHoverOnMessage;
    public bool sendHoverOffMessage;

    [SerializeField] private string messageSuffix;
    [SerializeField] private int interactionPriority;
    [SerializeField] private bool canInteractWhileInteractionBlocked;

    private const string CLICKED_MESSAGE = "OnInteracted";
    private const string CURSOR_ENTERED_MESSAGE = "OnCursorEntered";
    private const string CURSOR_EXITED_MESSAGE = "OnCursorExited";

    [Header("Messages")]
    public bool sendClickedMessage = true;

    [Header("Interactable Parameters")]
    [SerializeField] private CursorType interactionType = CursorType.Action;

    public override bool CanInteractWhileInteractionBlocked { get { return canInteractWhileInteractionBlocked; } }



    public override int GetPriority() {
        // An inspector priority of 0 means the inherited priority is used.
        if (interactionPriority == 0)
            return base.GetPriority();

        return interactionPriority;
    }

    public override CursorType GetInteractionType() {
        return interactionType;
    }

    public override void OnCursorSelectEnd() {
        if (sendClickedMessage) {
            // With no target, the message climbs the parent chain, and a missing receiver is
            // allowed.
            if (messageTarget == null)
                SendMessageUpwards(CLICKED_MESSAGE + messageSuffix, this, SendMessageOptions.DontRequireReceiver);
            else
                messageTarget.SendMessage(CLICKED_MESSAGE + messageSuffix, this);
                
        }
    }

    public override void OnCursorEnter() {
        if (sendHoverOnMessage) {
            if (messageTarget == null)
                SendMessageUpwards(CURSOR_ENTERED_MESSAGE + messageSuffix, this, SendMessageOptions.DontRequireReceiver);
            else
                messageTarget.SendMessage(CURSOR_ENTERED_MESSAGE + messageSuffix, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void OnCursorExit(bool wasDragOff) {
        if (sendHoverOffMessage) {
            if (messageTarget == null)
                SendMessageUpwards(CURSOR_EXITED_MESSAGE + messageSuffix, this, SendMessageOptions.DontRequireReceiver);
            else
                messageTarget.SendMessage(CURSOR_EXITED_MESSAGE + messageSuffix, this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
