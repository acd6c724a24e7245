/*
 * Hazard that knocks the player back in the direction given by knockLeft and costs a life on each
 * collision.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	[ExecuteInEditMode]
	public class GroundSpikesPart2 : PlatformerCollidable
	{

		public bool knockLeft = true;

		public override void OnCollision()
		{
			PlatformerController.instance.Knockback(knockLeft);
			LivesManager.instance.LoseLife();
		}
	}
}
