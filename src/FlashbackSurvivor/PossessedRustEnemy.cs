using UnityEngine;
using FlashbackSurvivor.TurnCommands;

namespace FlashbackSurvivor
{
	public class PossessedRustEnemy : EnemyUnit
	{
		public override void TakeHit(Unit attacker, int damage, int pushback)
		{
			// The gory death only plays when this is the last enemy and the hit is lethal, that is
			// at least the remaining health.
			if (UnitManager.instance.enemyTeam.Count <= 1)
			{
				if (damage >= stats.currentHealth && attacker != null)
				{
					GoryDeath(attacker);
				}
			}
			base.TakeHit(attacker, damage, pushback);
		}

		private void GoryDeath(Unit player)
		{
			anim.GetComponent<Animator>().SetBool("gorydeath", true);
			Vector2 playerPos = player.transform.position;
			// Moved just below the attacker so the death animation lines up with them.
			transform.position = new Vector2(transform.position.x, playerPos.y - 0.25f);
			SetSortingOrder(transform);
			enabled = false;
		}
	}
}
