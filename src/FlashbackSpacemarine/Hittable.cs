using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
	/// <summary>
	/// Base health, blood, death and corpse handling for anything that takes damage.
	/// </summary>
	[RequireComponent(typeof(Collider2D))]
    /// <summary>
    /// Base for any enemy thats supposed to be killed.
    /// </summary>
    public class Hittable : MonoBehaviour
    {
        [Header("Stats")]
		[SerializeField] protected float maxHealth = 3;
		protected float health;
        protected Vector2 lastHitDirection;

        [Header("VFX")]
		[SerializeField] protected GameObject bloodParticlesPrefab;
        protected Transform particlesParent;

        [Header("Death")]
        [SerializeField] bool canOnlyDieFromPlayer = false;
        [SerializeField] GameObject deathPrefab;
        public float spawnCorpseWait;
        [SerializeField] bool permanentCorpse = false;
        [SerializeField] Animation deathAnim;
        [SerializeField] string deathSoundId;
        [SerializeField] bool forceFallDirection = false;
        [ConditionalHide("forceFallDirection")]
        [SerializeField] Vector2 corpseFallDirection = Vector2.zero;
        [SerializeField] bool destroyWeaponOnDeath;

        [Header("Hit Effect")]
        [SerializeField] string hitSoundId = "flesh_hit";

        float lastBloodEmitTime;
        List<ParticleSystem> bloodParticles = new List<ParticleSystem>();
        const float PARTICLE_CANCEL_TIME = 0.05f;
        float corpseVelocityMagnitude = 0.75f;
        bool killedByExplosive;
        protected bool dead;

        public bool IsDead { get { return dead; } }
        /// <summary>
        /// Clamped at zero because health can go negative from overkill damage.
        /// </summary>
        public float NormalizedHealth { get { return Mathf.Max(health / maxHealth, 0); } }
        public float MaxHealth { get { return maxHealth; } }

        protected virtual void Awake()
		{
            health = maxHealth;
        }

		private void Start()
		{
            SpawnBloodParticleSystems();
        }

		#region Public Methods
		public void SetCorpseVelocityMagnitude(float magnitude)
        {
            corpseVelocityMagnitude = magnitude;
        }

        /// <summary>
        /// Bypasses the health check and marks dead first, so a later CheckForDeath cannot run
        /// OnDeath a second time.
        /// </summary>
        public void ForceDeath()
        {
            dead = true;
            OnDeath();
        }

        /// <summary>
        /// Does not check for death; a zero value takes effect only on the next hit.
        /// </summary>
        public void SetHealth(float newHealth)
        {
            health = newHealth;
        }

        public virtual void OnProjectileHit(RayProjectile projectile)
        {
            // Hit sounds.
            AudioController.Instance.PlaySoundAtLimitedFrequency(hitSoundId, 0.1f, CustomRandom.RandomBetween(0.9f, 1.1f), 0.5f, string.Empty);

            // Hit.
            OnHit(projectile.Damage, projectile.Velocity, projectile.ShooterType);

            // Blood.
            TryPlayBlood(projectile.Velocity);
        }

        public void TryPlayBlood(Vector2 velocity)
        {
            if (CanPlayBlood())
            {
                PlayBlood(bloodParticles, velocity);
            }
        }

        protected virtual bool CanPlayBlood()
        {
            return !dead;
        }

        /// <summary>
        /// Clamped to the range zero to maxHealth.
        /// </summary>
        public void Heal(float healAmount)
        {
            health = Mathf.Clamp(health + healAmount, 0, maxHealth);
		}

		#endregion

		#region Externals
		public void OnMeleeHit(MeleeEnemy enemy)
        {
            OnMeleeHit(enemy.MeleeDamage, enemy.transform.position);
        }

        public void OnMeleeHit(float damage, Vector2 position)
        {
            // Play sound.
            AudioController.Instance.PlaySoundAtLimitedFrequency(hitSoundId, 0.025f, CustomRandom.RandomBetween(0.8f, 1.2f), 0.5f, "melee");

            // Hit.
            OnHit(damage, Vector2.zero, ShooterType.Enemy);

            // Blood.
			TryPlayBlood((Vector2)transform.position - position);
		}

        /// <summary>
        /// The flag stays set, so a later non-explosive kill still counts as explosive for the
        /// corpse.
        /// </summary>
        public void OnExplosionHit(float damage, Vector2 velocity, ShooterType shooter)
        {
            killedByExplosive = true;
            OnHit(damage, velocity, shooter);
        }

        /// <summary>
        /// Stores the hit velocity as the corpse fall direction, then applies damage and checks for
        /// death.
        /// </summary>
        public virtual void OnHit(float damage, Vector2 velocity, ShooterType shooter)
        {
            lastHitDirection = velocity;

            // Flash white.
            AnimatedHit anim = GetComponentInChildren<AnimatedHit>();
            if (anim != null)
            {
                anim.Play(true);
            }

            // Get out of there if your only aim is to die to a player with killonlyfromplayer.
            if (health - damage <= 0 && canOnlyDieFromPlayer && shooter != ShooterType.Player)
            {
                return;
            }

            health -= damage;

            CheckForDeath();
		}

        protected void CheckForDeath()
        {
            if (health <= 0 && !dead)
            {
                dead = true;
                OnDeath();
            }
        }
		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// Drops or destroys the weapon, disables the collider so no further hits land, plays
		/// effects and then spawns the corpse immediately or after spawnCorpseWait.
		/// </summary>
		protected virtual void OnDeath()
        {
            // Destroy the weapon.
            Humanoid humanoid = GetComponent<Humanoid>();
            if (humanoid != null && humanoid.EquippedWeapon != null)
            {
                if (destroyWeaponOnDeath)
                {
                    GameObject weaponObject = humanoid.EquippedWeapon.gameObject;
                    // Drop runs before the name check, so EquippedWeapon must still refer to the
                    // weapon afterwards.
                    humanoid.EquippedWeapon.Drop();
                    if (!humanoid.EquippedWeapon.name.Contains("Turret"))
                    {
                        // Dont delete turrets, as they need to remain available. We dont want to delete the turret object though, as it will be reactivated.
                        Destroy(weaponObject);
                    }
                }
                else
                {
                    humanoid.EquippedWeapon.Drop();
                }
            }

            // Disable collider.
            GetComponent<Collider2D>().enabled = false;

            // Play animations and sounds.
            if (deathAnim != null)
            {
                deathAnim.Play();
            }

            if (!string.IsNullOrEmpty(deathSoundId))
            {
                AudioController.Instance.PlaySound(deathSoundId);
            }

            // Spawn the corpse delayed, if applicable.
            if (spawnCorpseWait > 0f)
            {
                CustomCoroutine.WaitThenExecute(spawnCorpseWait, SpawnCorpse);
            }
            else
            {
                SpawnCorpse();
            }
        }

        /// <summary>
        /// True when the last blood emission was under 0.05 seconds ago.
        /// </summary>
        protected bool CancelParticles()
        {
            return Time.timeSinceLevelLoad - lastBloodEmitTime < PARTICLE_CANCEL_TIME;
        }

        protected void PlayBlood(List<ParticleSystem> blood, Vector2 hitDirection)
        {
            // Cancel any particles emitted too soon after an emittion. Sometimes causes issues when a pellet shotgun projectiles kill.
            if (CancelParticles())
            {
                foreach (var bloodParticle in blood)
                {
                    bloodParticle.Clear();
                }
            }

            // Update last emittion time in case of another impact in the near future.
            lastBloodEmitTime = Time.timeSinceLevelLoad;

            // Angle of the hit direction in degrees, wrapped, used to aim the spray.
            float hitAngle = CustomMath.WrapAngle((float)CustomMath.GetAngleOnCircle(transform.position, (Vector2)transform.position + hitDirection) * Mathf.Rad2Deg);

			// Offset hit direction. The particle system seems to emit particles perpendicular to their angle
			hitAngle = CustomMath.WrapAngle(hitAngle - 90);

            foreach (var bloodComponent in blood)
            {
				if (bloodComponent != null)
				{
				    // You can't modify the angle of the root with "Shape -> Rotation", so create a sub-object.
					Vector3 currentRotation = bloodComponent.transform.rotation.eulerAngles;
					// With the 90 degree offset above, the extra 180 makes the spray run along the
					// hit direction away from the body.
					bloodComponent.transform.rotation = Quaternion.Euler(currentRotation.x, currentRotation.y, hitAngle + 180);

					// Emit particles.
					bloodComponent.Emit(30);
				}
            }
        }

        void SpawnBloodParticleSystems()
        {
            if (bloodParticlesPrefab != null)
            {
                // Spawn the particle prefab.
                GameObject bloodObject = Instantiate(bloodParticlesPrefab);
                // Kept so the blood can be moved onto the corpse when the body is destroyed.
                particlesParent = bloodObject.transform;

                // Attach to the torso if available.
                Transform body = transform.Find("Body");
                if (body != null)
                {
                    particlesParent.SetParent(body);
                    particlesParent.position = body.transform.position;
                }

                // Set prtcl reference.
                bloodParticles = new List<ParticleSystem>(particlesParent.GetComponentsInChildren<ParticleSystem>());
            }
        }

        /// <summary>
        /// Spawns the corpse thrown along the last hit direction, moves the blood onto it and
        /// always destroys this object, with or without a death prefab.
        /// </summary>
        void SpawnCorpse()
        {
            if (deathPrefab != null)
            {
                GameObject deathObject = Instantiate(deathPrefab);
                deathObject.transform.position = transform.position;

                // Spawns the dying guy in the scene's enemy manager.
                deathObject.transform.parent = EnemyManager.instance.transform;

                // Do DeadBody things.
                var deadBody = deathObject.GetComponent<DeadBody>();
                if (deadBody != null)
                {
                    deadBody.permanent = permanentCorpse;
                    if (killedByExplosive)
                    {
                        // Corpses from explosions decay at their own speed.
                        deadBody.DecaySpeed = 0.25f;
                    }
                }

                // Lerp to last shot down carefully: if there is no position lerper, don't bother
                LerpPosition PositionLerper = deathObject.GetComponent<LerpPosition>();
                if (PositionLerper)
                {
                    if (killedByExplosive)
                    {
                        // Explosions throw the corpse further.
                        corpseVelocityMagnitude *= 1.5f;
                    }
                    Vector2 fallDirection = lastHitDirection.normalized * corpseVelocityMagnitude;

                    // Override fall direction.
                    if (forceFallDirection)
                    {
                        // The forced direction is normalized but not scaled by corpse velocity, so
                        // the corpse always moves exactly one unit.
                        fallDirection = corpseFallDirection.normalized;
                    }

                    Vector2 corpseTargetPosition = (Vector2)transform.position + fallDirection;

                    // Rotate to face angle.
                    deathObject.transform.rotation = Quaternion.Euler(
                        0,
                        0,
                        (float)CustomMath.GetAngleOnCircle(deathObject.transform.position, corpseTargetPosition) * Mathf.Rad2Deg + 90
                    );

                    // Set position.
                    PositionLerper.Position = corpseTargetPosition;
                    // Assumes any corpse with a LerpPosition also has a LerpColor.
                    deathObject.GetComponent<LerpColor>().LerpToAltColor();

                    // Blood.
                    if (particlesParent != null)
                    {
                        particlesParent.SetParent(deathObject.transform);
                        particlesParent.position = (Vector2)deathObject.transform.position + fallDirection;
                        PlayBlood(bloodParticles, fallDirection);
                        // Destroy the past blood after a while, so we don't sit endlessly processing particle numbers for ever.
                        Destroy(particlesParent.gameObject, 1.0f);
                    }
                }
            }

            Destroy(gameObject);
        }


		#endregion
	}
}
