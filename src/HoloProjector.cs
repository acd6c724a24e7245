/*
 * Runs a projector's child sprite animation only for the survivor or once holograms are enabled,
 * and re-checks this on every character switch. SetPaused stops the animation, and unpausing
 * applies the same rule again. Start needs CharacterSelector.instance to exist.
 */
using System;
using UnityEngine;

public class HoloProjector : InteractableObject{
	protected virtual void Start(){
		CharacterSelector.instance.SelectedCharacter += OnCharacterSelected;
		if (CharacterSelector.instance.currentCharacter != null){
			OnCharacterSelected(CharacterSelector.instance.currentCharacter);
		}
	}

	private void OnCharacterSelected(Character c){
		AnimatingSprite animatingSprite = GetComponentInChildren<AnimatingSprite>();
		animatingSprite.enabled = c.type == Character.Type.Survivor || GameData.ProgressFlagMet(GameData.MainProgressFlag.HologramsEnabled);
	}

	public void SetPaused(bool paused){
		if (paused){
			AnimatingSprite animatingSprite = GetComponentInChildren<AnimatingSprite>();
			animatingSprite.enabled = false;
		}
		else{
			OnCharacterSelected(CharacterSelector.instance.currentCharacter);
		}
	}
}
