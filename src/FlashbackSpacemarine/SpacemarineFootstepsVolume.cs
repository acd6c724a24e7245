/*
 * Sets the footstep sound of any humanoid with legs whose collider enters the volume; leaving
 * doesn't restore it.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineFootstepsVolume : SpacemarineCollisionVolume
    {
        public FootstepSounds sound;

        protected override void OnCollision(Humanoid other)
        {
            if ( other.Legs != null )
            {
                other.Legs.footstepSound = sound;
            }
        }
    }
}
