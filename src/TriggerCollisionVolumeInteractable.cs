using UnityEngine;

public class TriggerCollisionVolumeInteractable : InteractableObject {
    [SerializeField] private CharacterCollisionVolume collisionVolume;
    [SerializeField] private int interactionPriority;
    [SerializeField] private CursorType interactionType = CursorType.Action;



    public override int GetPriority() {
        if (interactionPriority == 0)
            return base.GetPriority();

        return interactionPriority;
    }

    public override CursorType GetInteractionType() {
        return interactionType;
    }

    public override void OnCursorSelectEnd() {
        if (collisionVolume != null) {
            Character currentCharacter = CharacterSelector.instance.currentCharacter;
            collisionVolume.SendMessage("OnTriggerEnter2D", currentCharacter.GetComponent<Collider2D>());
        }
    }
}
