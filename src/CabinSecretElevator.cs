/*
 * Once a character stands in the volume while the computer node is powered, this parents that
 * character to the platform, blocks its movement and plays the elevator animation. A coroutine
 * then waits for the animation to finish before it fades the computer audio and starts the
 * first-person protagonist's flashback. The started flag keeps this from running twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CabinSecretElevator : CharacterCollisionVolume {
	[SerializeField]
	private CabinPoweredNode computerNode;

	[SerializeField]
	private Transform platform;

	[SerializeField]
	private AudioSource pcAudio;

	private Animation anim;
	private bool started;

	void Start() {
		anim = GetComponent<Animation> ();
	}

	void Update() {
		if (InGameOptions.Paused) {
			return;
		}
		if (!started && currentCharacter != null && computerNode.Powered) {
			StartElevator ();
		}
	}

	private void StartElevator() {
		started = true;
		currentCharacter.transform.SetParent (platform);
		currentCharacter.Movement.SetMovementBlocked (true);
		anim.Play ();
		StartCoroutine (StartFlashback ());
	}

	private IEnumerator FadeOutAudio() {
		while (true) {
			// Lowers the volume by 0.125 per second, so full volume reaches zero after eight
			// seconds.
			pcAudio.volume -= Time.deltaTime * 0.125f;
			yield return new WaitForEndOfFrame ();
		}
	}

	private IEnumerator StartFlashback() {
		yield return new WaitUntil (() => {
			return !anim.isPlaying;
		});

		StartCoroutine (FadeOutAudio ());

		FlashbackManager.instance.StartFlashback (Character.Type.FirstPersonProtagonist, true);
	}
}
