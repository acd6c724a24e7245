/*
 * Gives a scene object a voice in conversations. It names the actor, creates a speech bubble from
 * a prefab for each message, and records every message in the dialogue history. Subclasses can
 * change the id, the bubble creation and the hooks run when a conversation starts and ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogueSpeaker : MonoBehaviour {
	[HideInInspector]
	public bool isSpeaking;
	[HideInInspector]
	public DialogueEvent lastEvent;
	[SerializeField]
	protected bool forceBubbleLeft = false, forceBubbleRight = false;
	[SerializeField]
	private bool relativeToHead;

	public virtual string GetActorId(){
		// Event conditions and line actor ids are matched against this, so the GameObject's name
		// must equal the id used in the dialogue data.
		return this.gameObject.name;
	}

	protected DialogueBubble currentBubble;

	//this returns the point to which the camera should move.
	//if overriden, allows this object to control where the 
	//camera goes during a dialogue event.
	public virtual Vector2 GetFocalPoint() {
		return this.transform.position;
	}


	protected const string BUBBLE_PREFAB_PATH = "Prefabs/Dialogue/DialogueBubble";

	//this can be overriden to allow some objects to orient themselves during conversations.
	//`otherActors` also exists to support multi-member conversations in the future.
	public virtual void StartDialogueWithActors(List<DialogueSpeaker> otherActors){
		//stub!
	}

	public virtual void EndDialogue(){
		//stub!
	}

	public virtual void SpeakMessage(string message) 
	{
		SpeakMessageWithFontOverride(message, null);
    }

    public void SpeakMessageWithFontOverride(string message, TMPro.TMP_FontAsset fontOverride) 
	{
        //just in case there's already a message in progress
        if (currentBubble != null) {
            // Only one bubble per speaker exists at a time; a bubble still showing is replaced.
            currentBubble.DestroyBubble(false);
        }

        isSpeaking = true;

        currentBubble = InstantiateBubble();

        if(fontOverride != null){
	        currentBubble.SetFontAsset(fontOverride);
	    }

        currentBubble.ShowMessage(message);
        // The font's name is stored so the history panel can reload the same font from
        // Resources/Fonts; no override stores an empty string.
        GameData.DialogueHistory.AddLine(GetActorId(), message, fontOverride != null ? fontOverride.name : string.Empty);
    }

    public virtual void Interrupt(bool immediate = false) {
        // Bubbles that are missing or already inactive are left alone.
        if(currentBubble != null && currentBubble.gameObject.activeInHierarchy){
            currentBubble.DestroyBubble(immediate);
        }
    }

	protected virtual DialogueBubble InstantiateBubble(){
		var newInstance = ((GameObject) Instantiate(Resources.Load(BUBBLE_PREFAB_PATH) as GameObject));
		var newBubble = newInstance.GetComponent<DialogueBubble>();
		newBubble.transform.parent = this.transform;
		// The bubble is parented to the speaker and placed by the side flags and the head setting.
		newBubble.PositionBubble(this.transform, forceBubbleLeft, forceBubbleRight, relativeToHead);
		return newBubble;
	}
}
