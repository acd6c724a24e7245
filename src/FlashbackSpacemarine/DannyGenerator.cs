/*
 * A breakable generator that counts projectile hits while it is powered. The first three hits each
 * shake the camera harder, and the fourth switches it off. Its static instance is set in Awake so
 * that other objects can subscribe to its events. generatorHit fires on every powered hit, and
 * goOnline fires from TurnOn. Once it is off, hits are ignored until TurnOn is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class DannyGenerator : ProjectileBreakable
    {
        /// <summary>
        /// Holds whichever instance ran Awake last. Subscribers read it in Start, which relies on
        /// Awake having already run.
        /// </summary>
        public static DannyGenerator instance;

        public event Action generatorHit;
        public event Action goOnline;

        public bool PoweredOn
        {
            get
            {
                return poweredOn;
            }
        }

        [Header("Danny Generator")]
        [SerializeField]
        private Sprite baseOff;

        [SerializeField]
        private Sprite topOff;

        [SerializeField]
        private SpriteRenderer theBase;

        [SerializeField]
        private SpriteRenderer theTop;

        [SerializeField]
        private List<SpriteRenderer> cordSR;

        [SerializeField]
        private List<ParticleSystem> hitParticles;

        private int hits = 0;

        private bool poweredOn = true;

        private void Awake()
        {
            instance = this;
        }

        public override void OnProjectileHit(RayProjectile projectile)
        {
            // Overrides the base entirely, so there is no on-screen check, break trigger or break
            // sound, and nothing happens while off.
            if (poweredOn)
            {
                if (generatorHit != null)
                {
                    generatorHit();
                }

                hits += 1;

                AudioController.Instance.PlaySound("PotionMachine_Overload");

                foreach (var h in hitParticles)
                {
                    // Stopping first restarts each burst even if the previous hit's particles are
                    // still playing.
                    h.Stop();
                    h.Play();
                }

                if (hits <= 3)
                {
                    // Shake strength grows with the hit count, in a random direction: 0.05 on the
                    // first hit, 0.1 on the second and 0.15 on the third.
                    SpacemarineCameraController.instance.ShakeInDirection(UnityEngine.Random.insideUnitCircle.normalized * (0.05f * hits));
                }

                // The fourth powered hit plays the off sound and powers down, so generatorHit has
                // already fired four times by then.
                if (hits > 3)
                {
                    AudioController.Instance.PlaySound("PotionMachine_Off");

                    TurnOff();
                }
            }
        }

        public void TurnOn()
        {
            poweredOn = true;

            theTop.GetComponent<AutoRotate>().enabled = true;

            foreach (var cs in cordSR)
            {
                cs.color = Color.black;
            }

            if (goOnline != null)
            {
                goOnline();
            }
        }

        private void TurnOff()
        {                
            poweredOn = false;

            theTop.sprite = topOff;
            theBase.sprite = baseOff;

            theTop.GetComponent<AutoRotate>().enabled = false;

            foreach (var cs in cordSR)
            {
                cs.color = TextColorUtil.GRAY_COLOR;
            }
        }
    }
}
