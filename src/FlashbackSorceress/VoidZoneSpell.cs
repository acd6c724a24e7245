/*
 * Places the effect on the first target and plays its child Animation, finishing immediately.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSorceress {
public class VoidZoneSpell : BattleMoveAnimation {

	protected override IEnumerator ExecuteMove() {
		transform.position = targets[0].transform.position;

		GetComponentInChildren<Animation>().Play();

		yield break;
	}
}
}
