/*
 * Plays a sniffing sound before each normal move order.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
	public class RadRatEnemy : EnemyUnit
	{
		protected override void InitiateMoveOrder()
		{
			AudioController.Instance.PlaySound("Rats_Sniffing");
			base.InitiateMoveOrder();
		}
	}
}
