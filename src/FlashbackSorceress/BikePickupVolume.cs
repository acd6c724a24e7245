/*
 * Runs the bike pickup when the player walks into this trigger while the bike object is still
 * active. The screen fades to black, the bike's saved state is disabled, and the player is moved
 * onto the bike and mounted. BikeUnlocked is then set, the screen fades back and control returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	public class BikePickupVolume : MonoBehaviour
	{
		[SerializeField] private OverworldSavedObject bikeObj;
		
		private void OnTriggerEnter2D(Collider2D other)
		{
			OverworldPlayerController player = other.GetComponent<OverworldPlayerController>();
			if (player != null && bikeObj.gameObject.activeInHierarchy)
			{
				StartCoroutine(GetBikeSequence());
			}
		}

		private IEnumerator GetBikeSequence()
		{
			OverworldPlayerController.instance.movementEnabled = false;
			OverworldCameraController.instance.Effects.FadeOut(Color.black, 0.75f);
			// The one-second wait outlasts the 0.75 s fade, so the move happens on a black screen.
			yield return new WaitForSeconds(1);

			bikeObj.SaveDisabled();
			OverworldMovement playerMovement = OverworldPlayerController.instance.GetComponent<OverworldMovement>();
			playerMovement.SetPosition(bikeObj.transform.position);
			playerMovement.Move(new Vector2(-0.01f, 0));
			playerMovement.MountVehicle();
			GameData.SorceressData.AddFlag("BikeUnlocked");
			OverworldCameraController.instance.Effects.FadeIn(Color.black, 0.75f);
			yield return new WaitForSeconds(0.5f);
			OverworldPlayerController.instance.movementEnabled = true;
			yield return new WaitForSeconds(1);
			TwitchChatDisplayer.instance.ShowBikeGet();
		}
	}
}
