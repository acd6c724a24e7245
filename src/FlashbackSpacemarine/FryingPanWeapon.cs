/*
 * A melee weapon: Shoot plays a strike animation and a swish sound, and 0.15 seconds later
 * TryHitEnemy sweeps a circle in front of the pan for an enemy to damage, shaking the camera
 * harder on a hit than on a miss.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class FryingPanWeapon : Weapon
    {
        private const float MELEE_RANGE = 1;

        private const float MELEE_RADIUS = 0.7f;

        private const float MELEE_DAMAGE = 5;

        /// <summary>
        /// Always reports success and never uses ammo, since the base Shoot is not called.
        /// </summary>
        public override bool Shoot(Humanoid shooter)
        {
            PanStrike();
            return true;
        }

        private void PanStrike()
        {
            GetComponent<Animator>().SetTrigger("strike");

            CustomCoroutine.WaitThenExecute(0.15f, TryHitEnemy);
            AudioController.Instance.PlaySound("swish");
        }

        private void TryHitEnemy()
        {
            // The object can be destroyed or deactivated during the delay; a destroyed Unity
            // object compares equal to null here.
            if (this == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            int layerMask = CustomLayerMask.CreateLayerMask(false, LayerMask.NameToLayer("Enemy"));

            // A circle of radius 0.7 is swept 1 unit along the pan's up direction against the
            // Enemy layer only.
            RaycastHit2D hit = Physics2D.CircleCast(transform.position, MELEE_RADIUS, transform.up, MELEE_RANGE, layerMask);
            if (hit.transform != null)
            {
                Hittable hittable = hit.transform.GetComponent<Hittable>();
                if (hittable != null)
                {
                    hittable.OnHit(MELEE_DAMAGE, transform.up * MELEE_DAMAGE, ShooterType.Player);
                    hittable.TryPlayBlood(transform.up * MELEE_DAMAGE);

                    AudioController.Instance.PlaySound("flesh_hit");
                    SpacemarineCameraController.instance.ShakeInDirection(transform.up * 0.07f * kickbackIntensity);
                }
            }
            else
            {
                SpacemarineCameraController.instance.ShakeInDirection(transform.up * 0.03f * kickbackIntensity);
            }
        }
    }
}
