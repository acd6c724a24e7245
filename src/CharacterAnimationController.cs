using UnityEngine;

/// <summary>
/// Drives a character's Animator on the same GameObject: walking, facing (by mirroring the x
/// scale), sitting, and the head and hand parts. Dialogue's [a:...] codes reach it by
/// SendMessage, so any parameterless method of a controller can be named by one.
/// </summary>
[RequireComponent(typeof(Animator))]
public class CharacterAnimationController : MonoBehaviour
{
	public CharacterHand leftHand;

	[SerializeField]
	protected HeadRotator head;

	/// <summary>
	/// Set on characters whose sitting animation faces the other way.
	/// </summary>
	public bool flipSittingAnimation;

	/// <summary>
	/// The surface played by the footstep keyframes.
	/// </summary>
	public FootstepSounds footstepSound = FootstepSounds.Wood;

	protected Facing facing = Facing.Right;

	private Animator anim;
	private SeatVolume seat;

	/// <summary>
	/// The Animator beside this controller, looked up on first use.
	/// </summary>
	protected Animator Anim
	{
		get
		{
			if (anim == null)
			{
				anim = GetComponent<Animator>();
			}
			return anim;
		}
	}

	/// <summary>
	/// The head, the serialized one or else the first HeadRotator below this object.
	/// </summary>
	public HeadRotator Head
	{
		get
		{
			if (head == null)
			{
				head = GetComponentInChildren<HeadRotator>();
			}
			return head;
		}
	}

	public Facing Facing
	{
		get { return facing; }
	}

	public bool Sitting
	{
		get { return seat != null; }
	}

	/// <summary>
	/// The seat the character sits on, or null.
	/// </summary>
	public SeatVolume Seat
	{
		get { return seat; }
	}

	/// <summary>
	/// The selected character's head follows the cursor.
	/// </summary>
	public virtual void Activate()
	{
		if (Head != null)
		{
			Head.TrackCursor();
		}
	}

	/// <summary>
	/// An unselected character's head follows the selected character.
	/// </summary>
	public virtual void Deactivate()
	{
		if (Head != null)
		{
			Head.TrackSelectedCharacter();
		}
	}

	/// <summary>
	/// Sets the "walking" and "speed" parameters; starting to walk gets up from a seat.
	/// </summary>
	public virtual void SetWalking(bool walking, float speed)
	{
		if (walking && Sitting)
		{
			StandUp();
		}

		Anim.SetBool("walking", walking);
		Anim.SetFloat("speed", speed);
	}

	/// <summary>
	/// Faces left by a negative x scale and right by a positive one; the head is told the side.
	/// </summary>
	public virtual void SetFacing(Facing facing)
	{
		this.facing = facing;

		if (facing == Facing.Left || facing == Facing.Right)
		{
			Vector3 scale = transform.localScale;
			scale.x = Mathf.Abs(scale.x) * (facing == Facing.Left ? -1f : 1f);
			transform.localScale = scale;

			if (Head != null)
			{
				Head.facingLeft = facing == Facing.Left;
			}
		}
	}

	/// <summary>
	/// Sits on the seat; immediate skips the sitting-down animation.
	/// </summary>
	public virtual void Sit(SeatVolume seat, bool immediate)
	{
		this.seat = seat;

		Anim.SetBool("walking", false);
		Anim.SetBool("sitting", true);
		if (immediate)
		{
			Anim.Play("sitting", 0);
		}
	}

	/// <summary>
	/// Sent by name (FightableEnemy) to pose the left hand.
	/// </summary>
	public void SetLeftHandSprite(CharacterHand.State state)
	{
		leftHand.SetHandState(state);
	}

	/// <summary>
	/// Leaves the seat.
	/// </summary>
	protected virtual void StandUp()
	{
		seat = null;

		Anim.SetBool("sitting", false);
	}

	/// <summary>
	/// Called from walk animation events on each planted foot.
	/// </summary>
	protected virtual void OnFootstepKeyframe()
	{
		AudioSource step = AudioController.Instance.PlayRandomSound("Footsteps_" + footstepSound.ToString(), true);
		step.volume = 0.25f;
	}
}
