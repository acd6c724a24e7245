/*
 * Static state carries a flashback across scene loads. queuedScene names the flashback scene to
 * load after the "flashback_text" intro scene, and returningFromFlashback tells the next
 * instance's Start to run the return effects. A flashback starts either in one call or in three
 * incremental transition steps. Every path that loads ends in LoadFlashbackScene, which sets the
 * character's progress flag, loads the intro scene and queues the flashback scene name. The intro
 * scene then calls StartAsyncLoadQueuedScene and AllowLoadQueuedScene to bring the queued scene
 * in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlashbackManager : MonoBehaviour {
	public static FlashbackManager instance;

	public static string queuedScene;
	/// <summary>
	/// This number is appended to the queued scene name, so the default of 1 gives, for example,
	/// "flashback_fighter_1".
	/// </summary>
	public static int flashbackStartScene = 1;
	public static bool startingFlashback;
	public static bool returningFromFlashback;

	public static void StartAsyncLoadQueuedScene() {
		// Nothing is loaded when no scene is queued.
		if (!string.IsNullOrEmpty(queuedScene)) {
			SceneLoader.StartAsyncLoad(queuedScene);
		}
	}

	/// <summary>
	/// Finishes the background load that StartAsyncLoadQueuedScene began.
	/// </summary>
	public static void AllowLoadQueuedScene() {
		SceneLoader.CompleteAsyncLoad();
	}

	void Awake() {
		instance = this;
	}

	void Start() {
		// The flag is cleared before the return coroutine starts, so the return effects run only
		// once per return.
		if (returningFromFlashback) {
			returningFromFlashback = false;
			StartCoroutine(ReturnFromFlashback());
		}
	}

	public void StartFlashbackImmediate(Character.Type character) {
		SaveLoad.SaveManager.Save();
		TavernCameraController.instance.Effects.FadeIn(Color.white, 0.5f);
		LoadFlashbackScene(character);
	}

	public void StartFlashback(Character.Type character, bool queueTransitionSound = false) {
		SaveLoad.SaveManager.Save();
		StartCoroutine(DoFlashback(character));
		if (queueTransitionSound) {
			CustomCoroutine.WaitThenExecute(1.5f, () => { AudioController.Instance.PlaySound("Platformer_Fall_Leadup"); }, true);
		}
	}

	/// <summary>
	/// Each incremental step stops this manager's running coroutines first, so an earlier step's
	/// effect cannot keep going. Only the first step saves, and only the third ends in a scene
	/// load.
	/// </summary>
	public void IncrementalFlashbackTransition1() {
		SaveLoad.SaveManager.Save();
		StopAllCoroutines();
		StartCoroutine(DoEffect1());
	}

	public void IncrementalFlashbackTransition2() {
		StopAllCoroutines();
		StartCoroutine(DoEffect2());
	}

	public void IncrementalFlashbackTransition3() {
		StopAllCoroutines();
		StartCoroutine(DoEffect3());
		CustomCoroutine.WaitThenExecute(1f, () => { AudioController.Instance.PlaySound("Platformer_Fall_Leadup"); });
	}

	public void NewSceneFromFlashback(string sceneName) {
		SceneLoader.Load("flashback_text");
		queuedScene = sceneName;
	}

	/// <summary>
	/// Types without a case set no flag but are still reported to analytics.
	/// </summary>
	void SetProgressFlag(Character.Type character) {
		switch (character) {
			case Character.Type.Platformer:
				GameData.SetFlagValue(GameData.MainProgressFlag.PlatformerFlashbackStarted);
				break;
			case Character.Type.Fighter:
				GameData.SetFlagValue(GameData.MainProgressFlag.FighterFlashbackStarted);
				break;
			case Character.Type.Sorceress:
				GameData.SetFlagValue(GameData.MainProgressFlag.SorceressFlashbackStarted);
				break;
			case Character.Type.Survivor:
				GameData.SetFlagValue(GameData.MainProgressFlag.SurvivorFlashbackStarted);
				break;
			case Character.Type.Spacemarine:
				GameData.SetFlagValue(GameData.MainProgressFlag.SpacemarineFlashbackStarted);
				break;
			case Character.Type.FirstPersonProtagonist:
				GameData.SetFlagValue(GameData.MainProgressFlag.FPPFlashbackStarted);
				break;
			default:
				break;
		}
		AnalyticsManager.ReportFlashbackReached(character);
	}

	/// <summary>
	/// Awards the achievement for the latest flashback reached in the order Platformer, Fighter,
	/// Sorceress, Survivor, Spacemarine, tested as "this flag is set and the next one is not". For
	/// example, with Platformer and Fighter set but Sorceress not, the first test fails and the
	/// Fighter achievement unlocks. Once the FPP flag is set, no branch matches.
	/// </summary>
	public static void UnlockFlashbackAchievement() {
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted) &&
			!GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted)) {
			AchievementManager.Unlock(Achievement.ACH_FLASHBACK_PLATFORMER);
		} else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted) &&
			!GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted)) {
			AchievementManager.Unlock(Achievement.ACH_FLASHBACK_FIGHTER);
		} else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SorceressFlashbackStarted) &&
			!GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted)) {
			AchievementManager.Unlock(Achievement.ACH_FLASHBACK_SORCERESS);
		} else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) &&
			!GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted)) {
			AchievementManager.Unlock(Achievement.ACH_FLASHBACK_SURVIVOR);
		} else if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted) &&
			!GameData.ProgressFlagMet(GameData.MainProgressFlag.FPPFlashbackStarted)) {
			AchievementManager.Unlock(Achievement.ACH_FLASHBACK_SPACEMARINE);
		}
	}

	void SpecialCasesOnReturn() {
		switch (CharacterSelector.instance.currentCharacter.type) {
			case Character.Type.Fighter:
				CharacterSelector.instance.currentCharacter.Dialogue.face.SetEmotion(CharacterFace.Emotion.Quiet);
				break;
			case Character.Type.Spacemarine:
				TavernCameraController.instance.Effects.FadeIn(Color.white, 0.5f, true);
				break;
			default:
				break;
		}
	}

	IEnumerator DoEffect1() {
		TavernCameraController.instance.Effects.FadeOut(Color.white, 2f);
		yield return new WaitForSeconds(0.1f);
		TavernCameraController.instance.Effects.FadeIn(Color.white, 0.5f, false);
	}

	IEnumerator DoEffect2() {
		TavernCameraController.instance.Effects.FadeOut(Color.white, 2f);
		yield return new WaitForSeconds(0.1f);
		TavernCameraController.instance.Effects.BlackAndWhite();
		TavernCameraController.instance.Effects.FadeIn(Color.white, 0.5f, false);
	}

	/// <summary>
	/// After a 4.5 second wait the time scale is reset to 1 before the load, and the current
	/// character's flashback is used.
	/// </summary>
	IEnumerator DoEffect3() {
		startingFlashback = true;
		TavernCameraController.instance.SetZoom(3f, 0.1f);
		TavernCameraController.instance.Effects.FadeOut(Color.white, 0.01f);
		yield return new WaitForSeconds(4.5f);
		Time.timeScale = 1f;
		LoadFlashbackScene(CharacterSelector.instance.currentCharacter.type);
	}

	IEnumerator DoFlashback(Character.Type character) {
		startingFlashback = true;
		Cursor.instance.Hide();
		TavernCameraController.instance.Effects.FadeOut(Color.white, 2f);
		yield return new WaitForSeconds(0.25f);
		// The slowed black-and-white zoom is skipped only in the demo build when demoProgress is
		// 3.
		if (!ScriptDefines.SXSW_DEMO || SXSWIntroSequencer.demoProgress != 3) {
			CharacterSelectionPortraits.instance.gameObject.SetActive(false);
			// At a time scale of 0.8, the 2 and 4 second scaled waits below last 2.5 and 5 seconds
			// in real time.
			Time.timeScale = 0.8f;
			TavernCameraController.instance.Effects.BlackAndWhite();
			TavernCameraController.instance.Effects.FadeIn(Color.white, 0.5f, false);
			yield return new WaitForSeconds(2f);
			TavernCameraController.instance.SetZoom(3f, 0.1f);
			TavernCameraController.instance.Effects.FadeOut(Color.white, 0.01f);
			yield return new WaitForSeconds(4f);
			Time.timeScale = 1f;
		}
		LoadFlashbackScene(character);
	}

	/// <summary>
	/// Unlocks the achievement for flashbacks reached so far, stops the music loop and fades in
	/// from white. It also applies the per-character special cases.
	/// </summary>
	IEnumerator ReturnFromFlashback() {
		UnlockFlashbackAchievement();
		startingFlashback = false;
		AudioController.Instance.StopLoop();
		TavernCameraController.instance.Effects.FadeIn(Color.white, 0.01f, true);
		SpecialCasesOnReturn();
		yield break;
	}

	void LoadFlashbackScene(Character.Type character) {
		SetProgressFlag(character);
		SceneLoader.Load("flashback_text");
		// For Sorceress with the default start scene, this queues "flashback_sorceress_1".
		queuedScene = "flashback_" + character.ToString().ToLower() + "_" + flashbackStartScene.ToString();
		startingFlashback = false;
	}
}
