/*
 * Over about six seconds, muffles the music, upgrades the sorceress save data, points the current
 * player unit's move references at the first party entry's, and briefly shows the new moves before
 * calling OnMoveHit and restoring audio. OnEyeShow starts an unbounded camera shake that OnEyeHide
 * stops.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress {
public class EvilBookSpell : BattleMoveAnimation {

	protected override IEnumerator ExecuteMove() {
		AudioController.Instance.SetLoopCutoff(300f);
		AudioController.Instance.SetLoopVolume(0.25f, false);

		transform.position = targets[0].transform.position;
		yield return new WaitForSeconds(2f);

		GameData.SorceressData.UpgradeSorceress();

		// Assigned after UpgradeSorceress so the unit picks up the upgraded references.
		BattleManager.instance.CurrentPlayerUnit.info.moveRefs = GameData.SorceressData.partyData[0].moveRefs;
		BattleUI.instance.playerUI.StartSelection(BattleManager.instance.CurrentPlayerUnit.info.Moves, false);
		yield return new WaitForSeconds(3f);
		BattleUI.instance.playerUI.EndSelection();
		yield return new WaitForSeconds(1f);

		OnMoveHit();

		BattleManager.instance.CurrentPlayerUnit.anim.SetBool("Channel", false);

		AudioController.Instance.SetLoopCutoff(2147483647f);
		AudioController.Instance.SetLoopVolume(1f, false);
	}

	private void OnEyeShow() {
		BattleCameraController.instance.ShakeCamera(0.035f, 0.025f, float.MaxValue, float.MaxValue);
	}

	private void OnEyeHide() {
		BattleCameraController.instance.StopCameraShake();
	}
}
}
