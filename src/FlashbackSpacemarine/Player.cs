/*
 * Reads player input each frame to aim, move, fire and reload through the attached Humanoid, and
 * turns fast movement with a sword into a damaging dash. Update runs look, movement, attack and
 * reload in that order, and skips all of them while paused. Shooting is held off while the cursor
 * is over an interactable that blocks it, and for a short cooldown afterwards. Reload starts from
 * its own button, or automatically after a pause in firing.
 */
using System;
using UnityEngine;

namespace FlashbackSpacemarine
{
    [RequireComponent(typeof(Humanoid))]
	public class Player : MonoBehaviour
	{
        /// <summary>
        /// Set in Awake, so the most recently woken Player is the one other scripts reach.
        /// </summary>
        public static Player instance;
        private Humanoid _humanoid;
        /// <summary>
        /// Vector2.zero means no forced target, so a forced target exactly at the origin is treated
        /// as none.
        /// </summary>
        private Vector2 forceLookTarget;
        private Vector2 lastLookDirection;
        [SerializeField]
        private ParticleSystem swordDashParticles;

        private const float COOLDOWNTIME_AFTER_INTERACT = 0.1f;

        /// <summary>
        /// Time.timeSinceLevelLoad of the last shot or fire-button release; the auto reload delay
        /// counts from it.
        /// </summary>
        private float lastShotTime;
        private const float TIME_UNTIL_RELOAD = 1.5f;

        /// <summary>
        /// Counts down once the cursor leaves a blocking interactable; CanShoot waits until it
        /// reaches zero.
        /// </summary>
        private float interactTimer = COOLDOWNTIME_AFTER_INTERACT;

        public bool IsMoving { get; set; }

        public PlayerHittable Hittable { get { return GetComponent<PlayerHittable>(); } }
        public Humanoid Humanoid { get { return _humanoid; } }

        #region Monobehavior Methods

        void Awake()
        {
            instance = this;

            _humanoid = GetComponent<Humanoid>();
        }

        void Start()
        {
            if (_humanoid.EquippedWeapon == null)
            {
                SpawnWeapon();

            }

            // Outside the named scene, the humanoid faces the cursor immediately at start.
            if (SceneLoader.CurrentScene != "flashback_spacemarine_1")
            {
                _humanoid.LookImmediate(Cursor.instance.transform.position);
            }


        }

        void SpawnWeapon()
        {
            if (!string.IsNullOrEmpty(GameData.SpacemarineData.playerWeaponId))
            {
                var prefab = Resources.Load("Prefabs/FlashbackSpacemarine/Weapons/" + GameData.SpacemarineData.playerWeaponId);
                if (prefab != null)
                {
                    var go = Instantiate(prefab as GameObject);
                    go.transform.position = Vector2.one * 1000;
                    _humanoid.PickupWeapon(go.GetComponent<Weapon>());

                }
            }
        }

        protected virtual void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            UpdateLookPosition();
            UpdateMovement();
            UpdateAttack();
			UpdateReload();

            if (swordDashParticles != null)
            {
                var emission = swordDashParticles.emission;
                // Uses a much higher speed threshold than the hit check, so particles show only in
                // the fastest part of a dash.
                emission.rateOverTime = IsSwordDashing(25f) ? 25 : 0;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only colliders on the Enemy layer that carry a Hittable take sword hits, and only
            // while the body moves faster than the 5.5 dash threshold.
            if (other.gameObject.layer == LayerMask.NameToLayer("Enemy") && IsSwordDashing())
            {
                Hittable target = other.GetComponent<Hittable>();
                if (target != null)
                {
                    SwordHitTarget(target);
                }

            }
        }

        #endregion End of Monobehavior


        #region public Methods

        public void ForceLookTarget(Vector2 target)
        {
            forceLookTarget = target;
            // Applied at once so the humanoid turns this frame; later frames keep it through
            // UpdateLookPosition until it is cleared.
            _humanoid.UpdateLookPosition(forceLookTarget, true);
        }

        public void ClearLookTarget()
        {
            forceLookTarget = Vector2.zero;
        }

        public void UpdateLastShotTime()
        {
            lastShotTime = Time.timeSinceLevelLoad;
        }

        bool IsSplitShooting()
        {
            if (Humanoid.EquippedWeapon != null)
            {
                DualSMGWeapon smg = this.Humanoid.EquippedWeapon.GetComponent<DualSMGWeapon>();
                if (smg != null)
                {
                    return smg.SplitShooting;
                }
            }
            return false;
        }

        #endregion End of public Methods


        #region private Methods

        public void DoSwordDash()
        {
            Vector2 cameraDir = (Vector2)(Cursor.instance.transform.position - transform.position).normalized;
            // Adds a one-off external force toward the cursor; PhysicsActor fades it out, so the
            // dash counts only while speed stays above the IsSwordDashing threshold.
            GetComponent<PhysicsActor>().AddForce(cameraDir * 150);
        }

        private void SwordHitTarget(Hittable target)
        {
            // The hit direction comes from the body's current velocity, not the cursor, so the
            // slice and the knockback follow the dash path.
            Vector2 direction = GetComponent<Rigidbody2D>().velocity.normalized;

            // spawn slice effect
            PowerSwordWeapon sword = Humanoid.EquippedWeapon as PowerSwordWeapon;
            sword.SpawnSwordEffect((Vector2)target.transform.position + (direction * 2));

            // Trigger hit    
            target.OnHit(20, direction * 5, ShooterType.Player);
            AudioController.Instance.PlaySoundAtLimitedFrequency("flesh_hit", COOLDOWNTIME_AFTER_INTERACT, CustomRandom.RandomBetween(.9f, 1.1f), .5f, "");
            SpacemarineCameraController.instance.ZoomPulse();
            CrosshairUI.instance.OnHit();
        }

        private bool IsSwordDashing(float velocityThreshold = 5.5f)
        {
            // A weapon counts as a sword only because "Sword" appears in its object name.
            if (Humanoid.EquippedWeapon != null && Humanoid.EquippedWeapon.name.Contains("Sword"))
            {
                if (GetComponent<Rigidbody2D>().velocity.magnitude > velocityThreshold)
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateReload()
        {
            // Reload is skipped while fire is held, so a reload never starts mid-burst.
            if (!Input.GetButton("Confirm"))
            {
                if (_humanoid.EquippedWeapon != null)
                {
                    // Auto reload for softlock issue
                    bool doAutoReload = (Time.timeSinceLevelLoad - lastShotTime > TIME_UNTIL_RELOAD) && !_humanoid.EquippedWeapon.NoAutoReload;
                    bool manualReload = Input.GetButtonDown("SpacemarineReload");

                    if (doAutoReload || manualReload)
                    {
                        // The click plays only for a clip that is not full and not already
                        // reloading; ReloadWeapon is still called every time.
                        if (!_humanoid.EquippedWeapon.FullClip && _humanoid.EquippedWeapon.Reloading == false)
                        {
                            AudioController.Instance.PlaySound("Gun_Click");
                        }
                        _humanoid.ReloadWeapon();
                    }
                }
            }
        }

        private bool IsInteracting()
        {
            InteractableObject interact = Cursor.instance.CurrentInteractable;
            // Only spacemarine interactables can block firing: weapon pickups block while
            // CanPickup holds, and others decide through BlockShooting.
            if (interact != null && interact is SpacemarineInteractable)
            {
                if (interact is WeaponInteractable)
                {
                    WeaponInteractable weapon = interact as WeaponInteractable;
                    return weapon.CanPickup();
                }
                else
                {
                    SpacemarineInteractable smi = interact as SpacemarineInteractable;
                    return smi.BlockShooting();
                }

            }
            return false;
        }

        private void UpdateAttack()
        {
            if (IsInteracting())
            {
                // Kept full while interacting, so the countdown starts only once the cursor
                // leaves.
                interactTimer = COOLDOWNTIME_AFTER_INTERACT;
            }
            else
            {
                interactTimer -= Time.deltaTime;
            }

            if (_humanoid.EquippedWeapon != null &&
                CanShoot())
            {
                if (Input.GetButton("Confirm") || (Input.GetButton("AltClick") && _humanoid.EquippedWeapon is DualSMGWeapon))
                {
                    // Without AutoFire a weapon fires only on the frame the button goes down; an
                    // AutoFire weapon is asked to shoot on every frame the button is held.
                    if (Input.GetButtonDown("Confirm") || (Input.GetButtonDown("AltClick") && _humanoid.EquippedWeapon is DualSMGWeapon) || _humanoid.EquippedWeapon.AutoFire)
                    {
                        lastShotTime = Time.timeSinceLevelLoad;
                        _humanoid.ShootWeapon();
                    }
                }
            }

            if (Input.GetButtonUp("Confirm") || Input.GetButtonUp("AltClick"))
            {
                // Releasing fire restarts the auto reload delay, so the reload comes 1.5 s after
                // the release.
                lastShotTime = Time.timeSinceLevelLoad;
            }
        }

        private bool CanShoot()
        {
            return !IsInteracting()
                && interactTimer <= 0
                && (SceneStateManager.instance == null || SceneStateManager.TimeSinceSceneReload > 0.5f);
        }
        
        
        private void UpdateLookPosition()
        {
            var lookPosition = Cursor.instance.transform.position;
            lookPosition.z = 0;
            if (IsSwordDashing())
            {
                // During a dash the aim point is 100 units ahead along the velocity, so the player
                // faces the dash direction.
                lookPosition = (Vector2)transform.position + GetComponent<Rigidbody2D>().velocity.normalized * 100;
            }
            else if (forceLookTarget.magnitude > 0)
            {
                lookPosition = forceLookTarget;
            }
            _humanoid.AimImmediate = IsSplitShooting();
            _humanoid.UpdateLookPosition(lookPosition, true);
        }

        private void UpdateMovement()
        {
            Vector3 movementDirection = Vector3.zero;

            // "EnterDoor" also serves as the move-up button.
            if (Input.GetButton("EnterDoor"))
            {
                movementDirection.y += 1;
            }

            if (Input.GetButton("MoveDown"))
            {
                movementDirection.y -= 1;
            }

            if (Input.GetButton("MoveLeft"))
            {
                movementDirection.x -= 1;
            }

            if (Input.GetButton("MoveRight"))
            {
                movementDirection.x += 1;
            }

            IsMoving = movementDirection.magnitude > 0;


            // Normalizing keeps diagonal speed equal to straight speed: (1, 1) becomes about
            // (0.71, 0.71).
            _humanoid.UpdateMovement(movementDirection.normalized);
			
        }
        
        #endregion End of private Methods
    }
}
