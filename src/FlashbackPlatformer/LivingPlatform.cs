/*
 * Base for platforms that react to the player. Update makes the eyes track the player's x, clamped
 * to a local x of 0.03 to 0.09, and the landing and jump-off hooks do nothing until overridden.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class LivingPlatform : MonoBehaviour
	{
		[SerializeField] private Transform eyes;

		private void Update()
		{
			if (InGameOptions.Paused)
				return;
			
			if (eyes != null)
			{
				eyes.transform.position = new Vector2(PlatformerController.instance.transform.position.x, eyes.transform.position.y);
				eyes.transform.localPosition = new Vector2(Mathf.Clamp(eyes.transform.localPosition.x, 0.03f, 0.09f), eyes.transform.localPosition.y);
			}
		}

		public virtual void OnPlatformerLandOn()
		{
			
		}

		public virtual void OnPlatformerJumpOff()
		{
			
		}
	}
}
