/*
 * Moves a bullet at a fixed velocity and, each frame, looks ahead with a short row of parallel
 * raycasts laid out along its path. Shoot sets the bullet up, builds a collision mask that leaves
 * out the shooter's own side, and casts once from two units behind the muzzle so that targets
 * right at the barrel are caught. When RayCast finds a target, it passes the hit at once to a
 * Hittable or ProjectileBreakable and marks the bullet; the next Update then snaps the bullet to
 * the hit point and calls Explode. Mirror-tagged barriers reflect the bullet instead, and the
 * shield of the shooter's own turret lets it pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class RayProjectile : MonoBehaviour
    {
        public GameObject DeathPrefab;

        /// <summary>
        /// RayCast fires NumRays + 1 rays, so the smallest value still gives two.
        /// </summary>
        [Range(1, 10)]
        public int NumRays;

        /// <summary>
        /// Distance ahead along the travel direction that the extra rays cover; they are not spread
        /// sideways.
        /// </summary>
        public float RaycastOffsetRange;

        [HideInInspector]
        public float Damage;

        private Humanoid _shooter;

        private ShooterType _shooterType;
        private SpriteRenderer _spriteRenderer;
        private ParticleSystem _particleSystem;

        private bool _alive;
        private Vector3 _velocity;

        /// <summary>
        /// Set by RayCast when a hit ends the flight; Update resolves it on the next frame.
        /// </summary>
        private bool _hitNextFrame;
        private Vector2 _hitPoint;

        private LayerMask _collisionMask;

        public Vector2 Velocity { get { return _velocity; } }

        private const float BACKTRACK_DISTANCE = 2;

        private readonly List<string> BASE_LAYERS = new List<string>
        {
            "Enemy",
            "Player",
            "Ally",
            "Barrier",
            "TurretBarrier",
            "PlayerPushable"
        };

        public ShooterType ShooterType
        {
            get { return _shooterType; }
        }

        public Humanoid Shooter
        {
            get { return _shooter; }
        }

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _particleSystem = GetComponent<ParticleSystem>();
        }

        public void Shoot(Vector3 startPosition, Vector3 trajectory, float speed, float damage, Humanoid shooter)
        {
            _shooter = shooter;
            _shooterType = shooter.shooterType;
            Damage = damage;

            gameObject.SetActive(true);
            _alive = true;
            _spriteRenderer.enabled = true;

            transform.position = startPosition;
            transform.up = trajectory.normalized;
            // Velocity must be set before the RayCast below, which aims along it.
            _velocity = trajectory.normalized * speed;

            // The object is destroyed five seconds after firing whether or not it hits; Explode by
            // itself only hides and stops it.
            Destroy(gameObject, 5);

            List<string> layers = BASE_LAYERS;

            // Each side ignores its own layer and its friends. Enemy shots skip Enemy, Player
            // shots skip Player and Ally, Ally shots skip Ally and Player, and Sentry shots skip
            // TurretBarrier. Sentry names none of the listed layers, so its first removal does
            // nothing.
            layers.Remove(_shooterType.ToString());

            switch (shooter.shooterType)
            {
                case ShooterType.Player:
                    layers.Remove("Ally");
                    break;
                case ShooterType.Ally:
                    layers.Remove("Player");
                    break;
                case ShooterType.Sentry:
                    layers.Remove("TurretBarrier");
                    break;
            }

            _collisionMask = LayerMask.GetMask(layers.ToArray());


            // Backs up two units and casts two units forward, covering the stretch from there to
            // the muzzle, then restores the start position.
            transform.position = startPosition - trajectory.normalized * BACKTRACK_DISTANCE;

            RayCast(BACKTRACK_DISTANCE);
            transform.position = startPosition;
        }

        public void Explode()
        {
            _alive = false;
            _spriteRenderer.enabled = false;
            _velocity = Vector3.zero;

            if (_particleSystem != null)
            {
                _particleSystem.Stop();
            }

            if (DeathPrefab != null)
            {
                GameObject newObject = Instantiate(DeathPrefab);
                newObject.SetActive(true);
                newObject.transform.position = transform.position;
            }
        }

        private void ImpactWall(Vector2 position, GameObject wall)
        {
            // Effects and sound are only made for points inside the camera frame.
            if (SpacemarineCameraController.instance != null && SpacemarineCameraController.instance.PointIsWithinFrame(position))
            {
                string impactPrefab = "BulletImpact_Metal";
                GameObject impact = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSpacemarine/Environment/BulletImpact/" + impactPrefab));
                impact.transform.position = position;
                Destroy(impact, 2);

                // Fallback sound used when no ImpactSoundsLookup exists.
                string impactBulletSound = "Footsteps_Metal 4";

                if (ImpactSoundsLookup.instance != null)
                {
                    impactBulletSound = ImpactSoundsLookup.instance.GetSoundIdForImpact(wall);
                }

                AudioSource extraAudio = AudioController.Instance.PlaySoundAtLimitedFrequency(impactBulletSound, 0.1f, 1, _shooterType == ShooterType.Player ? 1 : 0.3f, _shooterType.ToString());
                if (extraAudio != null)
                {
                    extraAudio.outputAudioMixerGroup = AudioController.Instance.GetMixerGroup("SpacemarineAudioMixer", "Gunshots");
                }
            }
        }

        private bool CanCollideWithTarget(Humanoid target)
        {
            // A hit on a non-humanoid is always allowed. Among humanoids, enemies hit players and
            // allies, players and allies hit enemies, sentries hit anything, and any other shooter
            // type hits nothing.
            if (target == null) return true;
            switch (_shooterType)
            {
                case ShooterType.Enemy:
                    return target.shooterType == ShooterType.Player || target.shooterType == ShooterType.Ally;
                case ShooterType.Player:
                case ShooterType.Ally:
                    return target.shooterType == ShooterType.Enemy;
                case ShooterType.Sentry:
                    return true;
            }
            return false;
        }

        private void Ricochet(RaycastHit2D hit)
        {
            transform.position = hit.point;
            // Reflection keeps the speed: a velocity of (10, 0) meeting a normal of (-1, 0)
            // becomes (-10, 0).
            Vector2 reflect = Vector2.Reflect(_velocity, hit.normal);
            _velocity = reflect;
            transform.up = _velocity.normalized;
        }

        private void RayCast(float length)
        {
            RaycastHit2D hit = new RaycastHit2D();
            // Ray origins are spaced evenly from the current position to RaycastOffsetRange ahead.
            // With NumRays 2 and a range of 0.5 they sit 0, 0.25 and 0.5 ahead, and the first ray
            // that hits anything decides the result.
            for (int i = 0; i <= NumRays; i++)
            {
                Vector3 offset = _velocity.normalized * Mathf.Lerp(0, RaycastOffsetRange, ((float)i) / ((float)NumRays));
                hit = Physics2D.Raycast(transform.position + offset, _velocity.normalized, length, _collisionMask);

                if (hit.collider != null)
                {
                    _hitPoint = hit.point;
                    if (hit.transform.gameObject.layer == LayerMask.NameToLayer("TurretBarrier"))
                    {
                        if (BypassTurretBarrier(hit.transform))
                        {
                            // The shooter's own turret shield neither stops nor marks the bullet,
                            // so it keeps flying.
                            return;
                        }

                        // Any other turret barrier shows an impact and then falls through to stop
                        // the bullet.
                        ImpactWall(_hitPoint, hit.transform.gameObject);
                    }
                    else if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Barrier") ||
                        hit.transform.gameObject.layer == LayerMask.NameToLayer("PlayerPushable"))
                    {
                        ImpactWall(_hitPoint, hit.transform.gameObject);

                        if (hit.transform.gameObject.tag == "Mirror")
                        {
                            Ricochet(hit);
                            // Returning before _hitNextFrame is set keeps the bullet alive on its
                            // new course.
                            return;
                        }
                    }

                    // The bullet stops on any hit in the mask, even when CanCollideWithTarget
                    // later refuses the damage.
                    _hitNextFrame = true;

                    Hittable hittable = hit.collider.GetComponent<Hittable>();
                    ProjectileBreakable breakable = hit.collider.GetComponent<ProjectileBreakable>();

                    // A Hittable takes precedence; a ProjectileBreakable is only used when there
                    // is no Hittable.
                    if (hittable != null)
                    {
                        Humanoid humanoid = hit.collider.GetComponent<Humanoid>();
                        if (CanCollideWithTarget(humanoid))
                        {
                            hittable.OnProjectileHit(this);

                            if (hittable.tag == "ShowBulletImpact")
                            {
                                ImpactWall(_hitPoint, hit.transform.gameObject);
                            }
                        }
                    }
                    else if (breakable != null)
                    {
                        breakable.OnProjectileHit(this);
                    }

                    break;
                }
            }
        }

        private bool BypassTurretBarrier(Transform raycastHitTransform)
        {
            // True only when the shooter's equipped weapon carries a TurretWeapon whose shield is
            // the struck transform.
            if (_shooter != null && _shooter.EquippedWeapon != null)
            {
                TurretWeapon turretWeapon = _shooter.EquippedWeapon.GetComponent<TurretWeapon>();
                if (turretWeapon != null)
                {
                    if (turretWeapon.TransformIsShield(raycastHitTransform))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void Update()
        {
            if (InGameOptions.Paused) return;

            if (_hitNextFrame)
            {
                // Move to hit point
                transform.position = _hitPoint;
                // Stop movement
                _velocity = Vector2.zero;
                // Reset hit check
                _hitNextFrame = false;

                Explode();
            }

            // After Explode, _alive is false, so the bullet no longer moves or casts.
            if (_alive)
            {
                transform.position = transform.position + (_velocity * Time.deltaTime);
                // The look-ahead covers at least the frame delta, so on long frames the bullet does
                // not move farther than it checked.
                RayCast(_velocity.magnitude * Mathf.Max(Time.deltaTime, Time.fixedDeltaTime));
            }
        }
    }
}
