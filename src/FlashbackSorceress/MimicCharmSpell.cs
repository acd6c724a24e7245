/*
 * Replaces the current player unit's moves with copies of the first target's moves, shows the new
 * list briefly, then calls OnMoveHit and restores the music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackSorceress {
public class MimicCharmSpell : BattleMoveAnimation {

	protected override IEnumerator ExecuteMove() {

		var newMoves = targets[0].info.Moves;

		AudioController.Instance.SetLoopCutoff(300f);
		AudioController.Instance.SetLoopVolume(0.25f, false);
		yield return new WaitForSeconds(2f);

		var currentUnit = BattleManager.instance.CurrentPlayerUnit.info;
		// Each pass removes the unit's current first move and adds a copy of target move i,
		// recording its name in MimickedMoveNames; a pass is skipped once i reaches the unit's
		// current move count.
		for (int i = 0; i < newMoves.Count; i++) {
			var oldMoves = currentUnit.Moves;
			if (i < oldMoves.Count) {
				currentUnit.RemoveMove(oldMoves[0]);
				currentUnit.AddMove(newMoves[i].Copy());
				currentUnit.MimickedMoveNames.Add(newMoves[i].displayedName);
			}
		}

		BattleUI.instance.playerUI.StartSelection(BattleManager.instance.CurrentPlayerUnit.info.Moves, false);
		yield return new WaitForSeconds(3f);
		BattleUI.instance.playerUI.EndSelection();
		yield return new WaitForSeconds(1f);

		OnMoveHit();

		BattleManager.instance.CurrentPlayerUnit.anim.SetBool("Channel", false);

		AudioController.Instance.SetLoopCutoff(2147483647f);
		AudioController.Instance.SetLoopVolume(1f, false);
	}
}
}
