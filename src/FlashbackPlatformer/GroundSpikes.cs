/*
 * Spikes that, on contact, record the helper flag, play their Animation and disable their own box
 * collider.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class GroundSpikes : PlatformerCollidable 
	{
		public override void OnCollision()
		{
			AchievementHelper.SetShrewdHelpedPlayer();
			var anim = GetComponent<Animation>();
			anim.Play();
			GetComponent<BoxCollider2D>().enabled = false;
		}

		void PlaySoundKeyframe()
		{
			AudioController.Instance.PlaySound("MrShrewd_Burrow_Short");
		}
	}
}
