/*
 * Base for objects that react to projectile hits and save state with the scene. The default
 * reaction fires the animator's break trigger and plays a break sound, but only when the object
 * counts as on screen.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class ProjectileBreakable : BaseSceneSavedObject
    {
        [SerializeField]
        protected Animator animator;

        [SerializeField]
        private bool mustBeOnScreen;

        [SerializeField]
        private string breakSoundId;

        public virtual void OnProjectileHit(RayProjectile projectile)
        {
            if (IsOnScreen())
            {
                if (animator != null)
                {
                    animator.SetTrigger("break");
                }

                if (!string.IsNullOrEmpty(breakSoundId))
                {
                    AudioController.Instance.PlaySound(breakSoundId);
                }
            }
        }

        protected bool IsOnScreen()
        {
            // Objects not required to be on screen always pass; the others ask the camera whether
            // their position is in frame.
            return !mustBeOnScreen || SpacemarineCameraController.instance.PointIsWithinFrame(transform.position);
        }
    }
}
