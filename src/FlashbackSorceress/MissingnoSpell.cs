/*
 * Turns the hit into a deliberate game exit: with a current player unit, it shows a crash sprite,
 * plays a glitch, stops the music, freezes time, blanks the main camera and quits.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSorceress {
public class MissingnoSpell : BattleMoveAnimation {

	[SerializeField] private GameObject crashSprite;

	protected override void OnMoveHit() {
		if (BattleManager.instance.CurrentPlayerUnit != null) {
			StartCoroutine(Crash());
		}

		base.OnMoveHit();
	}

	/// <summary>
	/// Realtime waits are used because timeScale 0 would stall scaled waits.
	/// </summary>
	private IEnumerator Crash() {
		AchievementHelper.CrashAchievement(Achievement.ACH_SUPERSECRET_1, 3f);

		crashSprite.SetActive(true);
		AudioController.Instance.PlaySound("tvglitch");
		AudioController.Instance.StopLoop();

		Time.timeScale = 0f;
		yield return new WaitForSecondsRealtime(1f);
		Camera.main.enabled = false;
		yield return new WaitForSecondsRealtime(1f);

		Application.Quit();
	}
}
}
