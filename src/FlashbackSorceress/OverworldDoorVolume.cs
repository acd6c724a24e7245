/*
 * Moves the player to another scene when they walk into this door trigger. On entry it locks the
 * player, starts loading the scene in the background and saves the game. It then fades out and
 * completes the load one second later. A door can be shut off by a blocker object or by a game
 * flag.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress
{
	public class OverworldDoorVolume : MonoBehaviour
	{
		[HeaderAttribute("Transition")]
		[SerializeField] private string newScene;
		[SerializeField] private bool toOutside;

		[HeaderAttribute("Parameters")]
		[SerializeField] private Vector2 savedPositionAdjust;

		[SerializeField] private GameObject doorBlocker;

		[SerializeField] private bool disableDuringCalamity;

		[SerializeField] private bool fadeOutLoop = true;

		private void Update()
        {
            if(InGameOptions.Paused)
            {
				return;
            }

			if (doorBlocker != null)
            {
				// The door's collider is on only while the blocker is inactive, and this is
				// refreshed on every unpaused frame.
				GetComponent<Collider2D>().enabled = !doorBlocker.activeSelf;
            }
        }

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (disableDuringCalamity)
            {
				if(GameData.SorceressData.HasFlag("VallamirReleased"))
                {
					return;
                }
            }

			OverworldPlayerController player = other.GetComponent<OverworldPlayerController>();
			if (player != null)
			{
				player.LockMovement();
				StartSceneLoad();
				// Disabling the player's collider keeps it from entering any further volume during
				// the transition.
				other.enabled = false;
				if (player.loadSavedPosition)
				{
					// The adjustment shifts the saved position, and its direction becomes the
					// saved facing. An adjust of (0, -1) places the player one unit lower, facing
					// down.
					GameData.SorceressData.OverworldPosition.position += savedPositionAdjust;
					GameData.SorceressData.OverworldPosition.facing = savedPositionAdjust.normalized;
				}
				SaveLoad.SaveManager.SaveToFile();
				StartCoroutine(DoTransition());
			}
		}

		protected virtual void StartSceneLoad()
		{
			SceneLoader.StartAsyncLoad(newScene);
		}

		private IEnumerator DoTransition()
		{
            if (fadeOutLoop)
            {
				AudioController.Instance.FadeOutLoop(0.5f);
			}

			if (!toOutside)
			{
				OverworldCameraController.instance.ZoomIntoRoom();
			}
			OverworldCameraController.instance.Effects.FadeOut(Color.black, 0.25f);
			// The one-second wait outlasts the 0.25 s fade before the load is completed.
			yield return new WaitForSeconds(1.0f);
			SceneLoader.CompleteAsyncLoad();
		}
	}
}
