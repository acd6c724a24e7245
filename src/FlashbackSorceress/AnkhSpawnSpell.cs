/*
 * Spawns ankh adds through the base spawn spell and, the first time they appear, marks every ankh
 * but one random pick as bugged; the static helpers find ankhs among the battle's enemy units.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress {
public class AnkhSpawnSpell : SpawnAddsSpell {

	public static bool AnkhsExist() {
		return GetAnkhs().Count > 0;
	}

	public static bool BuggedAnkhsExist() {
		return GetAnkhs().Find(x => x.Bugged) != null;
	}

	public static List<AnkhBattleUnit> GetAnkhs() {
		var enemyUnits = BattleManager.instance.EnemyUnits.FindAll(x => (bool)x.GetComponent<AnkhBattleUnit>());
		var ankhList = new List<AnkhBattleUnit>();
		foreach (var unit in enemyUnits) {
			ankhList.Add(unit as AnkhBattleUnit);
		}

		return ankhList;
	}

	/// <summary>
	/// spawnsExisted is read before the base spawn runs, so bugged state is handed out only when
	/// this cast creates the ankhs. With three ankhs, the exclusive max gives index 0 to 2, and the
	/// other two get SetBugged.
	/// </summary>
	protected override IEnumerator ExecuteMove() {
		bool spawnsExisted = SpawnsExist();

		yield return StartCoroutine(base.ExecuteMove());

		if (!spawnsExisted) {
			var ankhs = GetAnkhs();
			var bugged = ankhs[Random.Range(0, ankhs.Count)];
			foreach (var ankh in GetAnkhs()) {
				if (ankh != bugged) {
					ankh.SetBugged();
				}
			}
		}
	}

	protected override bool SpawnsExist() {
		return AnkhsExist();
	}
}
}
