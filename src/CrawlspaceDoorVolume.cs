/*
 * A door volume that plays a small-door sound when opened and, when the selected character may not
 * enter, runs a dialogue event in place of the locked feedback.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrawlspaceDoorVolume : DoorVolume {
	protected override void OpenDoor() {
		base.OpenDoor ();
		AudioController.Instance.PlaySound("SmallDoor_Open");
	}

	protected override void OnAttemptOpen() {
		if (!CharacterCanEnter ()) {
			Character c = CharacterSelector.instance.currentCharacter;
			DialogueHandler.instance.RunEventById ("TryEnterCrawlspace", new List<DialogueSpeaker>() { c.GetComponent<DialogueSpeaker> () });
		}
	}

	protected override void OnAttemptLocked(){
		//Do not show the normal locked message.
	}

}
