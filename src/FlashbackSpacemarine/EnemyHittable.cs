/*
 * Adds enemy-specific reactions after the NPC damage and pushback. Player shots pulse the
 * crosshair and the camera zoom. Any shot with a known shooter that is neither an enemy nor a
 * sentry alerts this EnemyAI toward that shooter.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class EnemyHittable : NPCHittable
    {
        public override void OnProjectileHit(RayProjectile projectile)
        {
            base.OnProjectileHit(projectile);

            if (projectile.ShooterType == ShooterType.Player)
            {
                CrosshairUI.instance.OnHit();
                SpacemarineCameraController.instance.ZoomPulse(1);
            }

            // Alert when shot by the player.
            if (projectile.Shooter != null &&
                projectile.ShooterType != ShooterType.Enemy &&
                projectile.ShooterType != ShooterType.Sentry)
            {
                GetComponent<EnemyAI>().Alert(projectile.Shooter);
            }
        }
    }
}
