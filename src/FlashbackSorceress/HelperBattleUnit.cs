/*
 * Heals with its second move when the first player unit is below 20% health, and otherwise attacks
 * with its first move. PlayerUnits must not be empty when this runs.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public class HelperBattleUnit : EnemyBattleUnit {
		protected override BattleMoveData ChooseMove() {
			if(BattleManager.instance.PlayerUnits[0].info.NormalizedHealth < 0.2f) {
				// Use Heal
				return info.Moves[1];
			}
			// Otherwise, use attack
			return info.Moves[0];
		}
	}
}
