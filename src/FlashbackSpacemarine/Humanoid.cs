/*
 * Drives a character's body each frame. Update scales the animators to the move speed and turns
 * the head and torso toward a smoothed look position. It then places the hand targets either at
 * unarmed rest points or on the equipped weapon's grip points. Movement comes from outside through
 * UpdateMovement, which sets physics velocity and leg animation; UpdateLegs also computes a torso
 * sway that UpdateBodyAim applies. Weapons move between equipped, holstered and thrown states, and
 * PickupWeapon throws whatever is already held.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace FlashbackSpacemarine {
	public class Humanoid : SaveLoadable {
		public event Action<Weapon> WeaponFired;
		[Header("Character")]
		public Sprite[] HandSprites;
		public string speakerId;
		public ShooterType shooterType;
		[HideInInspector]
		public bool weaponIdle = false;
		[HideInInspector]
		public bool torsoLocked = false;
		private const float WEAPON_THROW_SPEED = 10f;
		private Rigidbody2D _rigidBody2D;
		private PhysicsActor _physicsActor;

		private Vector3 _lookPosition;

		private Transform _head = null;
		private Transform _torso = null;

		private Transform _rightTarget = null;
		private Transform _leftTarget = null;

		private Transform _legs = null;
		private Transform _leftHandUnarmedTarget = null;
		private Transform _rightHandUnarmedTarget = null;

		private SpriteRenderer _leftHandSR = null;
		private SpriteRenderer _rightHandSR = null;

		private Animator _legAnimator = null;
		private Animator _armAnimator = null;
		private Animator _upperBodyAnimator = null;

		/// <summary>
		/// Degrees added to the torso on every aim update, set by UpdateLegs while the run
		/// animation plays.
		/// </summary>
		private float _torsoRunRotation = 0;

		private bool performingPush = false;
		private Collider2D pushCollider;

		private bool movementLocked;
		private bool movementFrozen;

		[Header("Weapons")]
		public Weapon EquippedWeapon;
		public Weapon HolsteredWeapon;

		[Header("Movement")]
		[SerializeField]
		private float _moveSpeed = BASE_MOVE_SPEED;
		private float _headSmoothLook = 15f;
		private float _torsoSmoothLook = 15f;
		/// <summary>
		/// The look point is never kept closer to the body than this.
		/// </summary>
		private float _minLookRadius = 1.5f;
		/// <summary>
		/// Look distance at which the weapon reaches its full carry offset.
		/// </summary>
		private float _nearCarryRadius = 3f;

		private float _lookPositionSmoothFactor = 20f;
		private float _legTurnSmoothFactor = 15f;

		private const float BASE_MOVE_SPEED = 7f;

		/// <summary>
		/// Degrees between the movement direction and the torso facing beyond which the legs turn
		/// to face the other way.
		/// </summary>
		private const float MAX_BACKWALK_DELTA = 120f;

		private int _runningHash = Animator.StringToHash("Running");

		public bool Unarmed {
			get { return EquippedWeapon == null;}
		}

		public bool Running {
			get {
				if (_physicsActor != null) {
					// Counts as running only above 1 unit per second. It is always false when no
					// PhysicsActor was added.
					return _physicsActor.GetComponent<Rigidbody2D>().velocity.magnitude > 1f;
				}

				return false;
			}
		}

		public Transform Torso {
			get { return _torso; }
		}

		public Quaternion TorsoRotation {
			get { return _torso.rotation; }
			set { _torso.rotation = value; }
		}

		public bool MovementLocked {
			get { return movementLocked;}
			set { movementLocked = value;}
		}

		public Vector2 LookPosition {
			get { return _lookPosition;}
		}

		public HumanoidLegs Legs {
			get {
				return _legs != null ? _legs.GetComponent<HumanoidLegs>() : null;
			}
		}

		private Vector3 LeftHandUnarmedIdlePos {
			get { return _leftHandUnarmedTarget.position; }
		}
		
		private Vector3 RightHandUnarmedIdlePos {
			get { return _rightHandUnarmedTarget.position; }
		}

		public float MoveSpeed {
			get { return _moveSpeed; }
			set { _moveSpeed = value;}
		}

		public bool AimImmediate { get; set; }

		private void Awake() {
			// The PhysicsActor is added only for a positive move speed. Without it, UpdateMovement
			// sets no velocity and push collisions do nothing.
			if (_moveSpeed > 0) {
				_physicsActor = gameObject.AddComponent<PhysicsActor>();
			}
			_rigidBody2D = GetComponent<Rigidbody2D>();

			_head = transform.Find("Body/torso/upper_body/head");
			_torso = transform.Find("Body/torso");

			_rightTarget = transform.Find("Body/right_target");
			_leftTarget = transform.Find("Body/left_target");

			// Body/torso and torso/unarmed_positions (with an Animator) must exist; the Find or
			// GetComponent on a missing one throws.
			_legs = _torso.Find("legs");

			if (_legs != null) {
				_legAnimator = transform.Find("Body/torso/legs").GetComponent<Animator>();
			}

			_leftHandUnarmedTarget = _torso.Find("unarmed_positions/left_hand_unarmed");
			_rightHandUnarmedTarget = _torso.Find("unarmed_positions/right_hand_unarmed");

			_armAnimator = _torso.Find("unarmed_positions").GetComponent<Animator>();

			Transform upperBody = transform.Find("Body/torso/upper_body");
			if (upperBody != null) {
				_upperBodyAnimator = upperBody.GetComponent<Animator>();
			}

			Transform leftHandSR = _torso.Find("left_arm/bicep/fore/hand/hand_sprite");
			if (leftHandSR != null) {
				_leftHandSR = leftHandSR.GetComponent<SpriteRenderer>();
			}

			Transform rightHandSr = _torso.Find("right_arm/bicep/fore/hand/hand_sprite");
			if (rightHandSr != null) {
				_rightHandSR = rightHandSr.GetComponent<SpriteRenderer>();
			}

			Transform pushColliderT = transform.Find("Body/PushCollider");
			if (pushColliderT != null) {
				pushCollider = pushColliderT.GetComponent<Collider2D>();
			}
		}

		private void Start()
		{
			// EquippedWeapon is cleared first, because PickupWeapon would otherwise throw it away.
			// The holstered weapon is picked up and re-holstered; HolsteredWeapon is nulled first
			// because HolsterWeapon needs an empty slot. Then the equipped one is picked up again.
			if (EquippedWeapon != null) {
				Weapon temp = EquippedWeapon;
				EquippedWeapon = null;

				if (HolsteredWeapon != null) {
					PickupWeapon(HolsteredWeapon);
					HolsteredWeapon = null;
					HolsterWeapon();
				}

				PickupWeapon(temp);
			}
		}

		private void Update() {
			if (InGameOptions.Paused) {
				return;
			}

			// For example, MoveSpeed 3.5 gives 0.5, so arms and upper body play at half speed and
			// legs at 0.375.
			SetAnimationSpeed(MoveSpeed / BASE_MOVE_SPEED);

			UpdateBodyAim(AimImmediate);

			if (Unarmed) {
				UpdateUnarmed();
			}
			else {
				UpdateArmed();
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (_physicsActor != null) {
				// Another humanoid's PushCollider entering pushes this one directly away from it
				// with force 50. The character's own collider is excluded.
				if (other.name == "PushCollider" && other != this.pushCollider) {
					Humanoid otherHuman = other.GetComponentInParent<Humanoid>();
					_physicsActor.AddForce((this.transform.position - otherHuman.transform.position).normalized * 50f);
				}
			}
		}

		public void ShootWeapon() {
			// Shooting is blocked when something is right in front of the body or the weapon is
			// idle. WeaponFired is raised only when Shoot reports a shot.
			if (EquippedWeapon != null && !InCloseProximity() && !weaponIdle) {
				if (EquippedWeapon.Shoot(this)) {
					if (_upperBodyAnimator != null) {
						_upperBodyAnimator.SetTrigger("Shoot");
					}

					if (WeaponFired != null) {
						WeaponFired(EquippedWeapon);
					}
				}
			}
		}

		public void PickupWeapon(Weapon weapon) {
			// drop old weapon
			if (EquippedWeapon != null) {
				ThrowWeapon();
			}

			EquippedWeapon = weapon;
			EquippedWeapon.transform.SetParent(transform);
			weapon.Equip();

			SetHandsShown(!weapon.hideHands);

			// No switch sound in the first half second of a level or for enemies.
			if (Time.timeSinceLevelLoad > .5f && shooterType != ShooterType.Enemy) AudioController.Instance.PlaySound("Switch_Weapons");

			// A UselessWeapon marks the holder idle, which turns off its laser and stops
			// ShootWeapon.
			if (weapon.GetComponent<UselessWeapon>()) {
				weaponIdle = true;
			}

			// update arms
			UpdateArmed();
		}

		public void ThrowWeapon() {
			if (EquippedWeapon != null) {
				if (EquippedWeapon.GetComponent<UselessWeapon>()) {
					weaponIdle = false;
				}

				if (EquippedWeapon.Reloading) {
					EquippedWeapon.InteruptReload();
				}

				SetHandsShown(true);

				// Launch velocity is the weapon's up direction times 10 plus the holder's current
				// velocity. The torso collider is passed along with it.
				EquippedWeapon.Throw((EquippedWeapon.transform.up * WEAPON_THROW_SPEED) +
									// inherit some of holders velocity
									(Vector3)_rigidBody2D.velocity, _torso.GetComponent<Collider2D>());

				EquippedWeapon = null;
			}
		}

		public void ReloadWeapon() {
			if (EquippedWeapon != null) {
				EquippedWeapon.Reload();
			}
		}

		public void HolsterWeapon() {
			// There is one holster slot; if it is taken, nothing changes and the weapon stays
			// equipped.
			if (EquippedWeapon != null && HolsteredWeapon == null) {
				HolsteredWeapon = EquippedWeapon;

				if (HolsteredWeapon.GetComponent<UselessWeapon>()) {
					weaponIdle = false;
				}

				HolsteredWeapon.Holster();

				HolsteredWeapon.transform.SetParent(_torso);
				// freeze it's rigidbody so it doesn't fall down because it's not parented to anything
				HolsteredWeapon.GetComponent<Rigidbody2D>().Sleep();

				// Holstered weapons sit at a fixed torso-local offset, turned 90 degrees.
				HolsteredWeapon.transform.localPosition = new Vector2(0, -0.25f);
				HolsteredWeapon.transform.localRotation = Quaternion.Euler(0, 0, 90);

				EquippedWeapon = null;
			}
		}

		public void UnHolsterWeapon() {
			if (HolsteredWeapon != null) {
				// wake up the rigidbody
				HolsteredWeapon.GetComponent<Rigidbody2D>().WakeUp();

				PickupWeapon(HolsteredWeapon);

				HolsteredWeapon = null;
			}
		}

		public void SetAnimationSpeed(float speed) {
			if (_legAnimator != null) {
				_legAnimator.speed = speed * .75f;
			}

			if (_armAnimator != null) {
				_armAnimator.speed = speed;
			}

			if (_upperBodyAnimator != null) {
				_upperBodyAnimator.speed = speed;
			}
		}

		public void SetAnimationTrigger(string trigger) {
			if (_legAnimator != null) {
				_legAnimator.SetTrigger(trigger);
			}

			if (_armAnimator != null) {
				_armAnimator.SetTrigger(trigger);
			}
		}

		public void FreezeMovement() {
			if (_physicsActor != null) {
				_physicsActor.Halt();
			}
			movementFrozen = true;
		}

		public void UnFreezeMovement() {
			movementFrozen = false;
		}

		public void UpdateMovement(Vector3 movement) {
			// Locked only zeroes the input, so velocity is set to zero. Frozen skips SetVelocity,
			// leaving the halt from FreezeMovement in place. In both cases the legs and arms see
			// zero movement and go idle.
			if (movementLocked || movementFrozen) {
				movement = Vector2.zero;
			}
			if (!movementFrozen) {
				if (_physicsActor != null) {
					_physicsActor.SetVelocity(movement.normalized * MoveSpeed);
				}
			}

			UpdateLegs(movement);
			UpdateArms(movement);
		}

		public void LookImmediate(Vector2 position) {
			UpdateLookPosition(position, true);
			UpdateBodyAim(true);
			UpdateArmed();
		}

		public void UpdateLookPosition(Vector3 targetLook, bool immediate = true) {
			// A target 0.5 units away with radius 1.5 is pushed out to 1.5 in the same direction.
			// A target exactly at the body has no direction and becomes the body position.
			if ((targetLook - transform.position).magnitude < _minLookRadius) {
				targetLook = transform.position + (targetLook - transform.position).normalized * _minLookRadius;
			}

			// The smoothed value is replaced by the raw target when immediate, which is the
			// default.
			_lookPosition = Vector3.Lerp(_lookPosition, targetLook, Time.deltaTime * _lookPositionSmoothFactor);
			if (immediate) {
				_lookPosition = targetLook;
			}
		}

		private void SetHandsShown(bool shown) {
			if (_leftHandSR != null && _rightHandSR != null) {
				_leftHandSR.enabled = _rightHandSR.enabled = shown;
			}
		}

		private bool InCloseProximity() {
			// Casts a 0.75-unit ray from the body toward the point from CustomMath.PolarOffset at
			// the torso angle plus 90. Any hit on the mask counts as blocked, except when a
			// DualSMGWeapon is held.
			Vector2 polar1 = CustomMath.PolarOffset(transform.position, 10f, _torso.eulerAngles.z + 90);

			if (Physics2D.Raycast(transform.position, polar1 - (Vector2)transform.position, 0.75f, GetProximityCheckMask()).transform != null) {
				if (EquippedWeapon == null || !(EquippedWeapon is DualSMGWeapon)) {
					return true;
				}
			}

			return false;
		}

		private LayerMask GetProximityCheckMask() {
			List<string> layers = new List<string>();

			// Each shooter type checks only the layers it should not fire into; any other type
			// gets an empty name list.
			switch (shooterType) {
			case ShooterType.Player:
				layers = new List<string> { "Ally", "Barrier", "PlayerPushable" };
				break;

			case ShooterType.Ally:
				layers = new List<string> { "Player", "Barrier" };
				break;

			case ShooterType.Enemy:
				layers = new List<string> { "Barrier" };
				break;
			}

			return LayerMask.GetMask(layers.ToArray());
		}

		private void UpdateBodyAim(bool immediate = false) {
			if (_head != null) {
				_head.up = Vector3.Lerp(_head.up, (_lookPosition - _head.position).normalized, immediate ? 1f : Time.deltaTime * _headSmoothLook);

				if (!immediate) {
					// The head's local angle is snapped: values between 180 and 290 go to 290, and
					// values between 70 and 180 go to 70. This clamp is skipped for immediate
					// aiming.
					float rot = CustomMath.WrapAngle(_head.localEulerAngles.z);
					if (rot < 290 && rot > 180) {
						_head.localEulerAngles = new Vector3(_head.localEulerAngles.x, _head.localEulerAngles.y, 290f);
					}
					else if (rot > 70 && rot < 180) {
						_head.localEulerAngles = new Vector3(_head.localEulerAngles.x, _head.localEulerAngles.y, 70f);
					}
				}

				if (!torsoLocked) {
					// The torso follows the head's direction, then adds the run sway on top.
					_torso.up = Vector3.Lerp(_torso.up, _head.up, immediate ? 1f : Time.deltaTime * _torsoSmoothLook);
					_torso.Rotate(Vector3.forward * _torsoRunRotation);
				}
			}

			if (_head != null) {
				FixRot(_head);
			}
			FixRot(_torso);
		}

		/// <summary>
		/// Setting up from a lerped vector can leave x or y rotation behind; this keeps rotation
		/// purely about z.
		/// </summary>
		private void FixRot(Transform t) {
			Vector3 r = t.eulerAngles;
			r.x = 0;
			r.y = 0;
			t.eulerAngles = r;
		}

		private void UpdateUnarmed() {
			if (_rightTarget != null) {
				_rightTarget.position = RightHandUnarmedIdlePos;
			}

			if (_leftTarget != null) {
				_leftTarget.position = LeftHandUnarmedIdlePos;
			}

			if (_leftHandSR != null) {
				_leftHandSR.transform.localRotation = Quaternion.Euler(0, 0, 0);
			}

			if (_rightHandSR != null) {
				_rightHandSR.transform.localRotation = Quaternion.Euler(0, 0, 0);
			}

			// Unarmed, the left hand always shows the closed sprite.
			ShowLeftHandOpen(false);
		}
		
		private void UpdateArmed() {
			if (EquippedWeapon == null) {
				return;
			}

			float weaponDistanceRatio = 0f;
			if (EquippedWeapon.ForceNearCarry) {
				weaponDistanceRatio = 0f;
			}
			else {
				weaponDistanceRatio = Mathf.Min((_lookPosition - transform.position).magnitude / _nearCarryRadius, 1);
			}
			
			EquippedWeapon.SetLaserSightEnabled(!weaponIdle);
			if (weaponIdle) {
				EquippedWeapon.transform.eulerAngles = _torso.rotation.eulerAngles;
			}
			else {
				EquippedWeapon.transform.up = _lookPosition - EquippedWeapon.transform.position;
			}

			// check if there's anything in front of the player's head
			if (InCloseProximity() || weaponIdle) {
				// When blocked or idle, the weapon is turned 90 degrees, pulled to its nearest
				// carry offset, and the hands are tilted 45 degrees each way.
				EquippedWeapon.transform.eulerAngles = new Vector3(0f, 0f, EquippedWeapon.transform.eulerAngles.z + 90);
				weaponDistanceRatio = 0f;
				if (_leftHandSR != null) {
					_leftHandSR.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);
				}

				if (_rightHandSR != null) {
					_rightHandSR.transform.localRotation = Quaternion.Euler(0, 0, 45);
				}
			}
			else {
				if (_leftHandSR != null) {
					_leftHandSR.transform.localRotation = Quaternion.Euler(0, 0, 0);
				}

				if (_rightHandSR != null) {
					_rightHandSR.transform.localRotation = Quaternion.Euler(0, 0, 0);
				}
			}

			float dynCarryDist = Mathf.Lerp(EquippedWeapon.MinNearCarryFactor, 1f, weaponDistanceRatio);

			// The carry offset is in torso space, so it turns with the torso.
			EquippedWeapon.transform.position = transform.position + _torso.TransformVector(EquippedWeapon.CarryOffset * dynCarryDist);
			// Drops any x or y rotation left by setting up.
			EquippedWeapon.transform.eulerAngles = new Vector3(0f, 0f, EquippedWeapon.transform.eulerAngles.z);

			if (_rightTarget != null) {
				_rightTarget.position = EquippedWeapon.RightHandPosition;
			}

			if (_leftTarget != null) {
				_leftTarget.position = EquippedWeapon.LeftHandPosition;
			}

			ShowLeftHandOpen(EquippedWeapon.Reloading);
		}

		private void ShowLeftHandOpen(bool open) {
			// HandSprites index 0 is closed and 1 is open; with fewer than two entries the sprite
			// is left unchanged.
			if (_leftHandSR != null && HandSprites.Length > 1) {
				_leftHandSR.sprite = HandSprites[open == true ? 1 : 0];
			}
		}

		public void SetRightHandSprite(Sprite sprite) {
			_rightHandSR.sprite = sprite;
		}

		private void UpdateArms(Vector3 movement) {
			if (_armAnimator != null) {
				_armAnimator.SetBool(_runningHash, movement.sqrMagnitude != 0);
			}
		}

		private void UpdateLegs(Vector3 movement) {
			_legAnimator.SetBool(_runningHash, movement.sqrMagnitude != 0);

			Vector3 normalizedMovement = new Vector3(movement.x, movement.y).normalized;
			float flip = 1f;

			// For example, with the torso at 0 and movement straight down at 180, the gap of 180
			// is over 120, so the legs point against the movement and walk backwards.
			if (Mathf.Abs(Mathf.DeltaAngle(Quaternion.FromToRotation(Vector3.up, normalizedMovement).eulerAngles.z, _torso.eulerAngles.z)) > MAX_BACKWALK_DELTA) {
				flip = -1;
			}

			_legs.up = Vector3.Lerp(_legs.up, normalizedMovement * flip, Time.deltaTime * _legTurnSmoothFactor);

			// Setting up can flip the legs about y; this clears it.
			if (_legs.eulerAngles.y != 0) {
				Vector3 eulers = _legs.eulerAngles;
				eulers.y = 0;
				_legs.eulerAngles = eulers;
			}

			var currentState = _legAnimator.GetCurrentAnimatorStateInfo(0);

			bool dual = EquippedWeapon != null && EquippedWeapon is DualSMGWeapon;

			if (currentState.shortNameHash == _runningHash && !dual) {
				// One sway cycle per run loop, within ±0.75 degrees. For example, normalizedTime
				// 0.1 gives sin(0.5π) = 1, so 0.75. Dual SMGs get no sway.
				_torsoRunRotation = Mathf.Sin((currentState.normalizedTime + .15f) * Mathf.PI * 2) * 0.75f;
			}
			else {
				_torsoRunRotation = 0;
			}
		}

		public Humanoid()
		{
		}
	}
}
