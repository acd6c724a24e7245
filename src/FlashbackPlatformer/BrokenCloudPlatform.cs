/*
 * A LivingPlatform that shows face1 and plays a random sound named by onLandSoundEffect when
 * landed on, and shows face2 when the platformer jumps off.
 */
using UnityEngine;

namespace FlashbackPlatformer {
	public class BrokenCloudPlatform : LivingPlatform {
		[SerializeField] private SpriteRenderer face;
		[SerializeField] private Sprite face1;
		[SerializeField] private Sprite face2;
		[Header("Sound Effects")]
		[SerializeField] private string onLandSoundEffect;

		public override void OnPlatformerLandOn() {
			face.sprite = face1;
			AudioController.Instance.PlayRandomSound(onLandSoundEffect);
		}


		public override void OnPlatformerJumpOff() {
			face.sprite = face2;
		}
	}
}
