/*
 * Counts cursor entries and acts on exactly the tenth. A mountain flagged to crash sets the broken
 * loop, swaps its face, freezes time and hands off to the crash achievement helper. Otherwise the
 * linked platform gets its landing reaction.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class MountainChinInteractable : InteractableObject 
	{
		int tickleCount = 0;

		[SerializeField] MountainPlatform platform;

		[SerializeField] bool crashMountain = false;
		[SerializeField] Sprite crashFace;
		[SerializeField] SpriteRenderer faceSR;

		public override void OnCursorEnter()
		{
			tickleCount++;

			if (tickleCount == 10)
			{
				if (crashMountain)
				{
					AudioController.Instance.SetLoop("broken_hum");
					AudioController.Instance.RestartLoop();

					faceSR.sprite = crashFace;
					Time.timeScale = 0f;

					AchievementHelper.CrashAchievement(Achievement.ACH_SUPERSECRET_4, 3f);
				}
				else
				{
					platform.OnPlatformerLandOn();
				}
			}
		}
	}
}
