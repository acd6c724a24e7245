/*
 * Runs the configured dialogue event each time a matching character enters, with that character as
 * the only speaker.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogueEventVolume : CharacterCollisionVolume {
	[SerializeField]
	private string eventId;

	protected override void OnCharacterCollision(Character character) {
		DialogueHandler.instance.RunEventById(eventId, new List<DialogueSpeaker>() { (DialogueSpeaker)character.Dialogue});
	}
}
