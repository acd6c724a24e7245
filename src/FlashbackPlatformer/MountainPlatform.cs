/*
 * Mountain platform that shows face2 and plays a random landing sound when the player lands, and
 * returns to face1 on jump-off.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class MountainPlatform : LivingPlatform
	{
		[SerializeField] private SpriteRenderer face;

		[SerializeField] private Sprite face1;
		[SerializeField] private Sprite face2;

		[Header("Sound Effects")]
		[SerializeField] private string onLandSoundEffect;

		public override void OnPlatformerLandOn()
		{
			face.sprite = face2;

			AudioController.Instance.PlayRandomSound(onLandSoundEffect, true, false);
		}

		public override void OnPlatformerJumpOff()
		{
			face.sprite = face1;
		}

		
	}
}
