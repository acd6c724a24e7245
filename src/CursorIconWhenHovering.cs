/*
 * Interactable whose hover cursor is the inspector-chosen hoverType.
 */
using UnityEngine;

public class CursorIconWhenHovering : InteractableObject
{
	public CursorType hoverType;
	
	public override CursorType GetInteractionType ()
	{
		return hoverType;
	}
}
