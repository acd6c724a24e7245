/*
 * While the cursor hovers this object, the camera zooms in midway between the selected character
 * and the cursor. Whenever that character is walking, the camera switches back to following the
 * character. Ending the hover or switching characters restores the follow view and turns the
 * object off for one second.
 */
using UnityEngine;
using System.Collections;

public class CameraZoomInteractable : InteractableObject
{
	bool interacting;
	
	void Start ()
	{
		CharacterSelector.instance.SelectedCharacter += OnSwitchCharacter;
	}
	
	void Update ()
	{
		if(InGameOptions.Paused) return;
		
		if(interacting)
		{
			CheckCharacterMoving();
		}
	}
	
	void OnDestroy ()
	{
		CharacterSelector.instance.SelectedCharacter -= OnSwitchCharacter;
	}
	
	public override int GetPriority()
	{
		// Returns int.MinValue, the lowest value an int can hold.
		return int.MinValue;
	}

	public override void OnCursorEnter()
	{
		interacting = true;
		CheckCharacterMoving();
	}
	
	public override void OnCursorExit (bool wasDragOff)
	{
		interacting = false;
		ZoomOut();
		
		// Cancels a pending TurnOffThenTurnOn, so repeated exits restart the one-second pause
		// instead of stacking several of them.
		StopAllCoroutines();
		// Unity cannot start a coroutine on an inactive GameObject, so the re-enable timer is only
		// started while the object is active.
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(TurnOffThenTurnOn());	
		}
	}
	
	void ZoomIn ()
	{
		TavernCameraController.instance.SetZoom(4, 2);
		
		// zoom in towards center of 2 points
		float focusPoint = (CharacterSelector.instance.currentCharacter.transform.position.x + Cursor.instance.transform.position.x) / 2f;
		TavernCameraController.instance.SetFocusPoint(new Vector2(focusPoint, TavernCameraController.instance.transform.position.y), 2);
	}

	void ZoomOut ()
	{
		TavernCameraController.instance.SetZoom(5, 4);
		TavernCameraController.instance.FollowSelectedCharacter();
	}
	
	void CheckCharacterMoving ()
	{
		if(CharacterSelector.instance.currentCharacter.Movement.isMoving)
		{
			ZoomOut();
		}
		else
		{
			ZoomIn();
		}
	}

	void OnSwitchCharacter (Character c)
	{
		if(interacting)
		{
			// Passing false runs the same reset as a real exit, so a newly selected character is
			// not left in the previous character's zoom.
			OnCursorExit(false);
		}
	}
	
	IEnumerator TurnOffThenTurnOn ()
	{
		enabled = false;
		GetComponent<BoxCollider2D>().enabled = false;
		yield return new WaitForSeconds(1);
		enabled = true;
		GetComponent<BoxCollider2D>().enabled = true;	
	}
}
