/*
 * Forwards a platformer collision to the Enemy in its parents, as a head hit when isHead is set
 * and otherwise as a body hit.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class EnemyCollider : PlatformerCollidable
	{
		[SerializeField] private bool isHead;

		public override void OnCollision()
		{
			if (isHead)
			{
				GetComponentInParent<Enemy>().OnHeadCollision();
			}
			else
			{
				GetComponentInParent<Enemy>().OnBodyCollision();
			}
		}
	}
}
