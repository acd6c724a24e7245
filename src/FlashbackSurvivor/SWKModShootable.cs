/*
 * Base for reticle targets: priority 10, and OnShoot returns true unless overridden.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SWKModShootable : InteractableObject
    {
        public override int GetPriority()
        {
            return 10;
        }

        public virtual bool OnShoot()
        {
            return true;
        }
    }
}
