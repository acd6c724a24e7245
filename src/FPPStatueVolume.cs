/*
 * When the first-person character enters the volume, its head tracking and movement are frozen and
 * a collapse animation plays. It then speaks an ellipsis and, after the line finishes and two more
 * seconds pass, is transported through portalToLeave while portalDevice shuts down. Afterwards the
 * standing pose, head rotation and movement are restored.
 */
using System.Collections;
using UnityEngine;

public class FPPStatueVolume : CharacterCollisionVolume {

    [SerializeField]
    private PortalDoor portalToLeave;
    [SerializeField]
    private TavernPortal portalDevice;

	protected override void OnCharacterCollision(Character character)
	{
        base.OnCharacterCollision(character);
		StartCoroutine(DoStatueEvent (character));
	}

	private IEnumerator DoStatueEvent (Character fpp) {
		fpp.GetComponentInChildren<HeadRotator> ().enabled = false;

		fpp.Movement.SetMovementBlocked (true);
		yield return new WaitForSeconds (0.2f);

		fpp.animationController.GetComponent<Animator>().SetTrigger ("collapse");
		yield return new WaitForSeconds (1.5f);

		fpp.GetComponentInChildren<DialogueSpeaker> ().SpeakMessage ("[c:F][t:0.3]...");

		// The speaker is looked up each frame, and the sequence waits until it stops speaking.
		yield return new WaitUntil (() => !fpp.GetComponentInChildren<DialogueSpeaker> ().isSpeaking);
		yield return new WaitForSeconds (2f);

		portalToLeave.Transport ();
		portalDevice.ShutDown ();

		// Jumps layer 0 straight to "standing", so the character does not stay in the collapsed
		// pose after transport.
		fpp.animationController.GetComponent<Animator>().Play ("standing", 0);

		fpp.GetComponentInChildren<HeadRotator> ().enabled = true;
		fpp.Movement.SetMovementBlocked (false);
	}

}
