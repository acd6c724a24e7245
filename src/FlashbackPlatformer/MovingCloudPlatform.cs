/*
 * Cloud platform that carries the player by reparenting them under its own parent on landing, so
 * they move with it. On jump-off it restores the parent cached at landing.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class MovingCloudPlatform : CloudPlatform
	{
		private Transform cachedPlatformerParent;

		public override void OnPlatformerLandOn()
		{
			base.OnPlatformerLandOn();

			cachedPlatformerParent = PlatformerController.instance.transform.parent;
			PlatformerController.instance.transform.SetParent(transform.parent);
		}

		public override void OnPlatformerJumpOff()
		{
			base.OnPlatformerJumpOff();
			PlatformerController.instance.transform.SetParent(cachedPlatformerParent);
		}
	}
}
