/*
 * Placement target for items, ranked and shown as a put-down spot only while it can accept the
 * current character's item. Hand items take precedence over head items. exclusiveObjectIds limits
 * which item names fit, and each item can also refuse the slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectSlot : InteractableObject
{
	[HideInInspector]
	public GrabbableObject currentObject;

	public List<string> exclusiveObjectIds = new List<string>();

	public string sortingLayer = "EnvironmentBack";

	public int sortingOrder = 10;

	public override int GetPriority()
	{
		// Ranks at OBJECTSLOT_PRIORITY only while the current character holds something in hand.
		if (CharacterSelector.instance.currentCharacter.heldObject != null)
		{
			return 0;
		}
		return int.MinValue;
	}

	public override CursorType GetInteractionType()
	{
		GrabbableObject heldObject = CharacterSelector.instance.currentCharacter.heldObject;
		GrabbableObject headObject = CharacterSelector.instance.currentCharacter.headObject;
		bool flag = heldObject != null;
		bool flag2 = headObject != null;
		if (currentObject == null)
		{
			if (flag && CanPlaceObjectOnThis(heldObject))
			{
				return CursorType.Putdown;
			}
			// A head item counts only when the hand is empty.
			if (flag2 && !flag && CanPlaceObjectOnThis(headObject))
			{
				return CursorType.Putdown;
			}
		}
		return CursorType.Default;
	}

	public override void OnCursorSelectEnd()
	{
		GrabbableObject heldObject = CharacterSelector.instance.currentCharacter.heldObject;
		if (currentObject == null && CanPlaceObjectOnThis(heldObject))
		{
			if (heldObject is StatuetteGrabbable)
			{
				StatuetteGrabbable statuetteGrabbable = heldObject as StatuetteGrabbable;
				// A statuette can refuse placement, which stops the whole selection, head item
				// included.
				if (!statuetteGrabbable.TryPutDown())
				{
					return;
				}
			}
			// Claimed before PlaceObjectOnSlot, so the head check below sees an occupied slot and
			// places nothing more.
			currentObject = heldObject;
			CharacterSelector.instance.currentCharacter.PlaceObjectOnSlot(this);
		}
		GrabbableObject headObject = CharacterSelector.instance.currentCharacter.headObject;
		if (currentObject == null && CanPlaceObjectOnThis(headObject))
		{
			currentObject = headObject;
			CharacterSelector.instance.currentCharacter.PlaceObjectOnSlot(this);
		}
	}

	public bool CanPlaceObjectOnThis(GrabbableObject obj)
	{
		if (obj == null)
		{
			return false;
		}
		bool num = ExclusiveObjectSatisfied(obj);
		bool flag = obj.CanPutDownOn(this);
		if (num)
		{
			return flag;
		}
		return false;
	}

	private bool ExclusiveObjectSatisfied(GrabbableObject heldObject)
	{
		if (heldObject == null)
		{
			return false;
		}
		// Case-insensitive substring match, and an empty list accepts any item. For example, "key"
		// matches an item named "PieKey".
		return exclusiveObjectIds.Count == 0 || exclusiveObjectIds.Find((string x) => heldObject.name.ToLower().Contains(x.ToLower())) != null;
	}
}
