/*
 * Breaks the tavern floor when the Fighter walks in while a SecretPieGrabbable sits in tableSlot.
 * The boards fall with sound and a delayed camera shake, then a reaction sequence blocks movement,
 * flashes lightning and runs two dialogue events. Only after that is the board interactable
 * enabled. Each of the three strikes on the boards advances a flashback transition and a board
 * animation, and the third one disables the interactable for good.
 */
using UnityEngine;
using System;
using System.Collections;

public class FallingBoardsVolume : CharacterCollisionVolume {

	[SerializeField]
	private Animator anim;
	[SerializeField]
	private BoxCollider2D stopVolume;
	[SerializeField]
	private SendMessageUpInteractable interactable;
	[SerializeField]
	private ObjectSlot tableSlot;
	[SerializeField]
	private GameObject bigLightning;
	[SerializeField]
	private Collider2D letterInteractable;

	/// <summary>
	/// Counts strikes from 1 to 3 and selects the flashback and animation for each.
	/// </summary>
	private int strikeIndex = 0;

	private void Start()
	{
		// Disabled until FighterReactionSequence ends, so the boards cannot be struck early.
		interactable.enabled = false;
	}

	protected override void OnCharacterCollision(Character character) {
		if (tableSlot.currentObject != null && tableSlot.currentObject is SecretPieGrabbable && CharacterSelector.instance.currentCharacter.type == Character.Type.Fighter) {

			stopVolume.enabled = true;
			// Turning off this volume's own collider makes the collapse run once, and stopVolume
			// takes over blocking the character.
			GetComponent<BoxCollider2D> ().enabled = false;
			anim.SetTrigger ("fall");

			AudioController.Instance.PlaySound ("Ceiling_CaveIn");
			AudioController.Instance.PlaySound ("wood_break_2");

			CustomCoroutine.WaitThenExecute (0.5f, StartCamShake);

			StartCoroutine (FighterReactionSequence ());
		}
	}

	private IEnumerator FighterReactionSequence () {
        if(letterInteractable != null)
        {
            letterInteractable.enabled = false;
        }

		DialogueHandler.instance.Interrupt ();

		CharacterSelector.instance.currentCharacter.Movement.SetMovementBlocked (true);
		CharacterSelector.instance.currentCharacter.Dialogue.face.SetEmotion (CharacterFace.Emotion.Quiet);
		CharacterSelector.instance.currentCharacter.GetComponentInChildren<HeadRotator> ().TrackCursorLookingForward ();

		bigLightning.SetActive (true);
		AudioController.Instance.PlaySound("lightning_clap");
		// Fading out to white over 0.75 s and fading back in after 0.3 s gives the lightning
		// flash.
		TavernCameraController.instance.Effects.FadeOut(Color.white, 0.75f);

		yield return new WaitForSeconds (0.3f);

		TavernCameraController.instance.Effects.FadeIn(Color.white, 0.5f);
		bigLightning.SetActive (false);

		yield return new WaitForSeconds (4f);

		DialogueHandler.instance.RunEventForCurrentCharacter ("FighterFallingBoardsOptional");

		// Waits for the optional dialogue to finish before the required one starts, so the two do
		// not overlap.
		while (DialogueHandler.instance.interactionOccurring) {
			yield return new WaitForEndOfFrame ();
		}

		yield return new WaitForSeconds(0.5f);

		DialogueHandler.instance.RunEventForCurrentCharacter ("FighterFallingBoards");
		interactable.enabled = true;
	}

	private void StartCamShake()
	{
		TavernCameraController.instance.ShakeCamera (0.25f, 0.07f, 3.5f, 0.75f);
	}

	private void OnInteracted (SendMessageUpInteractable interactable) {
		StrikeBoards ();
		// After strikes 1 and 2, the interactable is off for 0.75 s between strikes. After strike
		// 3 it is not re-enabled, because StrikeBoards has already turned it off.
		if (strikeIndex < 3) StartCoroutine (DoDisableInteractable (interactable));
	}

	private void StrikeBoards () {
        CharacterSelector.instance.currentCharacter.GetComponentInChildren<HeadRotator> ().TrackCursorLookingForward ();

        AudioController.Instance.PlaySound("wood_break_1");
        // Random pitch between 0.9 and 1.1.
        AudioController.Instance.PlaySoundWithPitch("Wood_Punch", (UnityEngine.Random.value * 0.2f) + 0.9f);
		// The cast needs the current character's controller to be a FighterAnimationController,
		// which the Fighter check made before the boards fell.
		FighterAnimationController fighter = (FighterAnimationController)CharacterSelector.instance.currentCharacter.animationController;
        fighter.Strike();

        strikeIndex++;

		switch (strikeIndex) {
		case 1:
			FlashbackManager.instance.IncrementalFlashbackTransition1 ();
			anim.SetTrigger ("strike1");
			// From the first strike on, horizontal movement stays blocked, so the character stays
			// at the boards.
			CharacterSelector.instance.currentCharacter.Movement.leftMovementBlocked = true;
			CharacterSelector.instance.currentCharacter.Movement.rightMovementBlocked = true;
			break;
		case 2:
			FlashbackManager.instance.IncrementalFlashbackTransition2 ();
			anim.SetTrigger ("strike2");
			break;
		case 3:
			FlashbackManager.instance.IncrementalFlashbackTransition3 ();
			AudioController.Instance.PlaySound ("lightning_clap");
			anim.SetTrigger ("strike3");
			interactable.enabled = false;
			break;
		}
	}

	private IEnumerator DoDisableInteractable (SendMessageUpInteractable interactable) {
		interactable.enabled = false;
		yield return new WaitForSeconds (0.75f);
		interactable.enabled = true;
	}
}
