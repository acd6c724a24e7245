using UnityEngine;

namespace FlashbackPlatformer
{
	/// <summary>
	/// A cloud with a face: it changes face and plays a random sound from the named set when the
	/// player lands, and changes back when they jump off.
	/// </summary>
	public class CloudPlatform : LivingPlatform
	{
		[SerializeField] private SpriteRenderer face;
		[SerializeField] private Sprite face1;
		[SerializeField] private Sprite face2;

		[Header("Sound Effects")]
		[SerializeField] private string onLandSoundEffect;

		public override void OnPlatformerLandOn()
		{
			face.sprite = face2;
			AudioController.Instance.PlayRandomSound(onLandSoundEffect);
		}

		public override void OnPlatformerJumpOff()
		{
			face.sprite = face1;
		}
	}
}
