/*
 * A pushable ship whose water particle emission is on only while the base class reports Moving,
 * updated on every frame that isn't paused.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SlidingShip : SpacemarinePushable
    {
        [Header("Ship")]
        [SerializeField] private ParticleSystem waterParticles;

        protected override void Update()
        {
            if (InGameOptions.Paused) return;

            base.Update();
            var emission = waterParticles.emission;
            emission.enabled = Moving;
        }
    }
}
