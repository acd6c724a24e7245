/*
 * A hoverable button that asks TurnTracker to reset the current turn when it is selected.
 * TurnTracker.Update calls SetShown every frame. SetShown slides the button between its original
 * and secondary positions and enables its collider only while it is shown. Hovering raises its
 * sorting order to 10, and leaving lowers it to -10.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class ResetTurnButton : InteractableObject
    {
        [SerializeField] private SecondaryPosition position;

        public override int GetPriority()
        {
            // 11 ranks the button one above SWKModShootable's 10 when both are under the cursor.
            return 11;
        }

        public override void OnCursorEnter()
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency("Shop_MouseOver", 0.1f, 1, 1);
            GetComponent<RecursiveRendererSort>().SetSortingOrder(10);
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            GetComponent<RecursiveRendererSort>().SetSortingOrder(-10);
        }

        public override void OnCursorSelectStart()
        {
            TurnTracker.instance.OnResetPressed();
        }

        public void SetShown(bool shown)
        {
            if (shown)
                position.GoToOriginalPosition(false);
            else
            {
                position.GoToSecondaryPosition(false);
                GetComponent<RecursiveRendererSort>().SetSortingOrder(-10); // When we're hiding, disable the hover
            }
            // With the collider off, a hidden button can't be hovered or selected.
            GetComponent<Collider2D>().enabled = shown;
        }
    }
}
