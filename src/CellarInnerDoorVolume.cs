/*
 * For the Sorceress before her flashback flag is set, this door runs a dialogue event in place of
 * the locked feedback and blocks entry once any unlock has been tried. TryUnlock only records the
 * attempt, so pressing the door never unlocks it here.
 */
using UnityEngine;
using System.Collections.Generic;

public class CellarInnerDoorVolume : DoorVolume {

	private bool triedUnlock;

	protected override void OnAttemptLocked() {
		if(PreFlashbackSorceress()) {
			Character c = CharacterSelector.instance.currentCharacter;
			if (c.type == Character.Type.Sorceress) {
				DialogueHandler.instance.RunEventById ("ChandrelleTryExitCellar", new List<DialogueSpeaker>() { c.GetComponent<DialogueSpeaker>() });
			}
		} else {
			base.OnAttemptLocked ();
		}
	}

	protected override void TryUnlock() {
		triedUnlock = true;
	}

	protected override bool CharacterCanEnter() {
		// On a press, DoorVolume.Update calls TryUnlock before its enter check, so this returns
		// false on that same press and the dialogue runs.
		if (PreFlashbackSorceress () && triedUnlock) {
			return false;
		}

		return base.CharacterCanEnter ();
	}

	private bool PreFlashbackSorceress() {
		return CharacterSelector.instance.currentCharacter.type == Character.Type.Sorceress && !GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted);
	}
}
