/*
 * Handles the player arriving at a map node. A node with a pending event disables node selection,
 * starts loading that event's scene and completes the load after a glitch or fade transition. A
 * node without one only plays a tap sound.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class MapController : MonoBehaviour
	{
		public static MapController instance;

		[HideInInspector]
		public bool nodeSelectionEnabled = true;

		private void Awake()
		{
			instance = this;
		}

		public void OnNodeReached(MapNode node)
		{
			if (node.HasEvent())
			{
				nodeSelectionEnabled = false;
				SceneLoader.StartAsyncLoad(node.eventId);
				if (node.glitchTransition)
				{
					MapCameraController.instance.GetComponent<Animation>().Play("distortiontransition_1");
					AudioSource glitch = AudioController.Instance.PlaySound("tvglitch");
					// Keeps the glitch sound alive across the scene change.
					DontDestroyOnLoad(glitch.gameObject);
					CustomCoroutine.WaitThenExecute(0.3f, () =>
					{
						SceneLoader.CompleteAsyncLoad();
					});
				}
				else
				{
					AudioController.Instance.PlaySound("rock_thump");
					MapCameraController.instance.FadeIntoEncounter();
					PlayerMapMovement.instance.speed = 0.4f;
					CustomCoroutine.WaitThenExecute(2.5f, () =>
					{
						SceneLoader.CompleteAsyncLoad();
					});
				}
			}
			else
			{
				AudioController.Instance.PlaySound("heavy_tap");
			}
		}
	}
}
