/*
 * A grabbable that carries an ObjectSlot on top of it. It can be grabbed only while that slot is
 * empty, and it refuses to be put down on its own slot. The slot's sprite sorting is matched to
 * this sprite one order higher, at Start and after every put-down.
 */
using UnityEngine;

public class StackingGrabbableObject : GrabbableObject {
    [Header("Stackable")]
    public ObjectSlot stackingSlot;

    private void Start() {
        SetSlotSpriteSorting();
    }

    public override CursorType GetInteractionType() {
        if (SlotEmpty()) return base.GetInteractionType();
        else return CursorType.Default;
    }

    public override bool CanPutDownOn(ObjectSlot slot) {
        return slot != stackingSlot;
    }

    protected override void OnPutDown() {
        SetSlotSpriteSorting();
    }

    protected override void TryGrab() {
        if (SlotEmpty()) base.TryGrab();
    }

    private void SetSlotSpriteSorting() {
        stackingSlot.sortingLayer = GetComponent<SpriteRenderer>().sortingLayerName;
        // Example: if this sprite's order is 5, objects in the stacking slot draw at 6, just above
        // it.
        stackingSlot.sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 1;
    }

    private bool SlotEmpty() {
        return stackingSlot.currentObject == null;
    }
}
