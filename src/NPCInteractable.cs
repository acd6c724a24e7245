/*
 * Character-like target that starts a dialogue between the current character and itself when
 * selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCInteractable : InteractableObject
{
	[SerializeField]
	private bool noZoomForDialogue;

	[SerializeField]
	private int interactPriorityAdjustment;

	public override int GetPriority()
	{
		// Starts from the lowest integer, so NPCs rank below other targets unless the adjustment
		// raises them.
		return int.MinValue + interactPriorityAdjustment;
	}

	public override CursorType GetInteractionType()
	{
		return CursorType.Dialogue;
	}

	public override void OnCursorSelectEnd()
	{
		Character character = CharacterSelector.instance.currentCharacter;
		if (noZoomForDialogue)
		{
			// Zoom is switched off only for this call and then restored to true.
			DialogueHandler.instance.zoomDuringDialogue = false;
		}
		// The current character comes first in the speaker list, the NPC second.
		DialogueHandler.instance.CheckForInteraction(new List<DialogueSpeaker>
		{
			character.GetComponent<DialogueSpeaker>(),
			GetComponent<DialogueSpeaker>()
		});
		if (noZoomForDialogue)
		{
			DialogueHandler.instance.zoomDuringDialogue = true;
		}
	}
}
