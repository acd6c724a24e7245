/*
 * Heals any touching humanoid that has a Hittable by healAmount, flashing the screen white when it
 * is the player. The pack then destroys itself, so it works once. Humanoids without a Hittable
 * leave it in place.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class HealthpackVolume : SpacemarineCollisionVolume
    {
        #region Serialized Fields
        [SerializeField] private float healAmount;
        #endregion

        protected override void OnCollision(Humanoid other)
        {
            var hittable = other.GetComponent<Hittable>();
            if (hittable != null)
            {
                // Only the player's Hittable triggers the camera flash.
                if (hittable is PlayerHittable)
                {
                    SpacemarineCameraController.instance.Effects.FadeIn(Color.white, 1f, true);
                }

                hittable.Heal(healAmount);
                Destroy(gameObject);
            }
        }
    }
}
