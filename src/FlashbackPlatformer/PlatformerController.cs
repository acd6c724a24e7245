using UnityEngine;
using Prime31;

namespace FlashbackPlatformer
{
	/// <summary>
	/// The player of the platformer flashback. Runs on "MoveLeft"/"MoveRight" and jumps on
	/// "Confirm", unless the cursor is over a PlatformerInteractable (the press is then its click), moving through a CharacterController2D under gravity. Tells the
	/// PlatformerCollidables it touches and the LivingPlatform it stands on, counts coins, bounces
	/// off stomped enemies and is knocked back when hurt.
	/// </summary>
	[RequireComponent(typeof(CharacterController2D))]
	[RequireComponent(typeof(Animator))]
	public class PlatformerController : MonoBehaviour
	{
		public static PlatformerController instance;

		[Header("Movement")]
		public float runSpeed = 6f;
		[SerializeField] private float gravity = -30f;
		[SerializeField] private float jumpHeight = 3f;
		[SerializeField] private float groundDamping = 20f;
		[SerializeField] private float inAirDamping = 5f;

		[Header("Hits")]
		[SerializeField] private float stompBounceHeight = 1.5f;
		[SerializeField] private Vector2 knockbackVelocity = new Vector2(8f, 8f);
		[SerializeField] private float knockbackTime = 0.3f;
		[SerializeField] private float recoilSpeed = 4f;
		[SerializeField] private Vector2 launchVelocity = new Vector2(6f, 25f);

		/// <summary>
		/// Off for characters driven from code (FPP's PlatformerEntity), which call
		/// HandleLateralMovement and Jump themselves.
		/// </summary>
		[Header("Input")]
		[SerializeField] private bool inputControlled = true;

		[Header("Hands")]
		[SerializeField] private CharacterHand leftHand;

		[Header("Sound Effects")]
		[SerializeField] private string jumpSound;
		[SerializeField] private string stompSound;

		[HideInInspector] public bool movementLocked;
		[HideInInspector] public bool jumpLocked;
		[HideInInspector] public bool invincible;
		[HideInInspector] public bool forceMoveRight;

		/// <summary>
		/// Seconds left during which jump input is ignored.
		/// </summary>
		[HideInInspector] public float disableJumpTimer;

		/// <summary>
		/// The Animator on this object; it receives SetLeftHandSprite through this controller.
		/// </summary>
		[HideInInspector] public Animator anim;

		private CharacterController2D controller2D;
		private Vector3 velocity;
		private float horizontalInput;
		private float knockbackTimer;
		private Collider2D groundCollider;
		private LivingPlatform currentPlatform;
		private float lastTouchedX;

		public CharacterController2D Controller2D
		{
			get { return controller2D; }
		}

		public bool Grounded
		{
			get { return controller2D.isGrounded; }
		}

		public int CoinCount { get; set; }

		private void Awake()
		{
			instance = this;
			anim = GetComponent<Animator>();
			controller2D = GetComponent<CharacterController2D>();
			controller2D.onControllerCollidedEvent += OnControllerCollided;
			controller2D.onTriggerEnterEvent += OnTouchEnter;
			controller2D.onTriggerExitEvent += OnTouchExit;
		}

		private void Update()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			disableJumpTimer -= Time.deltaTime;
			knockbackTimer -= Time.deltaTime;

			if (forceMoveRight)
			{
				HandleLateralMovement(false, true);
			}
			else if (inputControlled)
			{
				if (movementLocked)
				{
					HandleLateralMovement(false, false);
				}
				else
				{
					HandleLateralMovement(Input.GetButton("MoveLeft"), Input.GetButton("MoveRight"));

					bool jumpPressed = Input.GetButtonDown("Confirm") && !(Cursor.instance != null && Cursor.instance.CurrentInteractable is PlatformerInteractable);
					if (jumpPressed && Grounded && !jumpLocked && disableJumpTimer <= 0f)
					{
						Jump();
					}
				}
			}

			ApplyMovementToController();
		}

		/// <summary>
		/// Sets the run direction; right wins when both are held. Facing follows the direction.
		/// </summary>
		public void HandleLateralMovement(bool left, bool right)
		{
			if (right)
			{
				horizontalInput = 1f;
				SetFacing(Facing.Right);
			}
			else if (left)
			{
				horizontalInput = -1f;
				SetFacing(Facing.Left);
			}
			else
			{
				horizontalInput = 0f;
			}
		}

		/// <summary>
		/// Leaves the ground with the speed that reaches jumpHeight.
		/// </summary>
		public void Jump()
		{
			velocity.y = Mathf.Sqrt(2f * jumpHeight * -gravity);
			anim.SetTrigger("jump");
			AudioController.Instance.PlaySound(jumpSound);
		}

		/// <summary>
		/// Eases the run speed toward the input, adds gravity and moves the controller by one
		/// frame, then updates the platform stood on.
		/// </summary>
		public void ApplyMovementToController()
		{
			if (knockbackTimer <= 0f)
			{
				float damping = Grounded ? groundDamping : inAirDamping;
				velocity.x = Mathf.Lerp(velocity.x, horizontalInput * runSpeed, Time.deltaTime * damping);
			}
			velocity.y += gravity * Time.deltaTime;

			groundCollider = null;
			controller2D.move(velocity * Time.deltaTime);

			// Blocked sides and floors take away the speed into them.
			if (controller2D.collisionState.below || controller2D.collisionState.above)
			{
				velocity.y = 0f;
			}
			if (controller2D.collisionState.left || controller2D.collisionState.right)
			{
				velocity.x = 0f;
			}

			UpdatePlatform(Grounded ? groundCollider : null);

			anim.SetBool("grounded", Grounded);
			anim.SetFloat("speed", Mathf.Abs(velocity.x));
		}

		private void UpdatePlatform(Collider2D ground)
		{
			LivingPlatform platform = ground != null ? ground.GetComponentInParent<LivingPlatform>() : null;
			if (platform == currentPlatform)
			{
				return;
			}

			LivingPlatform previous = currentPlatform;
			currentPlatform = platform;
			if (previous != null)
			{
				previous.OnPlatformerJumpOff();
			}
			if (platform != null)
			{
				platform.OnPlatformerLandOn();
			}
		}

		private void OnControllerCollided(RaycastHit2D hit)
		{
			if (hit.normal.y > 0.5f)
			{
				groundCollider = hit.collider;
			}
		}

		private void OnTouchEnter(Collider2D other)
		{
			PlatformerCollidable collidable = other.GetComponent<PlatformerCollidable>();
			if (collidable != null)
			{
				lastTouchedX = other.transform.position.x;
				collidable.OnCollision();
			}
		}

		private void OnTouchExit(Collider2D other)
		{
			PlatformerCollidable collidable = other.GetComponent<PlatformerCollidable>();
			if (collidable != null)
			{
				collidable.OnCollisionExit();
			}
		}

		/// <summary>
		/// A head hit bounces the player up; a body hit knocks them away from the enemy and costs
		/// a life.
		/// </summary>
		public void HandleEnemyCollision(bool headHit)
		{
			if (headHit)
			{
				velocity.y = Mathf.Sqrt(2f * stompBounceHeight * -gravity);
				AudioController.Instance.PlaySound(stompSound);
			}
			else
			{
				Knockback(lastTouchedX > transform.position.x);
				if (LivesManager.instance != null)
				{
					LivesManager.instance.LoseLife();
				}
			}
		}

		/// <summary>
		/// Throws the player up and to the left or right; input does not steer until it ends.
		/// </summary>
		public void Knockback(bool left)
		{
			velocity = new Vector3((left ? -1f : 1f) * knockbackVelocity.x, knockbackVelocity.y, 0f);
			knockbackTimer = knockbackTime;
		}

		/// <summary>
		/// Pushes the player back against the way a shot was fired.
		/// </summary>
		public void Recoil(bool facingRight)
		{
			velocity.x = (facingRight ? -1f : 1f) * recoilSpeed;
			knockbackTimer = knockbackTime;
		}

		public void TakeDamage()
		{
			anim.SetTrigger("takehit");
		}

		/// <summary>
		/// The big jump of the boarding level's cannon and finale.
		/// </summary>
		public void Launch()
		{
			velocity = launchVelocity;
			anim.SetTrigger("jump");
		}

		/// <summary>
		/// The height a jump rises before falling back.
		/// </summary>
		public float GetFallDistance()
		{
			return jumpHeight;
		}

		/// <summary>
		/// Mirrors the x scale: positive faces right.
		/// </summary>
		public void SetFacing(Facing facing)
		{
			Vector3 scale = transform.localScale;
			scale.x = Mathf.Abs(scale.x) * (facing == Facing.Left ? -1f : 1f);
			transform.localScale = scale;
		}

		/// <summary>
		/// Sent to the Animator's object by FightableEnemy to raise a fist.
		/// </summary>
		private void SetLeftHandSprite(CharacterHand.State state)
		{
			leftHand.SetHandState(state);
		}
	}
}
