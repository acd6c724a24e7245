/*
 * Picks one of three child animators (front, back, side) from a movement vector, records the
 * facing, mirrors sprites through the sign of localScale.x and sets the active animator's walking
 * flag. A swap deactivates all three and activates the chosen one, so only it stays on. It then
 * lets subclasses react through OnAnimSetActive and asks any OverworldDialogue to refind its
 * references.
 */
using UnityEngine;
using FlashbackSorceress;

public class MultiDirectionalAnim : MonoBehaviour
{
	[Header("Anim References")]
	[SerializeField]
	protected Animator frontAnim;
	[SerializeField]
	protected Animator backAnim;
	[SerializeField]
	protected Animator sideAnim;
	[Header("Parameters")]
	[SerializeField]
	private bool invertLeftRight;
	[SerializeField]
	private bool flipFrontAndBackAnim;

	protected Animator activeAnim;
	private Facing facing;

	public Animator Anim
	{
		get { return activeAnim; }
	}

	public Facing Facing
	{
		get { return facing; }
	}

	private void Start()
	{
		// Starts with whichever Animator GetComponentInChildren finds first, until the first swap.
		activeAnim = GetComponentInChildren<Animator>();
	}

	public void AnimateMovement(Vector2 moveVector)
	{
		// Vertical wins only when |y| exceeds |x|, so a tie such as (1, 1) plays the side
		// animation facing right. A zero vector changes no animator or facing and only clears
		// walking.
		bool isVertical = Mathf.Abs(moveVector.y) > Mathf.Abs(moveVector.x);
		if (moveVector.y > 0 && isVertical)
		{
			SetAnimActive(backAnim);
			facing = Facing.Up;
		}
		else if (moveVector.y < 0 && isVertical)
		{
			SetAnimActive(frontAnim);
			facing = Facing.Down;
		}
		else if (moveVector.x > 0)
		{
			SetAnimActive(sideAnim);
			// Skipped when side and front share one Animator, so the front view is not mirrored
			// here.
			if (sideAnim != frontAnim)
			{
				sideAnim.transform.localScale = new Vector2(invertLeftRight ? -1 : 1, 1);
			}
			facing = Facing.Right;
		}
		else if (moveVector.x < 0)
		{
			SetAnimActive(sideAnim);
			if (sideAnim != frontAnim)
			{
				sideAnim.transform.localScale = new Vector2(invertLeftRight ? 1 : -1, 1);
			}
			facing = Facing.Left;
		}

		// Mirrors front and back together on horizontal movement; invertLeftRight swaps which
		// direction gets the negative scale.
		if (flipFrontAndBackAnim)
		{
			if (moveVector.x > 0)
			{
				Transform transform = frontAnim.transform;
				Vector3 scale = new Vector2(invertLeftRight ? -1 : 1, 1);
				backAnim.transform.localScale = scale;
				transform.localScale = scale;
			}
			else if (moveVector.x < 0)
			{
				Transform transform = frontAnim.transform;
				Vector3 scale = new Vector2(invertLeftRight ? 1 : -1, 1);
				backAnim.transform.localScale = scale;
				transform.localScale = scale;
			}
		}

		if (activeAnim != null)
		{
			activeAnim.SetBool("walking", moveVector != Vector2.zero);
		}
	}

	public void SetSpeed(float speed)
	{
		if (activeAnim != null)
		{
			activeAnim.speed = speed;
		}
	}

	public void SetSpeedForAllAnims(float speed)
	{
		if (frontAnim != null)
		{
			frontAnim.speed = speed;
		}
		if (backAnim != null)
		{
			backAnim.speed = speed;
		}
		if (sideAnim != null)
		{
			sideAnim.speed = speed;
		}
	}

	public void SetSortLayer(string layer)
	{
		foreach (SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>())
		{
			renderer.sortingLayerName = layer;
		}
	}

	protected virtual void OnAnimSetActive(Animator anim)
	{
		activeAnim = anim;
	}

	protected void SetAnimActive(Animator anim)
	{
		if (anim != activeAnim)
		{
			frontAnim.gameObject.SetActive(false);
			backAnim.gameObject.SetActive(false);
			sideAnim.gameObject.SetActive(false);
			anim.gameObject.SetActive(true);
			OnAnimSetActive(anim);
			OverworldDialogue dialogue = GetComponent<OverworldDialogue>();
			if (dialogue != null)
			{
				dialogue.RefindReferences();
			}
		}
	}
}
