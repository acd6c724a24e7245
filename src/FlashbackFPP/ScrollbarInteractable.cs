/*
 * Moves a scrollbar handle between barMinY and barMaxY and slides a page to the matching height
 * between pageMinY and pageMaxY. The handle is dragged with the cursor or, when not grabbed,
 * nudged by the scroll wheel and two buttons. Both kinds of input feed moveDelta, the running
 * offset from startMoveBarY.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class ScrollbarInteractable : InteractableObject
    {
        [SerializeField]
        private float barMaxY;
        [SerializeField]
        private float barMinY;

        [Header("Page")]
        [SerializeField]
        private Transform scrollingPage;
        [SerializeField]
        private float pageMaxY;
        [SerializeField]
        private float pageMinY;

        private bool grabbing;
        private float startMoveBarY;
        private float startMoveCursorY;

        private float moveDelta;

        /// <summary>
        /// Lets wheel and button input before any grab be measured from the handle's starting
        /// height.
        /// </summary>
        private void Start()
        {
            startMoveBarY = transform.localPosition.y;
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.Pickup;
        }

        public override void OnCursorSelectStart()
        {
            grabbing = true;
            startMoveCursorY = Cursor.instance.transform.position.y;
            // The start height is rebased on each grab, so the drag offset counts from the current
            // height.
            startMoveBarY = transform.localPosition.y;
            AudioController.Instance.PlaySound("FPP_Programming_UI_Click");
        }

        public override void OnCursorSelectEnd()
        {
            grabbing = false;
            AudioController.Instance.PlaySoundWithPitch("FPP_Programming_UI_Click", 0.8f, 1f);
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            grabbing = false;
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            float newDelta = moveDelta;
            if (grabbing)
            {
                // While grabbing, the offset is recomputed from the cursor's total movement since
                // the grab rather than accumulated.
                newDelta = Cursor.instance.transform.position.y - startMoveCursorY;
            } 
            else
            {
                newDelta += Input.GetAxis("Mouse ScrollWheel");
                if (Input.GetButton("EnterDoor"))
                {
                    // Each button moves the handle 2 units per second.
                    newDelta += Time.deltaTime * 2f;
                }
                if (Input.GetButton("MoveDown"))
                {
                    newDelta -= Time.deltaTime * 2f;
                }
                
            }
            // At either limit, input that pushes further out is refused, so moveDelta cannot grow
            // past the clamp and leave a dead zone when the direction reverses.
            if (transform.localPosition.y >= barMaxY && newDelta > moveDelta)
            {
                return;
            }
            if (transform.localPosition.y <= barMinY && newDelta < moveDelta) {
                return;
            }
            
            moveDelta = newDelta;

            float barY = Mathf.Clamp(startMoveBarY + moveDelta, barMinY, barMaxY);
            transform.localPosition = new Vector2(transform.localPosition.x, barY);

            // Example: barMinY 0, barMaxY 2 and barY 1.5 give lerp = 1 - 0.5/2 = 0.75, placing the
            // page three quarters of the way from pageMinY to pageMaxY.
            float lerp = 1f - ((barMaxY - barY) / (barMaxY - barMinY));
            float pageY = Mathf.Lerp(pageMinY, pageMaxY, lerp);
            scrollingPage.transform.localPosition = new Vector2(scrollingPage.transform.localPosition.x, pageY);
        }
    }
}
