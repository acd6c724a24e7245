/*
 * A conversation participant whose actor id can be replaced, which lets one object stand in for
 * another character. After talking, it returns its head to cursor tracking.
 */
using UnityEngine;

public class FlashbackDialogue : HumanDialogue {

	[Header("Flashback Dialogue")]

	[SerializeField]
	private string overrideActorId;

	//the direction of the cursor upon ending a flashback.
	[SerializeField]
	private bool trackCursorForward = false;


	public override string GetActorId (){
		// An empty override falls back to the GameObject name, so SetActorId("") restores the
		// default.
		return string.IsNullOrEmpty(overrideActorId) ? base.GetActorId() : overrideActorId;
	}

	public override void EndDialogue(){
		// Guards against this component already being destroyed when the conversation ends.
		if(this != null && !ReferenceEquals(this, null)){
			var headRotator = GetComponentInChildren<HeadRotator>();
			if(headRotator != null && lookAtOtherSpeaker){
				// The flag chooses which cursor tracking mode the head returns to.
				if(trackCursorForward){
					headRotator.TrackCursorLookingForward();
				} else {
					headRotator.TrackCursor();
				}
			}
		}
	}

	public void SetActorId(string id){
		overrideActorId = id;
	}
}
