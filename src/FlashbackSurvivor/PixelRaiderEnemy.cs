/*
 * On death it skips the base handling: it plays a camera distortion and a glitch sound, then
 * destroys its own object.
 */
using FlashbackSurvivor.TurnCommands;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class PixelRaiderEnemy : EnemyUnit
	{
		protected override void OnDeath()
		{
			SurvivorCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
			AudioController.Instance.PlaySound("tvglitch");
			Destroy(this.gameObject);
		}
	}
}
