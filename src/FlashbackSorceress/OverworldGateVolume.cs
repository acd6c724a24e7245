/*
 * Opens a saved gate when the player enters while holding the key item, and takes the key away.
 */
using UnityEngine;

namespace FlashbackSorceress
{
	public class OverworldGateVolume : MonoBehaviour
	{
		[SerializeField] private ItemData keyItem;
		[SerializeField] private string unlockSoundId;
		[SerializeField] private OverworldSavedObject gateObject;

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.GetComponent<OverworldPlayerController>())
			{
				TryOpenDoor();
			}
		}

		private void TryOpenDoor()
		{
			if (GameData.SorceressData.Inventory.Contains(keyItem))
			{
				GameData.SorceressData.RemoveItem(keyItem);
				ItemUseManager.instance.UpdateItemsOverworld();
				gateObject.gameObject.SetActive(false);
				// Besides the gate being hidden now, its saved state is marked inactive as well.
				gateObject.GetState().active = false;
				// An empty unlockSoundId opens the gate without a sound.
				if (!string.IsNullOrEmpty(unlockSoundId))
                {
					AudioController.Instance.PlaySound(unlockSoundId);
				}
			}
		}
	}
}
