using UnityEngine;
using System.Collections.Generic;

public class CharacterInteractable : InteractableObject
{	
	public override int GetPriority ()
	{
		// The ReferenceEquals test catches a true null that Unity's overloaded comparison handles
		// differently. Character.Activate disables this component, so the selected character gets
		// int.MinValue.
		if(this != null && gameObject != null && !object.ReferenceEquals(gameObject, null) && enabled)
		{
			return 3;
		}
		else return int.MinValue;
	}
	
	public override CursorType GetInteractionType ()
	{
		if(!GetComponent<Character>().IsSelected)
		{
			return CursorType.Dialogue;
		}
		
		return CursorType.Default;
	}
	
	public override void OnCursorSelectEnd()
	{
		Character c = GetComponent<Character>();
		
		if(!c.IsSelected)
		{
			CheckForOverlapMove();
			
			Character mainCharacter = CharacterSelector.instance.currentCharacter;
			
			// The selected character's speaker comes first in the list, then the clicked
			// character's.
			DialogueHandler.instance.CheckForInteraction(new List<DialogueSpeaker>()
			{
				mainCharacter.GetComponent<DialogueSpeaker>(),
				c.GetComponent<DialogueSpeaker>()
			});
		}
	}
	
	void CheckForOverlapMove ()
	{
		CharacterOverlapEffect c = GetComponent<CharacterOverlapEffect>();
		
		if(CharacterSelector.instance != null && c != null && c.IsScaledDown && c.OverlappingSelectedCharacter())
		{
			CharacterMovement other = CharacterSelector.instance.currentCharacter.Movement;
			other.WalkUntilNotOverlapping(c);
		}
	}
	
}
