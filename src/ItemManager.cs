/*
 * Sets up every grabbable item under this object at Awake and moves items between characters and
 * slots. Items first restore saved state, then free active ones are snapped to their nearest slot
 * in the same room. GetNearestSlot serves both that placement and dropping a held item.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
	public static ItemManager instance;

	private const string ITEM_PATH = "Prefabs/Items/";

	private void Awake()
	{
		// Exposes this manager through the static instance.
		instance = this;
		// Runs first so held and deactivated flags come from saved state before slots are
		// assigned.
		InitializeItems();
		AssignObjectsToSlots();
	}

	private void InitializeItems()
	{
		GrabbableObject[] componentsInChildren = base.transform.GetComponentsInChildren<GrabbableObject>(includeInactive: true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].Initialize();
		}
	}

	private void AssignObjectsToSlots()
	{
		GrabbableObject[] componentsInChildren = GetComponentsInChildren<GrabbableObject>(includeInactive: true);
		foreach (GrabbableObject grabbableObject in componentsInChildren)
		{
			// Skips held and deactivated items, telephones, and items whose name contains
			// "PieKey".
			if (!grabbableObject.IsHeld && !grabbableObject.Deactivated && !(grabbableObject is TelephoneGrabbable) && !grabbableObject.name.Contains("PieKey"))
			{
				// Passes empty false, so an item may take a slot that is already occupied.
				ObjectSlot nearestSlot = GetNearestSlot(grabbableObject.basePoint, empty: false, grabbableObject);
				if (nearestSlot != null)
				{
					nearestSlot.currentObject = grabbableObject;
					grabbableObject.PutDown(nearestSlot);
				}
			}
		}
	}

	private GrabbableObject FindItem(string itemId)
	{
		List<GrabbableObject> list = new List<GrabbableObject>(base.transform.GetComponentsInChildren<GrabbableObject>(includeInactive: true));
		// Matches the GameObject name exactly and returns the first match, including inactive
		// items.
		return list.Find((GrabbableObject x) => x.gameObject.name == itemId);
	}

	public void CharacterGainItem(Character.Type characterType, string itemId)
	{
		Character character = CharacterSelector.instance.GetCharacter(characterType);
		// Frees the hand first by dropping any held item into the nearest empty slot.
		DropHeldItemInNearestSlot(character);
		GrabbableObject grabbableObject = FindItem(itemId);
		grabbableObject.gameObject.SetActive(value: true);
		character.GrabObject(grabbableObject);
	}

	public void CharacterLoseItem(Character.Type characterType, string itemId)
	{
		Character character = CharacterSelector.instance.GetCharacter(characterType);
		// Checks hand and head separately by exact name, so both can be lost in one call.
		if (character.heldObject != null && character.heldObject.name == itemId)
		{
			character.LoseHeldItem();
		}
		if (character.headObject != null && character.headObject.name == itemId)
		{
			character.LoseHeadItem();
		}
	}

	public void DropHeldItemInNearestSlot(Character character)
	{
		if (character.heldObject != null)
		{
			ObjectSlot nearestSlot = GetNearestSlot(character.transform, empty: true, null);
			character.PlaceObjectOnSlot(nearestSlot);
		}
	}

	private ObjectSlot GetNearestSlot(Transform obj, bool empty, GrabbableObject forItem)
	{
		ObjectSlot[] componentsInChildren = base.transform.GetComponentsInChildren<ObjectSlot>(includeInactive: true);
		ObjectSlot result = null;
		if (componentsInChildren.Length > 0)
		{
			ObjectSlot[] array = componentsInChildren;
			foreach (ObjectSlot objectSlot in array)
			{
				// A slot qualifies when it is in the same room, when forItem (if given) accepts
				// it, and when it is empty, if empty is required. Among qualifying slots the
				// closest wins. For example, slots at distance 3 and then 1 end with the
				// distance-1 slot.
				if (Room.ObjectsInSameRoom(objectSlot.transform, obj) && (!(forItem != null) || forItem.CanPutDownOn(objectSlot)) && (!(objectSlot.currentObject != null) || !empty) && (result == null || Vector2.Distance(objectSlot.transform.position, obj.position) < Vector2.Distance(result.transform.position, obj.position)))
				{
					result = objectSlot;
				}
			}
			return result;
		}
		return null;
	}
}
