/*
 * Each unpaused frame turns the two movement buttons into a direction of -1, 0 or +1, moves the
 * local x position by it, and on a Confirm press looks for a patron to serve. ShowWheelchair
 * stores its flag and shows or hides the wheelchair object to match, when one is assigned.
 */
using UnityEngine;

namespace FlashbackBarkeep
{
    /// <summary>
    /// The player's bartender: walks along the counter with MoveLeft and MoveRight and, on Confirm,
    /// serves the nearest waiting patron within reach. Disabling it stops the player's control.
    /// </summary>
    public class Barkeep : MonoBehaviour
    {
        [SerializeField]
        private float moveSpeed = 4f;
        [SerializeField]
        private float minX = -3f;
        [SerializeField]
        private float maxX = 3f;
        [SerializeField]
        private float serveReach = 0.75f;
        [SerializeField]
        private GameObject wheelchair;

        private bool showWheelchair;

        /// <summary>
        /// Whether the barkeep is shown in a wheelchair.
        /// </summary>
        public bool ShowWheelchair
        {
            get { return showWheelchair; }
            set
            {
                showWheelchair = value;
                if (wheelchair != null)
                {
                    wheelchair.SetActive(value);
                }
            }
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // Holding both buttons cancels out to 0, so the barkeep stands still.
            float direction = 0f;
            if (Input.GetButton("MoveLeft"))
            {
                direction -= 1f;
            }
            if (Input.GetButton("MoveRight"))
            {
                direction += 1f;
            }
            Vector3 pos = transform.localPosition;
            // With the default speed of 4 and a 0.02 second frame, one held button moves the
            // barkeep 0.08 units, and the clamp keeps it between minX and maxX.
            pos.x = Mathf.Clamp(pos.x + direction * moveSpeed * Time.deltaTime, minX, maxX);
            transform.localPosition = pos;

            if (Input.GetButtonDown("Confirm"))
            {
                Serve();
            }
        }

        private void Serve()
        {
            BarPatron nearest = null;
            // Starting at serveReach sets the reach limit and lets each closer waiting patron
            // replace the current pick; on a tie the later patron wins because of the <=.
            float nearestDistance = serveReach;
            foreach (BarPatron patron in FindObjectsOfType<BarPatron>())
            {
                // Only the horizontal distance in world space counts, so height and depth along
                // the counter are ignored.
                float distance = Mathf.Abs(patron.transform.position.x - transform.position.x);
                if (patron.WaitingForDrink && distance <= nearestDistance)
                {
                    nearest = patron;
                    nearestDistance = distance;
                }
            }
            if (nearest != null)
            {
                nearest.Serve();
            }
        }
    }
}
