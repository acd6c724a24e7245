/*
 * Waits two seconds, then triggers the child Animator's close; both portal handlers play a thump
 * and a white fade, the open one starting a camera shake and the close one stopping the camera's
 * coroutines.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSorceress {
public class FireStormSpell : BattleMoveAnimation {

	protected override IEnumerator ExecuteMove() {
		yield return new WaitForSeconds(2f);
		GetComponentInChildren<Animator>().SetTrigger("close");
	}

	private void OnPortalOpen() {
		AudioController.Instance.PlaySound("rock_thump");
		BattleCameraController.instance.Effects.FadeIn(Color.white, 2f, true);
		BattleCameraController.instance.ShakeCamera(0.03f, 0.02f, float.MaxValue, 4f);
	}

	private void OnPortalClose() {
		AudioController.Instance.PlaySound("rock_thump");
		BattleCameraController.instance.Effects.FadeIn(Color.white, 2f, true);
		BattleCameraController.instance.StopCameraCoroutines();
	}
}
}
