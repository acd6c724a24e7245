/*
 * Base for 3D trigger volumes. When a collider carrying a CharacterController enters or leaves, it
 * calls virtual hooks that subclasses override, and it records how many entries happened and
 * whether the player is inside.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class CollisionVolume3D : MonoBehaviour
    {
        protected int triggeredCount = 0;
        protected bool playerInTrigger = false;

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<CharacterController>())
            {
                OnPlayerCollision();
                // Incremented on every entry, so re-entering after an exit counts again; nothing
                // here resets it.
                ++triggeredCount;
                playerInTrigger = true;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.GetComponent<CharacterController>())
            {
                OnPlayerCollisionExit();
                playerInTrigger = false;
            }
        }

        protected virtual void OnPlayerCollision()
        {
        }

        protected virtual void OnPlayerCollisionExit()
        {
        }
    }
}
