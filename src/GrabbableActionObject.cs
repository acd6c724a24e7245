/*
 * Grabbable whose release while held triggers a subclass action.
 */
using UnityEngine;

public class GrabbableActionObject : GrabbableObject
{
	public override CursorType GetInteractionType()
	{
		// A held object shows the action cursor instead of the base class's default cursor.
		if (state == State.Free)
		{
			return CursorType.Pickup;
		}
		return CursorType.Action;
	}

	public override void OnCursorSelectEnd()
	{
		if (state == State.Held)
		{
			// Runs before the base call, which only grabs Free objects and so does nothing here.
			OnInteractWhileHeld();
		}
		base.OnCursorSelectEnd();
	}

	protected virtual void OnInteractWhileHeld()
	{
	}
}
