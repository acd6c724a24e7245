/*
 * Offers a dialogue interaction only when the named event exists and suits the current character.
 * The same check in IsValidEvent gates both the cursor type shown and whether selecting runs the
 * event.
 */
using UnityEngine;

public class EnvironmentDialogueInteractable : EnvironmentInteractable
{
	[Header("Dialogue")]
	[SerializeField]
	private string dialogueEvent;

	[SerializeField]
	private bool useDefaultLines;

	public override CursorType GetInteractionType()
	{
		if (IsValidEvent())
		{
			return CursorType.Dialogue;
		}
		return CursorType.Default;
	}

	public override void OnCursorSelectStart()
	{
		if (IsValidEvent())
		{
			// Runs the event with only the current character as speaker.
			DialogueHandler.instance.RunEventById(dialogueEvent, new DialogueSpeaker[] { CharacterSelector.instance.currentCharacter.Dialogue });
		}
	}

	private bool IsValidEvent()
	{
		DialogueEvent eventById = EventManager.GetEventById(dialogueEvent);
		if (eventById != null)
		{
			bool flag = eventById.HasLineFor(CharacterSelector.instance.currentCharacter.type);
			bool flag2 = eventById.CurrentCharacterIsRepeating();
			// Valid when the character has its own line or default lines are allowed, and the
			// event is not repeating for this character.
			return (useDefaultLines || flag) && !flag2;
		}
		return false;
	}
}
