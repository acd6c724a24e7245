/*
 * Plays a two-second storm centered on the world origin: a white flash, particles, a muffled and
 * quieter music loop and an endless camera shake, then stops the shake, calls OnMoveHit, resets
 * the loop and flashes again as the particles turn off.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackSorceress {
public class AnkhStormSpell : BattleMoveAnimation {

	[SerializeField] private GameObject particlesParent;

	protected override IEnumerator ExecuteMove() {
		BattleCameraController.instance.Effects.FadeOut(Color.white, 8f);
		yield return new WaitForSeconds(0.1f);
		BattleCameraController.instance.Effects.FadeIn(Color.white, 3f, false);
		particlesParent.SetActive(true);
		AudioController.Instance.SetLoopCutoff(500f);
		AudioController.Instance.SetLoopVolume(0.5f, false);

		transform.position = Vector2.zero;
		BattleCameraController.instance.ShakeCamera(0.035f, 0.025f, float.MaxValue, float.MaxValue);

		yield return new WaitForSeconds(2f);

		BattleCameraController.instance.StopCameraShake();
		// The hit lands only after the two-second wait, once the shake has stopped.
		OnMoveHit();
		AudioController.Instance.SetLoopCutoff(2147483647f);
		AudioController.Instance.SetLoopVolume(1f, false);
		BattleCameraController.instance.Effects.FadeOut(Color.white, 8f);
		yield return new WaitForSeconds(0.1f);
		particlesParent.SetActive(false);
		BattleCameraController.instance.Effects.FadeIn(Color.white, 3f, false);
	}
}
}
