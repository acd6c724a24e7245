/*
 * After the base hit reaction, sends its message up the hierarchy with itself as argument, even
 * when off screen.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SendMessageUpHittable : ProjectileBreakable
    {
        [SerializeField]
        private string message;

        public override void OnProjectileHit(RayProjectile projectile)
        {
            base.OnProjectileHit(projectile);

            SendMessageUpwards(message, this);
        }
    }
}
