/*
 * Base for objects the platformer collides with; both hooks do nothing unless overridden.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class PlatformerCollidable : MonoBehaviour
	{
		public virtual void OnCollision()
		{
			
		}

		public virtual void OnCollisionExit()
		{
			
		}
	}
}
