/*
 * Vehicle damage with staged effects. Each hit compares normalized health before and after the
 * base damage. For each of the 75%, 50% and 25% marks crossed, it turns on the matching smoke
 * object and replays the explosion at a random angle. Every hit also jerks the body a few degrees
 * off 90. On death it plays a crash sound, disables the collider, makes the vehicle retreat and
 * repeats the first stage every half second before destroying itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class VehicleHittable : Hittable
    {
        [SerializeField] GameObject explosionAnim;
        [SerializeField] List<GameObject> smokeParticles;

        LerpRotation bodyRotation;

        readonly float[] DAMAGE_THRESHOLDS = { 0.75f, 0.5f, 0.25f };

        protected override void Awake()
        {
            base.Awake();
            bodyRotation = GetComponentInChildren<LerpRotation>();
        }

        public override void OnHit(float damage, Vector2 velocity, ShooterType shooter)
        {
            // Captured before base.OnHit. Example: a hit from 0.8 to 0.2 crosses 0.75, 0.5 and
            // 0.25, so stages 0, 1 and 2 all fire.
            float normalizedHealth = NormalizedHealth;
            base.OnHit(damage, velocity, shooter);

            // Play special effects if the health threshold has been reached.
            for (int i = 0; i < DAMAGE_THRESHOLDS.Length; i++)
            {
                float damageCheck = DAMAGE_THRESHOLDS[i];
                if (normalizedHealth >= damageCheck && NormalizedHealth < damageCheck)
                {
                    OnDamageThresholdReached(i);
                }
            }

            JerkRotate();
        }

        protected override void OnDeath()
        {
            AudioController.Instance.PlaySound("AlienShip_Crash");

			GetComponent<Collider2D>().enabled = false;
			GetComponent<EnemyVehicle>().Retreat();

            dead = true;
            StartCoroutine(DeathSequence());
        }

        IEnumerator DeathSequence()
        {
            // Ten passes: 5 s counted down in 0.5 s steps.
            float timeUntilDestroy = 5;
            while (timeUntilDestroy > 0)
            {
                OnDamageThresholdReached(0);
                timeUntilDestroy -= 0.5f;
                yield return new WaitForSeconds(0.5f);
            }

            Destroy(gameObject);
        }

        void OnDamageThresholdReached(int index)
        {
            // The index comes from DAMAGE_THRESHOLDS, so smokeParticles needs at least three
            // entries.
            smokeParticles[index].SetActive(true);

            // Explode.
            explosionAnim.transform.eulerAngles = new Vector3(0, 0, CustomRandom.RandomBetween(0, 360));
            // Toggling it off and on restarts the explosion even while it is still active.
            explosionAnim.SetActive(false);
            explosionAnim.SetActive(true);
        }

        void JerkRotate()
        {
            Quaternion rotation = bodyRotation.transform.localRotation;
            if (CustomRandom.Bool())
            {
                // Tilts the body 2 to 7 degrees to one side of 90; the other branch tilts it to
                // the other side.
                rotation.eulerAngles = new Vector3(0, 0, -CustomRandom.RandomBetween(2, 7) + 90);
            }
            else
            {
				rotation.eulerAngles = new Vector3(0, 0, CustomRandom.RandomBetween(2, 7) + 90);
			}
            bodyRotation.transform.localRotation = rotation;
        }
    }
}
