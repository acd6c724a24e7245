/*
 * A 2D trigger region that, on player entry, crossfades the music loop (falling back to
 * "wasteland" if newLoopId is empty) and sends its vignette, dust and mist targets to the map
 * camera.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class MapEffectsVolume : MonoBehaviour
	{
		[Header("Audio")]
		public string newLoopId;

		[Header("Visual")]
		[Range(0f ,1f)]
		public float vignetting;
		[Range(0f, 20f)]
		public float dust;
		[Range(0f, 1f)]
		public float mist;

		private const float TRANSITION_SPEED = 1f;

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.GetComponent<PlayerMapMovement>())
			{
				if (!string.IsNullOrEmpty(newLoopId))
				{
					AudioController.Instance.CrossFadeLoopIfNotPlaying(newLoopId, TRANSITION_SPEED);
				}
				else
				{
					AudioController.Instance.CrossFadeLoopIfNotPlaying("wasteland", TRANSITION_SPEED);
				}
				// Within half a second of level load the effects snap to the starting volume
				// instead of easing in.
				float speed = Time.timeSinceLevelLoad < 0.5f ? float.MaxValue : TRANSITION_SPEED;
				MapCameraController.instance.SetCameraEffectsParameters(vignetting, dust, mist, speed);
			}
		}
	}
}
