/*
 * A short-lived zone that damages Hittables entering its trigger. Start plays an optional sound at
 * a random pitch and schedules the object's destruction after destroyTime. Update fades the sprite
 * from startColor to endColor over activeDuration, then disables the collider and itself so later
 * entrants are ignored. Hits are filtered by team: a player-owned zone only damages enemy
 * humanoids, an enemy-owned zone damages any humanoid, and non-humanoid Hittables are never
 * damaged.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class DamageZone : MonoBehaviour
    {
        [SerializeField] float activeDuration;
        [SerializeField] float damage;
        [SerializeField] ShooterType shooterType;
		
        [Header("Effects")]
        [SerializeField] Color startColor;
        [SerializeField] Color endColor;
        [SerializeField] string onStartSoundId;

        float activeTimer;
		SpriteRenderer sr;
		[SerializeField] float destroyTime = 2;

		[SerializeField] float corpseVelocity = 3;

		private void Start()
		{
			sr = GetComponent<SpriteRenderer>();

            if (!string.IsNullOrEmpty(onStartSoundId))
            {
                AudioController.Instance.PlaySoundWithPitch(onStartSoundId, CustomRandom.RandomBetween(0.9f, 1.1f), 0.25f);
            }
			Destroy(gameObject, destroyTime);
		}

		void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

            // Color.Lerp clamps its factor, so with activeDuration 0.5 and activeTimer 0.25 the
            // colour is halfway, and it holds at endColor once the timer passes the duration.
            sr.color = Color.Lerp(startColor, endColor, activeTimer / activeDuration);

            // The timer only advances while unpaused, so pausing also pauses the fade and the
            // active window.
            activeTimer += Time.deltaTime;
            if (activeTimer > activeDuration)
            {
                GetComponent<Collider2D>().enabled = false;
                enabled = false;
            }
        }

		void OnTriggerEnter2D(Collider2D other)
		{
			Hittable hittable = other.GetComponent<Hittable>();
            if (hittable != null)
            {
                // Set before the team filter, so any Hittable touched gets this corpse speed even
                // if it takes no damage.
                hittable.SetCorpseVelocityMagnitude(corpseVelocity);
				Hit(hittable);
            }
		}

		// PRIVATE METHODS
		void Hit(Hittable hittable)
        {
            bool shouldHit = false;
			Humanoid humanoid = hittable.GetComponent<Humanoid>();
            if (humanoid != null)
            {
                if (humanoid.shooterType == ShooterType.Enemy && shooterType == ShooterType.Player)
                {
                    shouldHit = true;
                }
                else if (shooterType == ShooterType.Enemy)
                {
                    shouldHit = true;
                }
            }
            
            if (shouldHit)
            {
                // Knockback points from the zone's centre to the target with a fixed length of 20;
                // OnExplosionHit also marks the target as killed by an explosive.
                hittable.OnExplosionHit(damage, (hittable.transform.position - transform.position).normalized * 20f, shooterType);
            }
		}
	}
}
