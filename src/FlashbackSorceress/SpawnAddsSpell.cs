/*
 * Spawns its configured enemy adds unless SpawnsExist reports some already present, then runs the
 * base move; by default any enemy whose name contains "Spawn" counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress {
public class SpawnAddsSpell : BattleMoveAnimation {

	[Header("Spawn Adds")]
	[SerializeField] private List<EncounterData.EnemySpawn> enemyAdds;

	protected override IEnumerator ExecuteMove() {
		if (!SpawnsExist()) {
			BattleManager.instance.SpawnEnemyUnits(enemyAdds, true);
		}

		// This is not an iterator, so the spawn runs when ExecuteMove is called, before the base
		// coroutine starts.
		return base.ExecuteMove();
	}

	protected virtual bool SpawnsExist() {
		return BattleManager.instance.EnemyUnits.Find(x => x.name.Contains("Spawn")) != null;
	}
}
}
