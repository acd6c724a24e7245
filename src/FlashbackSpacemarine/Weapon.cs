/*
 * Models a gun that lies in the world as a physics object until equipped, then fires projectiles
 * with spread, bloom, a cooldown and clip-based reloading. Awake finds the child views, spawn
 * point and hand targets, fills the clip and ends with Drop, so a weapon starts out in its dropped
 * state. While equipped, Update eases the carry offset back, decays bloom and finishes a reload
 * once ReloadDuration has passed. Shoot spends rounds through SingleShot, starts a reload when the
 * clip empties and raises bloom. Equip and Drop swap the top and side views and the collider and
 * rigidbody state, and Throw drops the weapon, launches it and briefly ignores collisions with the
 * thrower.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
	public class Weapon : SaveLoadable
	{
		public string prefabName;

		[Header("Weapon")]
		public GameObject ProjectilePrefab;
		public Vector3 BaseCarryOffset;
		public Vector3 ShotCarryOffset;
		public bool AutoFire = false;
		public bool NoAutoReload = false;

		/// <summary>
		/// Each shot sets this to ShotCarryOffset and Update lerps it back to BaseCarryOffset,
		/// which gives a recoil kick.
		/// </summary>
		public Vector3 CarryOffset { get; protected set; }
		public virtual bool ForceNearCarry => false;
		public float MinNearCarryFactor = 0.5f;

		[Header("Visual")]
		public Color flareColor;
		public Sprite uiIcon;
		public Sprite uiAmmoIcon;
		public bool hideHands;
		public GameObject pickupHint;

		[Header("Effects References")]
		[SerializeField]
		private GameObject muzzleFlash;

		[SerializeField]
		private System.Collections.Generic.List<ParticleSystem> onFireParticles = new System.Collections.Generic.List<ParticleSystem>();

		[SerializeField]
		private LerpAlpha barrelHeat;

		public float uiAmmoScale = 1f;

		public float barrelHeatUpSpeed = 0.25f;

		public float kickbackIntensity = 1f;

		[Header("DPS Stats")]
		public int ShotsPerRound = 1;
		[Header("Accuracy")]
		public float ProjectileSpeed;
		public float ProjectileSpeedVariation;
		public AnimationCurve AccuracyCurve;
		public float BaseSpread;
		public float BloomDegreesPerShot;
		public float MaxBloomDegrees;
		/// <summary>
		/// _bloom is the extra spread in degrees that is applied now, and _targetBloom is what it
		/// eases toward; both decay to zero in UpdateBloom.
		/// </summary>
		private float _bloom;
		private float _targetBloom;
		/// <summary>
		/// Multiplied by deltaTime as the lerp rate in both bloom lerps.
		/// </summary>
		private float _bloomSmoothFactor = 10;
		public float BaseDamage;
		public int ClipSize;
		public float ReloadDuration;
		public float CoolDownDuration;
		public int casingsPerShot = 1;
		protected float _lastShotTime;
		protected bool _equipped;
		protected GameObject _topView;
		protected GameObject _sideView;
		protected Transform _bulletSpawnPoint;

		private ParticleSystem _casings;
		private Collider2D _casingsCollider;

		private Animator _animator;
		private int _reloadHash = Animator.StringToHash("Reload");
		private int _bounceHash = Animator.StringToHash("Bounce");

		protected int _loadedAmmo;
		protected int _reserveAmmo;
		protected bool _reloading;
		protected float _reloadStartTime;
		protected Transform _leftHandTarget;
		protected Transform _rightHandTarget;
		protected Animator _handPosAnim;
		private WaitForSeconds _ignoreHitWait;
		protected float _lastUnequipTime;
		private Coroutine _muzzleFlashRoutine;
		private Coroutine _particlesRoutine;

		[SerializeField]
		private string reloadSoundId;

		[Header("Audio")]
		[SerializeField]
		private string gunshotId = "gunfire";

		[SerializeField]
		private float gunshotPitchVariance;

		public Vector3 LeftHandPosition { get { return _leftHandTarget.position; } }
		public Vector3 RightHandPosition { get { return _rightHandTarget.position; } }

		public virtual Vector3 ProjectileSpawnPosition
		{
			get
			{
				if (_bulletSpawnPoint != null)
				{
					return _bulletSpawnPoint.transform.position;
				}
				// When there is no bullet_spawn_point child, the weapon's own origin is used.
				return transform.TransformPoint(Vector2.zero); // zero is top of top_view
			}
		}
		/// <summary>
		/// Reads 1 at full bloom, because Bloom caps the target at MaxBloomDegrees.
		/// </summary>
		public float CurrentNormalizedBloom { get { return _bloom / MaxBloomDegrees; } }
		public bool Equipped { get { return _equipped; } }
		public float Spread
		{
			get
			{
				// The curve is sampled at 1, so for example BaseSpread 2, bloom 3 and a curve
				// value of 0.5 give (2 + 3) * 0.5 = 2.5 degrees.
				float tilesFromRangeCenter = 1;
				float decayedAccuracy = AccuracyCurve.Evaluate(tilesFromRangeCenter);
				return (BaseSpread + _bloom) * decayedAccuracy;
			}
		}

		public float Damage
		{
			get
			{
				// With falloff at 1, Damage equals BaseDamage.
				float falloff = 1;
				return BaseDamage * falloff;
			}
		}

		/// <summary>
		/// Gets time Until the next shot. Cooldown to 0, represented as a value from [0, 1]
		/// </summary>
		public float NormalizedCooldownRemaining
		{
			// Example: with a 0.5 s cooldown and 0.2 s since the last shot, this is 1 - 0.4 = 0.6.
			// Clamp01 makes it exactly 0 once the cooldown has passed, which Shoot's == 0 test
			// relies on.
			get { return 1 - Mathf.Clamp01((Time.time - _lastShotTime) / CoolDownDuration); }
		}

		public float CooldownRemaining
		{
			get { return NormalizedCooldownRemaining * CoolDownDuration; }
		}

		public bool Reloading { get { return _reloading; } }
		public int LoadedAmmo { get { return _loadedAmmo; } set { _loadedAmmo = value; } }
		/// <summary>
		/// Uses exact equality, and Reload returns early when it is true.
		/// </summary>
		public bool FullClip { get { return _loadedAmmo == ClipSize; } }


		public float NormalizedReloadTime
		{
			get
			{
				// Guards against dividing by a zero duration.
				if (ReloadDuration == 0)
					return 0;
				return Mathf.Clamp01((Time.time - _reloadStartTime) / ReloadDuration);
			}
		}
		protected virtual void Awake()
		{
			CarryOffset = BaseCarryOffset;
			// top_view and side_view must exist, because .gameObject is read directly from Find.
			// Casings, the collision check and hand_positions are optional.
			_topView = transform.Find("top_view").gameObject;
			_bulletSpawnPoint = _topView.transform.Find("bullet_spawn_point");
			_sideView = transform.Find("side_view").gameObject;
			_animator = GetComponent<Animator>();

			Transform cs = transform.Find("casings");
			if (cs != null)
            {
				_casings = cs.GetComponent<ParticleSystem>();
            }
			Transform ccc = transform.Find("CasingsCollisionCheck");
			if (ccc != null)
            {
				_casingsCollider = ccc.GetComponent<Collider2D>();
            }
			_loadedAmmo = ClipSize;

			Transform hpt = transform.Find("hand_positions");
			if (hpt != null)
				_handPosAnim = hpt.GetComponent<Animator>();

			// Hand targets are looked up at the root first and under top_view second.
			_leftHandTarget = transform.Find("hand_positions/left");
			if (_leftHandTarget == null)
            {
				_leftHandTarget = transform.Find("top_view/hand_positions/left");
            }
			_rightHandTarget = transform.Find("hand_positions/right");
			if (_rightHandTarget == null)
			{
				_rightHandTarget = transform.Find("top_view/hand_positions/right");
			}

			_ignoreHitWait = new WaitForSeconds(0.5f);

			// Drop also unparents the weapon and stamps _lastUnequipTime.
			Drop();
		}

		protected virtual void Update()
		{
			if (InGameOptions.Paused)
				return;
			if (barrelHeat != null)
			{
				// Heat fades at 0.4 alpha per second even when the weapon is not equipped, so a
				// fully hot barrel cools in 2.5 s.
				barrelHeat.intendedAlpha = Mathf.Clamp(barrelHeat.intendedAlpha - 0.4f * Time.deltaTime, 0, 1);
			}

			if (_equipped)
			{
				CarryOffset = Vector3.Lerp(CarryOffset, BaseCarryOffset, Time.deltaTime * 5f);
				UpdateBloom();

				// The reload timer is checked only inside the equipped branch, so a dropped weapon
				// never finishes reloading.
				if (_reloading)
				{
					if (Time.time > _reloadStartTime + ReloadDuration)
					{
						CompleteReload();
					}
				}
			}

		}

		/// <summary>
		/// Returns true only when the cooldown has elapsed and at least one round is loaded. An
		/// empty clip instead starts a reload, or plays a click for the player if a reload is
		/// already running.
		/// </summary>
		public virtual bool Shoot(Humanoid shooter)
        {
			if (LoadedAmmo <= 0)
			{
				if (!Reloading)
                {
					Reload();
                }
                else
                {
					if (shooter.shooterType == ShooterType.Player)
					{
						AudioController.Instance.PlaySoundAtLimitedFrequency("Gun_Click", 0.2f, 1f, 1f, "_EmptyClip");
					}
				}
				return false;
			}

			// Firing during a reload cancels it, so a partly filled clip can keep shooting.
			if (Reloading && LoadedAmmo > 0)
            {
				CancelReload();
            }

			if (NormalizedCooldownRemaining == 0)
			{
				int shotNum = 1;
				// When two frames last longer than the cooldown, two rounds fire in one call. For
				// example, a 0.02 s cooldown at 0.016 s frames gives 0.032 > 0.02, so 2 rounds
				// fire.
				if (Time.unscaledDeltaTime * 2f > CoolDownDuration)
				{
					shotNum = 2;
				}
				// Pitch is spread evenly within half the variance on either side of 1.
				float gunshotPitch = 1f + CustomRandom.RandomBetween(-gunshotPitchVariance * 0.5f, gunshotPitchVariance * 0.5f);
				// Enemy shots play at 0.3 volume, and the frequency limit is keyed per shooter
				// type.
				AudioSource src = AudioController.Instance.PlaySoundAtLimitedFrequency(gunshotId, 0.1f, gunshotPitch, (shooter.shooterType == ShooterType.Player ? 1.0f : 0.3f), shooter.shooterType.ToString());
				if (src != null)
                {
					src.outputAudioMixerGroup = AudioController.Instance.GetMixerGroup("SpacemarineAudioMixer", "Gunshots");
				}

				CarryOffset = ShotCarryOffset;
				// With two shots and one round left only the first shot fires, so _loadedAmmo
				// never drops below zero.
				for (int i = 0; i < shotNum && _loadedAmmo > 0; i++)
				{
					Vector2 trajectory = Vector3.zero;
					// Each projectile in a round gets its own trajectory; only the last one drives
					// the camera shake.
					for (int j = 0; j < ShotsPerRound; j++)
					{
						trajectory = GetTrajectory();
						SingleShot(shooter, trajectory);
					}
					// Casings are emitted per round, not per projectile.
					TryEmitCasings(casingsPerShot);
					_loadedAmmo--;

					if (_loadedAmmo == 0)
					{
						Reload();
					}

					if (shooter.shooterType == ShooterType.Player)
					{
						// Pushes the camera opposite to the shot direction.
						SpacemarineCameraController.instance.ShakeInDirection(trajectory.normalized * -0.025f * kickbackIntensity);
					}

					if (muzzleFlash != null)
					{
						// The running flash is stopped so it cannot switch the new flash off early.
						if (_muzzleFlashRoutine != null)
							StopCoroutine(_muzzleFlashRoutine);
						_muzzleFlashRoutine = StartCoroutine(DoMuzzleFlash());
					}

					// The older coroutine is stopped so its pending Stop cannot cut off the new
					// burst.
					if (_particlesRoutine != null)
						StopCoroutine(_particlesRoutine);
					_particlesRoutine = StartCoroutine(DoParticles());

					if (barrelHeat != null)
					{
						barrelHeat.intendedAlpha = Mathf.Clamp(barrelHeat.intendedAlpha + barrelHeatUpSpeed, 0, 1);
					}
				}

				// The cooldown stamp and bloom apply once per call, even when two rounds fired.
				_lastShotTime = Time.time;
				Bloom();
				return true;
			}
			return false;
		}

		public void SetPickupHintShown(bool shown)
        {
			if (pickupHint != null)
				pickupHint.SetActive(shown);
        }

		/// <summary>
		/// Rotates transform.up around Z by an angle drawn uniformly from [-Spread, Spread].
		/// </summary>
		protected virtual Vector2 GetTrajectory()
		{
			//this makes randomness produced from units being slightly rotated away from the base of the gun, making the spread more believable.
			return Quaternion.AngleAxis(UnityEngine.Random.Range(-Spread, Spread), Vector3.forward) * transform.up;
		}

		/// <summary>
		/// Example: bloom 4, 3 per shot and a maximum of 6 give a target of min(7, 6) = 6.
		/// </summary>
		protected void Bloom()
		{
			// NOTE: we want the bloom before smoothing. 
			_targetBloom = Mathf.Min(_bloom + BloomDegreesPerShot, MaxBloomDegrees);
		}

		/// <summary>
		/// The prefab must carry a RayProjectile. Speed is ProjectileSpeed plus a random fraction
		/// of the variation, so it is never below ProjectileSpeed.
		/// </summary>
		protected virtual void SingleShot(Humanoid shooter, Vector3 trajectory)
		{
			GameObject projGO = Object.Instantiate(ProjectilePrefab);
			projGO.transform.parent = EnemyManager.instance.transform;
			RayProjectile projectileScript = projGO.GetComponent<RayProjectile>();
			projectileScript.Shoot(ProjectileSpawnPosition, trajectory, ProjectileSpeed + UnityEngine.Random.value * ProjectileSpeedVariation, Damage, shooter);
		}

		/// <summary>
		/// Skips casings while the check collider touches the OneWayPlatform layer; with no check
		/// collider, casings always emit.
		/// </summary>
		private void TryEmitCasings(int amount)
        {
			if (_casings != null)
            {
				if (_casingsCollider == null || !_casingsCollider.IsTouchingLayers(LayerMask.GetMask("OneWayPlatform")))
                {
					_casings.Emit(amount);
				}
			}
		}

		/// <summary>
		/// Plays every on-fire particle system and then stops them 0.5 s later.
		/// </summary>
		private IEnumerator DoParticles()
        {
			foreach (ParticleSystem p in onFireParticles)
            {
				p.Play();
			}

			yield return new WaitForSeconds(0.5f);

			foreach (ParticleSystem p in onFireParticles)
			{
				p.Stop();
			}
		}

		/// <summary>
		/// Flips the flash sprite vertically on each shot so consecutive flashes alternate, and
		/// shows it for 0.075 s.
		/// </summary>
		private IEnumerator DoMuzzleFlash()
        {
			System.Action playerLogic = delegate ()
			{
				SpriteRenderer muzzleSR = muzzleFlash.GetComponent<SpriteRenderer>();
				if (muzzleSR != null)
                {
					muzzleSR.flipY = !muzzleFlash.GetComponent<SpriteRenderer>().flipY;
				}
				muzzleFlash.SetActive(true);
				AnimatingSprite flashAnim = muzzleFlash.GetComponent<AnimatingSprite>();
				if (flashAnim != null)
				{
					flashAnim.StartFromBeginning();
				}
			};

			playerLogic();

			yield return new WaitForSeconds(0.075f);
			muzzleFlash.SetActive(false);
		}

		/// <summary>
		/// Does nothing if a reload is already running or the clip is full. The start time set here
		/// is what Update compares against ReloadDuration.
		/// </summary>
		public virtual void Reload()
		{
			if (_reloading || FullClip)
			{
				return;
			}

			if (_handPosAnim != null)
            {
				_handPosAnim.SetTrigger(_reloadHash);
			}
			_reloading = true;
			_reloadStartTime = Time.time;
		}

		private void CancelReload()
        {
			_reloading = false;
			// float.MinValue makes NormalizedReloadTime clamp to 1 after a cancel.
			_reloadStartTime = float.MinValue;
		}

		private void CompleteReload()
		{
			// Tops the clip up to ClipSize: for example, 3 of 12 left gives 9 added.
			int lackingRounds = (ClipSize - _loadedAmmo);
			ReloadClick();
			_loadedAmmo += lackingRounds;
			_reloading = false;
			AudioController.Instance.PlaySound(reloadSoundId);
		}

		/// <summary>
		/// Unlike CancelReload, this leaves _reloadStartTime as it was.
		/// </summary>
		public void InteruptReload()
		{
			_reloading = false;
		}

		private void ReloadClick()
        {
			if (_animator != null)
            {
				_animator.SetTrigger(_bounceHash);
			}
		}

		/// <summary>
		/// The target decays toward 0 while the bloom chases the target, both at the same rate, so
		/// bloom rises smoothly after a shot and then falls away.
		/// </summary>
		private void UpdateBloom()
		{
			_targetBloom = Mathf.Lerp(_targetBloom, 0, Time.deltaTime * _bloomSmoothFactor);
			_bloom = Mathf.Lerp(_bloom, _targetBloom, Time.deltaTime * _bloomSmoothFactor);
		}

		/// <summary>
		/// Turns off the collider and makes the rigidbody kinematic and asleep so physics stops
		/// moving the carried weapon; parenting it is left to the caller.
		/// </summary>
		public virtual void Equip()
		{
			_equipped = true;
			_topView.SetActive(true);
			_sideView.SetActive(false);
			SetLaserSightEnabled(true);
			GetComponent<Collider2D>().enabled = false;
			Rigidbody2D rb = GetComponent<Rigidbody2D>();
			rb.isKinematic = true;
			rb.Sleep();
			SetPickupHintShown(false);
		}

		public virtual void Drop()
		{
			_equipped = false;
			_topView.SetActive(false);
			_sideView.SetActive(true);
			GetComponent<Collider2D>().enabled = true;
			Rigidbody2D rb = GetComponent<Rigidbody2D>();
			rb.isKinematic = false;
			rb.WakeUp();
			_lastUnequipTime = Time.time;
			transform.SetParent(null);
		}

		/// <summary>
		/// Only hides the laser sight; the weapon stays equipped.
		/// </summary>
		public void Holster()
        {
			SetLaserSightEnabled(false);
		}

		public void SetLaserSightEnabled(bool doEnable)
        {
			// Searches inactive children too, so a hidden sight can be shown again.
			LaserSight ls = GetComponentInChildren<LaserSight>(true);
			if (ls != null)
            {
				ls.gameObject.SetActive(doEnable);
			}
        }

		/// <summary>
		/// Drop runs first so the rigidbody is dynamic before the random spin of up to ±100 and the
		/// velocity are applied.
		/// </summary>
		public virtual void Throw(Vector3 velocity, Collider2D ignoreThis)
		{
			Drop();
			GetComponent<Rigidbody2D>().angularVelocity = 100f * UnityEngine.Random.Range(-1f, 1f);
			GetComponent<Rigidbody2D>().velocity = velocity;
			StartCoroutine(TemporaryTriggerIgnore(ignoreThis));
		}

		public IEnumerator TemporaryTriggerIgnore(Collider2D ignoreThis)
		{
			// Takes the first Collider2D on this object or its children, and ignores contact with
			// the thrower for 0.5 s.
			Collider2D hitTriggerCol = GetComponentInChildren<Collider2D>();
			Physics2D.IgnoreCollision(ignoreThis, hitTriggerCol);
			yield return _ignoreHitWait;
			Physics2D.IgnoreCollision(ignoreThis, hitTriggerCol, false);
		}
	}
}
