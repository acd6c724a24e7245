/*
 * Moves the character horizontally in LateUpdate from the MoveLeft and MoveRight buttons. Movement
 * is limited by the two blocked flags and the camera bounds. Two coroutines move it by script:
 * PushToPosition glides to a point, and WalkUntilNotOverlapping walks away from a shrunken
 * character. They share controlsEnabled and the blocked flags with the input path, and each one
 * starts by stopping the other.
 */
using UnityEngine;
using System.Collections;

public class CharacterMovement : MonoBehaviour
{
	[HideInInspector]
	public bool leftMovementBlocked;
	[HideInInspector]
	public bool rightMovementBlocked;
	
	public bool isMoving;
	
	[SerializeField]
	private float moveSpeed = 2f;
	
	public CharacterAnimationController animController;
	
	
	bool controlsEnabled = true;
	
	void LateUpdate ()
	{
		if(InGameOptions.Paused) return;

		// move faster while the skip key is held
		float moveSpeed = this.moveSpeed;
		// For example, a moveSpeed of 2 becomes 6 units per second.
		if(S6Debug.SkipKeyHeld()) moveSpeed *= 3;
		
		if(controlsEnabled)
		{
			// Holding both buttons fails both branches, so the character stops.
			if(Input.GetButton("MoveLeft") && !Input.GetButton("MoveRight") && IsInBounds(true) && !leftMovementBlocked)
			{
				// Player movement cancels any scripted move that is still running.
				StopAllCoroutines();
				
				transform.position = new Vector2(transform.position.x +  Time.deltaTime*(-moveSpeed), transform.position.y);
				animController.SetWalking(true, moveSpeed);
				animController.SetFacing(Facing.Left);
				isMoving = true;
			}
			else if(Input.GetButton("MoveRight") && !Input.GetButton("MoveLeft") && IsInBounds(false) && !rightMovementBlocked)
			{
				StopAllCoroutines();
				
				transform.position = new Vector2(transform.position.x + Time.deltaTime*moveSpeed, transform.position.y);
				animController.SetWalking(true, moveSpeed);
				animController.SetFacing(Facing.Right);
				isMoving = true;
					
			}
			else
			{
				animController.SetWalking(false, Character.GROUND_OFFSET);
				isMoving = false;
			}
		}
	}
	
	public void SetPosition (Vector2 position)
	{
		transform.position = position;
	}
	
	public void SetMovementBlocked (bool blocked)
	{
		leftMovementBlocked = blocked;	
		rightMovementBlocked = blocked;
	}
	
	public void PushToPosition (Vector2 position, float speed, bool lockMovement = false)
	{
		PushToPosition(position, speed, 0f, null, lockMovement);
	}
	
	public void PushToPosition (Vector2 position, float speed, float acceleration, System.Action callback, bool lockMovement = false)
	{
		// StopAllCoroutines can kill a walk-away before it restores controlsEnabled, so controls
		// are turned back on here first.
		controlsEnabled = true;
		StopAllCoroutines();
		StartCoroutine(DoPushToPosition(position, speed, acceleration, callback, lockMovement));	
	}
	
	IEnumerator DoPushToPosition(Vector2 position, float speed, float acceleration, System.Action callback, bool lockMovement)
	{
		// Input stays blocked for the whole push.
		leftMovementBlocked = true;
		rightMovementBlocked = true;
		
		Vector2 originalPosition = transform.position;
		// The direction from the start point decides which axis tests keep the loop going. For
		// example, moving from (0,0) to (3,0) loops while x < 3.
		Vector2 trajectory = (position - originalPosition).normalized;
			
		float adjustedSpeed = speed;
		
        while((trajectory.x > 0 && transform.position.x < position.x) ||
            (trajectory.x < 0 && transform.position.x > position.x) ||
            (trajectory.y > 0 && transform.position.y < position.y) ||
            (trajectory.y < 0 && transform.position.y > position.y))
        {
        	adjustedSpeed += acceleration;
        	// The step points at the target again each frame, and acceleration is added once per
        	// frame.
        	transform.position = (Vector2)transform.position + (position-(Vector2)transform.position).normalized*adjustedSpeed* Time.deltaTime;
        	
        	yield return new WaitForEndOfFrame();
        }
        
        // Snaps to the exact target to remove any overshoot from the last step.
        transform.position = position;
        
        
        // With lockMovement set, both flags stay true until something calls
        // SetMovementBlocked(false).
        if(!lockMovement)
        {
			leftMovementBlocked = false;
			rightMovementBlocked = false;
		}
		
		if(callback != null) callback();
	}
	
	public void WalkUntilNotOverlapping (CharacterOverlapEffect otherCharacterOverlap)
	{
		StopAllCoroutines();
		StartCoroutine( DoWalkUntilNotOverlapping(otherCharacterOverlap) );	
	}
	
	IEnumerator DoWalkUntilNotOverlapping (CharacterOverlapEffect otherCharacterOverlap)
	{
		controlsEnabled = false;
				
		animController.SetWalking(true, moveSpeed);
		
		// Walks away from the other character: if it is to the left, walkDir is 1 and the walk
		// goes right.
		float walkDir = otherCharacterOverlap.transform.position.x < transform.position.x ? 1 : -1;
		
		// 0 is chosen when walking left and 1 when walking right; afterwards the opposite value
		// turns the character back toward the other one.
		animController.SetFacing ((Facing)(walkDir < 0 ? 0 : 1));
		
		// The walk lasts until the other character's IsScaledDown is cleared, which ScaleUp does
		// when their triggers separate. Camera bounds are not checked on this path.
		while(otherCharacterOverlap.IsScaledDown)
		{
			transform.position = new Vector2(transform.position.x + Time.deltaTime*moveSpeed*walkDir, transform.position.y);
			yield return new WaitForEndOfFrame();
		}
		
		animController.SetFacing ((Facing)(walkDir < 0 ? 1 : 0));
		animController.SetWalking(false, Character.GROUND_OFFSET);
		
		yield return new WaitForSeconds(0.25f);
		
		controlsEnabled = true;
	}
	
	/// <summary>
	/// Keeps the collider's half-width inside the camera bounds. For example, with LeftBound -10
	/// and extents.x 0.5, moving left is allowed while x &gt; -9.5. Without a camera controller,
	/// both sides are allowed.
	/// </summary>
	bool IsInBounds (bool leftBound)
	{
		if(TavernCameraController.instance)
		{
			if(leftBound)
			{
				return transform.position.x > TavernCameraController.instance.LeftBound +GetComponent<BoxCollider2D>().bounds.extents.x;
			}
			else return transform.position.x < TavernCameraController.instance.RightBound  -GetComponent<BoxCollider2D>().bounds.extents.x;
		}
		
		return true;
	}
}
