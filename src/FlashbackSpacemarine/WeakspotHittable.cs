/*
 * A boss weakspot that reports to its parents instead of dying. Every hit sends OnDamageTaken
 * upward before damage is applied. Projectile hits also briefly stop time and emit 30 hit
 * particles. A lethal hit sends OnLethalDamage instead of running the base death, and blood never
 * plays.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class WeakspotHittable : Hittable
    {
        [Header("Weakspot")]
        [SerializeField] ParticleSystem hitParticles;

        protected override void OnDeath()
        {
            SendMessageUpwards("OnLethalDamage");
        }

        public override void OnProjectileHit(RayProjectile projectile)
        {
            SpacemarineCameraController.instance.Effects.TimeStop(0.02f, 0);

            hitParticles.Emit(30);
            base.OnProjectileHit(projectile);
        }

        public override void OnHit(float damage, Vector2 velocity, ShooterType shooter)
        {
            SendMessageUpwards("OnDamageTaken");
            base.OnHit(damage, velocity, shooter);
        }

        protected override bool CanPlayBlood()
        {
            // Boss's weakspot hittable is part of itself, dont want self-induced blood.
            return false;
        }
    }
}
