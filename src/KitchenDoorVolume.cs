/*
 * Changes how a door reacts to the platformer once its flashback has started. The usual locked
 * response is skipped for that character. An attempt to open while entry is refused runs a
 * dedicated dialogue event with the platformer as speaker.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

public class KitchenDoorVolume : DoorVolume{

	protected override void OnAttemptLocked(){
		if (CharacterSelector.instance.currentCharacter.type == Character.Type.Platformer && GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted)){
			//don't play dialogue if the platformer is always unable to open this door
		}
		else{
			base.OnAttemptLocked();	
		}
	}

	protected override void OnAttemptOpen(){
		// base.OnAttemptOpen is not called here, and characters other than the platformer get no
		// reaction.
		if (!CharacterCanEnter() && GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted)){
			Character c = CharacterSelector.instance.currentCharacter;
			if (c.type == Character.Type.Platformer){
				DialogueHandler.instance.RunEventById("SWKTryEnterKitchen", new List<DialogueSpeaker>{c.GetComponent<DialogueSpeaker>()});
			}
		}
	}
}
