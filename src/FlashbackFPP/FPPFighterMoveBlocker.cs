/*
 * A trigger zone that sets a movement lock on any ExternallyControlledFighter whose 2D collider
 * enters it, and releases the lock when the collider leaves.
 */
using UnityEngine;
using FlashbackFighter;

namespace FlashbackFPP
{
    public class FPPFighterMoveBlocker : MonoBehaviour
    {
        public bool lockLeft = false;

        private void OnTriggerEnter2D(Collider2D other)
        {
            TrySetMovementLocked(true, other);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            TrySetMovementLocked(false, other);
        }

        private void TrySetMovementLocked(bool locked, Collider2D col)
        {
            ExternallyControlledFighter fighter = col.GetComponent<ExternallyControlledFighter>();

            if(fighter != null)
            {
                // lockLeft picks which SetMovementLocked argument carries the lock state. The
                // other argument is always passed false, so every call also clears that lock.
                if(lockLeft)
                {
                    fighter.SetMovementLocked(locked, false);
                }
                else
                {
                    fighter.SetMovementLocked(false, locked);
                }
            }
        }
    }
}
