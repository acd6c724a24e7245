/*
 * Shows the title card between the tavern and a flashback. It finds the entry whose scene matches
 * FlashbackManager.queuedScene, shows its localized title, subtitle and optional mod text, and
 * starts its music. It also begins loading the queued scene in the background unless the entry
 * uses an additive scene. After a hold of 5 seconds plus the entry's adjustment, or sooner if
 * Confirm is held, it fades through white and either releases the background load or loads the
 * scene directly.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Collections;

public class FlashbackTextScene : MonoBehaviour {
	[System.Serializable]
	public class FlashbackIntroEntry {
		public string scene;
		[TextArea] public string gameName;
		public string subText;
		public AudioClip music;
		public string modName;
		public float adjustWaitTime;
		public bool hasAdditiveScene;
		public string SceneId => scene;
		/// <summary>
		/// An entry without a clip gives an empty id, which makes StartBGM stop the current loop.
		/// </summary>
		public string MusicId => music != null ? music.name : string.Empty;
	}

	[SerializeField] LinearLerpAlpha fadeScreen;
	[SerializeField] TextMeshPro text;
	[SerializeField] TextMeshPro dateText;
	[SerializeField] TextMeshPro modText;
	[Header("Scene Entries")]
	public List<FlashbackIntroEntry> introEntries = new List<FlashbackIntroEntry>();

	void Start() {
		StartCoroutine(FlashbackSequence());
		// Resets the time scale in case the tavern left it slowed, so the hold timer counts at
		// normal speed.
		Time.timeScale = 1f;
	}

	FlashbackIntroEntry GetCurrentEntry() {
		var sceneName = FlashbackManager.queuedScene;
		var entry = introEntries.Find(x => x.SceneId == sceneName);
		// The survivor map is swapped for a different entry by progress flag. The later
		// "flashback_survivor_5" check wins over "flashback_survivor_2" when both are set.
		if (sceneName == "flashback_survivor_map") {
			if (GameData.SurvivorData.progressFlags.Contains("flashback_survivor_5")) {
				return introEntries.Find(x => x.SceneId == "Map_BossRush");
			}
			if (GameData.SurvivorData.progressFlags.Contains("flashback_survivor_2")) {
				return introEntries.Find(x => x.SceneId == "Map_AliensMod");
			}
		}
		return entry;
	}

	void StartBGM() {
		var entry = GetCurrentEntry();
		// With no matching entry, the music is left unchanged.
		if (entry != null) {
			if (string.IsNullOrEmpty(entry.MusicId)) {
				AudioController.Instance.StopLoop();
			} else {
				AudioController.Instance.SetLoop(entry.MusicId);
				AudioController.Instance.FadeInLoop(1, 1);
			}
		}
	}

	void SetText() {
		var entry = GetCurrentEntry();
		if (entry != null) {
			text.text = "<i>" + Localization.LocalizeText(entry.gameName) + "</i>\n";
			dateText.text = Localization.LocalizeText(entry.subText);
			if (!string.IsNullOrEmpty(entry.modName)) {
				modText.gameObject.SetActive(true);
				modText.text = Localization.LocalizeText(entry.modName);
			} else {
				modText.gameObject.SetActive(false);
			}
		}
	}

	IEnumerator FlashbackSequence() {
		SetText();
		StartBGM();
		var entry = GetCurrentEntry();
		if (entry != null && entry.hasAdditiveScene) {

		} else {
			FlashbackManager.StartAsyncLoadQueuedScene();
		}

		fadeScreen.GetComponent<SpriteRenderer>().color = Color.white;
		fadeScreen.LerpTo(0f, 1f);

		if (!S6Debug.SkipKeyHeld()) {
			// With an adjustWaitTime of -1.5, for example, the card holds for 3.5 seconds.
			var waitTime = 5f + (entry != null ? entry.adjustWaitTime : 0);
			float timer = 0f;
			while (timer < waitTime && !Input.GetButton("Confirm")) {
				timer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
		}

		fadeScreen.LerpTo(1f, 1f);
		yield return new WaitForSeconds(0.5f);
		fadeScreen.LerpTo(0f, 1f);

		// The fade sprite survives the scene change so its fade back to clear plays over the new
		// scene. It is destroyed after 3 seconds.
		DontDestroyOnLoad(fadeScreen.gameObject);
		Destroy(fadeScreen.gameObject, 3f);

		// Additive entries never started the background load, so they are loaded directly here.
		if (entry != null && entry.hasAdditiveScene) {
			SceneLoader.Load(FlashbackManager.queuedScene);
		} else {
			FlashbackManager.AllowLoadQueuedScene();
		}
	}
}
