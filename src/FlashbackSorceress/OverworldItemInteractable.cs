/*
 * An overworld pickup that the cursor grabs when a selection is released on it or the cursor is
 * dragged off it. Grabbing is refused during dialogue or an encounter. With a full inventory the
 * grab plays a refusal sound and message instead. A successful grab adds the item, marks any saved
 * state inactive and hides the object.
 */
using UnityEngine;

namespace FlashbackSorceress
{
	public class OverworldItemInteractable : InteractableObject
	{
		[SerializeField] protected ItemData item;

		public override CursorType GetInteractionType()
		{
			if (CanGrab())
			{
				return CursorType.Pickup;
			}
			return CursorType.Default;
		}

		public override void OnCursorSelectEnd()
		{
			if (CanGrab())
			{
				TryGrabItem();
			}
		}

		public override void OnCursorExit(bool wasDragOff)
		{
			if (CanGrab() && wasDragOff)
            {
				TryGrabItem();
			}
		}

		protected virtual void TryGrabItem()
        {
			if (!GameData.SorceressData.InventoryFull)
			{
				GotItem();
				AudioController.Instance.PlaySoundAtLimitedFrequency("success", 0.5f, 1.0f, 1.0f, string.Empty);
                // An object with no item still disappears through GotItem but shows no message.
                if (item != null)
                {
					BattleTextDisplayer.instance.ShowMessage(PickUpMessage());
				}
			}
			else
			{
				AudioController.Instance.PlaySound("negate");
				BattleTextDisplayer.instance.ShowMessage(Localization.LocalizeText("Too many items in bag!") + "[w:0.3]", false);
			}
		}

		protected virtual string PickUpMessage()
        {
			return string.Format(Localization.LocalizeText("You found a {0}!") + "[w:0.3]", CustomString.SpaceCamelCase(Localization.LocalizeText(item.DisplayName)));
		}

		private bool CanGrab()
        {
			return !DialogueHandler.instance.interactionOccurring && !EncounterManager.EncounterOccurring;
        }

		protected void GotItem()
        {
			if(item != null)
            {
				AudioController.Instance.PlaySound(item.pickupSoundId);
				GameData.SorceressData.AddItem(item);
			}
			// Objects without OverworldSavedObject are only hidden; with one, its saved state is
			// marked inactive as well.
			if (GetComponent<OverworldSavedObject>())
			{
				GetComponent<OverworldSavedObject>().GetState().active = false;
			}
			ItemUseManager.instance.UpdateItemsOverworld();
			gameObject.SetActive(false);
		}
	}
}
