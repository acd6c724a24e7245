/*
 * Secret slot that opens once the linked object slot holds an object named exactly itemId, checked
 * each unpaused frame while closed.
 */
using UnityEngine;

public class ObjectSlotSecretSlot : SecretSlotInteractable
{
	[Header("Item Placement")]
	[SerializeField] private string itemId;
	[SerializeField] private ObjectSlot slot;
	
	private void Update()
	{
		if (InGameOptions.Paused)
			return;
		
		if (!open)
		{
			CheckCompleted();			
		}
	}

	private void CheckCompleted ()
	{
		if ((slot.currentObject != null) && (slot.currentObject.name == itemId))
		{
			SetOpen(false);
		}
	}
}
