using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// Follows the PlatformerController within the bounds markers. While FixHeightForDialogue is
	/// set the camera keeps its height and only follows sideways.
	/// </summary>
	public class PlatformingCameraController : CameraController
	{
		public static PlatformingCameraController instance;

		[SerializeField] private Vector2 offset;

		[HideInInspector] public bool FixHeightForDialogue;

		private void Awake()
		{
			instance = this;
			intendedPosition = transform.position;
		}

		private void LateUpdate()
		{
			if (InGameOptions.Paused)
			{
				return;
			}

			UpdatePosition();
			LerpPosition();
		}

		/// <summary>
		/// Aims at the player plus the offset, kept inside the bounds.
		/// </summary>
		public void UpdatePosition()
		{
			Vector2 target = (Vector2)PlatformerController.instance.transform.position + offset;
			if (FixHeightForDialogue)
			{
				target.y = intendedPosition.y;
			}
			intendedPosition = target;
			BoundIntendedPosition();
		}
	}
}
