/*
 * Runs the final cutscene as a chain of coroutines, timed partly by fixed waits and partly by text
 * events from the music. Start begins SceneSequencePart1, which plays the barkeep's and each
 * character's dialogue and lights the table corners. It then waits for music flags, slows time,
 * and hands control to CursorMatchSequence, which ends only once the player moves the cursor onto
 * the marker. Part 1 then starts SceneSequencePart2, which opens the hex portal, switches the
 * music loop and finally starts FinalZoomSequence. OnMusicEvent sets boolean flags that the
 * coroutines poll, except for "EndScene", which saves completion and loads the credits scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SonicBloom.Koreo;
using UnityEngine.Video;

public class FinalSceneSequencer : MonoBehaviour {

	[Header("Scene References")]
	[SerializeField] BasicCameraController cam;
	[SerializeField] LightningFlasher flasher;
	[SerializeField] Transform artifact;
	[SerializeField] Transform artifactGlow;
	/// <summary>
	/// FinalZoomSequence enables each of these and sets its target alpha to 0, so the candles fade
	/// out during the zoom.
	/// </summary>
	[SerializeField] List<LerpAlpha> fadingCandles = new List<LerpAlpha>();
	[SerializeField] GameObject videoPlaceholder;
	/// <summary>
	/// During the final zoom, each object is sent to a point two units below its current world
	/// position.
	/// </summary>
	[SerializeField] List<LerpPosition> finalZoomMovingObjs = new List<LerpPosition>();

	[Header("Characters")]
	[SerializeField] Animator barkeepAnim;
	[SerializeField] BarkeepDialogue barkeepSpeaker;
	[SerializeField] Animator butlerAnim;
	[SerializeField] LerpPosition leftSideCharacters;
	[SerializeField] LerpPosition rightSideCharacters;
	/// <summary>
	/// characters, frontFaces and sideFaces are parallel lists. SetCharacterLookingForward uses a
	/// character's index here to pick its faces, so all three must share order and length. Part 1
	/// also indexes this list by table-corner index, so it needs at least as many entries as
	/// tableCorners.
	/// </summary>
	[SerializeField] List<Character> characters;
	[SerializeField] List<GameObject> frontFaces;
	[SerializeField] List<GameObject> sideFaces;

	[Header("Resources")]
	[SerializeField] TMP_FontAsset pixelRunesFont;

	[Header("Table Effects")]
	[SerializeField] List<Animation> tableCorners;
	int cornerIndex = 0;

	[Header("Hex Portal Effects")]
	[SerializeField] GameObject windowPortal;
	[SerializeField] Transform cursorMarker;
	[SerializeField] Camera effectsCamera;
	[SerializeField] GameObject shearDistortion;
	[SerializeField] GameObject edgeDistortion;
	[SerializeField] GameObject edgeParticles;
	[SerializeField] GameObject distortionRing;
	[SerializeField] GameObject portalEdge;

	[SerializeField] VideoPlayer videoPlayer;
	[SerializeField] SpriteMask videoMask;

	[SerializeField] Animation environmentAnim;
	[SerializeField] LinearLerpAlpha backFade;

	[SerializeField] Animator spiderAnim;

	[Header("Debug")]
	[SerializeField] bool skipToHexOpen;

	/// <summary>
	/// These flags are set only by OnMusicEvent and are never cleared. A marker that fired before a
	/// WaitUntil began therefore still lets that wait pass at once.
	/// </summary>
	bool track1TimeStop;
	bool track1PreTimeStop;
	bool track2StartVideo;
	bool track2VideoFullscreen;

	void Start() {
		AudioController.Instance.SetLooping(false);
		// The name is fully qualified because this file also uses the game's own Cursor class
		// through Cursor.instance.
		UnityEngine.Cursor.lockState = CursorLockMode.None;
		videoPlayer.skipOnDrop = true;
		StartCoroutine(SceneSequencePart1());
	}

	/// <summary>
	/// Lights a fixed six corners, so characters and tableCorners need at least six entries each.
	/// It then goes straight to part 2 without the dialogue or the cursor match.
	/// </summary>
	void SkipToHexOpen() {
		for (int i = 0; i < 6; i++) {
			ActivateCorner(i);
		}
		ToggleEffectsCamera(true);
		ActivateAllCornerBeams();
		StartCoroutine(SceneSequencePart2());
	}

	/// <summary>
	/// Unsubscribes from both tracks by name, while the subscriptions in the sequences pass only
	/// the handler.
	/// </summary>
	void OnDisable() {
		AudioController.Instance.UnSubscribeToMusicEvent("finalscene_1", OnMusicEvent);
		AudioController.Instance.UnSubscribeToMusicEvent("finalscene_2", OnMusicEvent);
	}

	void OnMusicEvent(KoreographyEvent evt) {
		if (evt.HasTextPayload()) {
			// Spaces are stripped so that a payload such as "Time Stop" still matches the case
			// labels below.
			var text = evt.GetTextValue().Replace(" ", string.Empty);
			Debug.Log(text + " at " + AudioController.Instance.GetComponent<AudioSource>().time.ToString("0.00") + "s");
			switch (text) {
				case "TimeStop":
					track1TimeStop = true;
					break;
				case "PreTimeStop":
					track1PreTimeStop = true;
					break;
				case "StartVideo":
					track2StartVideo = true;
					break;
				case "VideoFullscreen":
					track2VideoFullscreen = true;
					break;
				// Saves the post-game configs, marks the save file as complete and writes it to
				// disk, all before the credits scene is loaded.
				case "EndScene":
					SaveLoad.SaveConfigs.PostGame();
					SaveLoad.SaveManager.saveFile.gameComplete = true;
					SaveLoad.SaveManager.SaveToFile();
					SceneLoader.Load("credits_2");
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Characters start in side view and switch to facing front at the time-stop moment. Holding
	/// the debug skip key drops the fixed pauses, but the dialogue and music waits still apply.
	/// </summary>
	IEnumerator SceneSequencePart1() {
		AudioController.Instance.SubscribeToMusicEvent(OnMusicEvent);
		cam.Effects.FadeIn(Color.white, 0.008f);
		foreach (var character in characters) {
			SetCharacterLookingForward(character, false);
		}
		butlerAnim.Play("upright", 0, 0);

		if (!S6Debug.SkipKeyHeld()) {
			yield return new WaitForSeconds(4.25f);
		}

		DialogueHandler.instance.RunEventById("FinalSceneBarkeep1", barkeepSpeaker);
		yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);
		yield return new WaitForSeconds(0.4f);
		barkeepSpeaker.SpeakMessageWithFontOverride("[t:fixed][e:Possessed][t:0.12]a beeper perhaps[w:0.4] his father pure evil", pixelRunesFont);
		yield return new WaitWhile(() => barkeepSpeaker.isSpeaking);

		ActivateArtifact();
		barkeepSpeaker.face.SetEmotion(CharacterFace.Emotion.Calm);
		if (!S6Debug.SkipKeyHeld()) {
			yield return new WaitForSeconds(1);
		}

		barkeepSpeaker.SpeakMessage("[t:fixed]My loyal patrons,[w:0.4] tonight we are[w:0.15] [p][t:0.01]all[w:0.25][t:0] killers.");
		yield return new WaitWhile(() => barkeepSpeaker.isSpeaking);

		// For each corner i, the character at the same index runs the dialogue event "FinalScene"
		// plus its type name. Corner i lights up only after that dialogue ends.
		for (int i = 0; i < tableCorners.Count; i++) {
			if (!S6Debug.SkipKeyHeld()) {
				yield return new WaitForSeconds(1.2f);
			}
			DialogueHandler.instance.RunEventById("FinalScene" + characters[i].type.ToString(), characters[i].GetComponent<DialogueSpeaker>());
			yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

			ActivateCorner(i);
		}

		yield return new WaitForSeconds(1.75f);
		// If PreTimeStop arrived during the 1.75 second pause, this wait passes immediately
		// because the flag persists.
		yield return new WaitUntil(() => track1PreTimeStop);
		barkeepSpeaker.SpeakMessageWithFontOverride("[t:fixed][t:0.12]yo mama", pixelRunesFont);
		yield return new WaitWhile(() => barkeepSpeaker.isSpeaking);
		yield return new WaitForSeconds(0.3f);

		yield return new WaitUntil(() => track1TimeStop);
		AudioController.Instance.PlaySound("lightning_clap");
		artifact.GetComponent<Animation>().Stop();
		ActivateAllCornerBeams();
		
		cam.Effects.FadeIn(Color.white, 0.1f);
		ToggleEffectsCamera(true);
		windowPortal.SetActive(true);
		// Game time runs at a quarter speed from here until CursorMatchSequence resets it. The
		// wait below is therefore real time, since a scaled 2 second wait would last 8 seconds.
		Time.timeScale = 0.25f;
		foreach (var character in characters) {
			SetCharacterLookingForward(character, true);
		}

		yield return new WaitForSecondsRealtime(2);
		barkeepSpeaker.SpeakMessage("[t:realtime][t:fixed][t:0.1]Go on.[w:0.3] It's your turn.");

		// Part 1 waits for the cursor match to finish, and that sequence restores the time scale
		// to 1.
		yield return StartCoroutine(CursorMatchSequence());

		if (barkeepSpeaker.isSpeaking) {
			barkeepSpeaker.Interrupt();
		}

		StartCoroutine(SceneSequencePart2());
	}

	/// <summary>
	/// The game's cursor sprite is hidden for the rest of the scene. The music switches to the
	/// second track and is subscribed again so its markers reach OnMusicEvent. The zoom is started
	/// without being waited on, so part 2 ends right after it starts.
	/// </summary>
	IEnumerator SceneSequencePart2() {
		windowPortal.SetActive(false);
		Cursor.instance.visibleCursor.GetComponentInChildren<SpriteRenderer>().enabled = false;

		ToggleHexPortal(true);
		ToggleHexEdgeParticles(true);
		cam.Effects.FadeIn(Color.white, 0.01f);
		AudioController.Instance.SetLoop("finalscene_2");
		AudioController.Instance.SubscribeToMusicEvent(OnMusicEvent);

		AchievementManager.Unlock(Achievement.ACH_PROGRESS_FINAL);

		yield return new WaitForSeconds(5);
		spiderAnim.SetTrigger("descend");

		DialogueHandler.instance.RunEventById("FinalSceneBarkeep2", barkeepSpeaker);
		yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

		yield return new WaitForSeconds(2.5f);
		barkeepSpeaker.SpeakMessageWithFontOverride("[t:fixed][t:0.12]sarsapazilla", pixelRunesFont);

		// StartVideo hides the placeholder, plays the video, turns on the shear distortion and
		// makes the spider jump.
		yield return new WaitUntil(() => track2StartVideo);
		StartMovie();
		shearDistortion.SetActive(true);
		spiderAnim.SetTrigger("jump");

		yield return new WaitForSeconds(0.25f);

		yield return new WaitForSeconds(0.75f);

		DialogueHandler.instance.RunEventById("FinalSceneBarkeep3", barkeepSpeaker);
		yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

		yield return new WaitForSeconds(1);
		barkeepAnim.SetTrigger("turn");

		yield return new WaitForSeconds(2.25f);
		barkeepAnim.SetTrigger("handup");
		yield return new WaitForSeconds(1.5f);
		StartCoroutine(FinalZoomSequence());
	}

	/// <summary>
	/// Loops once per frame until the cursor is within 0.05 units of the marker. The normalized
	/// distance is the distance divided by 10, clamped to 0 to 1. At 5 units it is 0.5, so
	/// intensity and frequency are both 0.01. At 10 or more units the intensity is 0 and the
	/// frequency is 0.02, so the shake grows stronger as the cursor nears the marker.
	/// </summary>
	IEnumerator CursorMatchSequence() {
		cam.ShakeCamera(0f, 1f, 35f);
		var cursorDistance = float.MaxValue;

		while (cursorDistance > 0.05f) {
			cursorDistance = Vector2.Distance(Cursor.instance.transform.position, cursorMarker.position);
			var normalizedDistance = Mathf.Clamp(cursorDistance / 10f, 0f, 1f);

			cam.SetShakeIntensity(0.02f * (1f - normalizedDistance));
			cam.SetShakeFrequency(0.02f * normalizedDistance);
			yield return new WaitForEndOfFrame();
		}

		cam.StopCameraShake();
		// The cursor component is disabled and its visible sprite is snapped onto the marker, so
		// it rests exactly there despite the 0.05 tolerance.
		Cursor.instance.enabled = false;
		Cursor.instance.visibleCursor.transform.position = cursorMarker.position;
		AudioController.Instance.PlaySound("Door_Missing");
		cam.Effects.FadeIn(Color.white, 0.1f);

		// This is a real-time wait because the time scale is still 0.25 until the next line.
		yield return new WaitForSecondsRealtime(2f);
		Time.timeScale = 1f;
	}

	/// <summary>
	/// The backdrop fades in, the camera zooms and refocuses, and the side character groups slide
	/// outward and double in scale. The coroutine then waits for the VideoFullscreen marker.
	/// </summary>
	IEnumerator FinalZoomSequence() {
		backFade.gameObject.SetActive(true);
		backFade.LerpTo(1f, 0.5f);
		cam.StopCameraShake();
		cam.SetZoom(3.1f, 5);
		cam.SetFocusPoint(new Vector2(0f, 1.52f), 5);
		leftSideCharacters.LocalPosition = new Vector2(-5.5f, -0.5f);
		leftSideCharacters.GetComponent<LerpScale>().Scale = Vector2.one * 2;
		rightSideCharacters.LocalPosition = new Vector2(5.5f, -0.5f);
		rightSideCharacters.GetComponent<LerpScale>().Scale = Vector2.one * 2;

		foreach (var item in fadingCandles) {
			item.enabled = true;
			item.intendedAlpha = 0f;
		}
		foreach (var item in finalZoomMovingObjs) {
			item.enabled = true;
			item.Position = (Vector2)item.transform.position + Vector2.down * 2;
		}

		// For fullscreen, the mask is turned off, the video quad is scaled to 14 by 8, and it
		// moves to the "TopUI" sorting layer so it draws over the scene.
		yield return new WaitUntil(() => track2VideoFullscreen);
		shearDistortion.SetActive(false);
		videoMask.enabled = false;
		videoPlayer.transform.localScale = new Vector3(14f, 8f, 1f);
		videoPlayer.GetComponent<Renderer>().sortingLayerName = "TopUI";
	}

	/// <summary>
	/// Shows either the front or the side face and points the character's HumanDialogue mouth and
	/// face at the visible one, so speech and emotions animate the face being shown. c must be in
	/// characters, because IndexOf returning -1 would make the list lookups throw.
	/// </summary>
	void SetCharacterLookingForward(Character c, bool lookingForward) {
		var front = frontFaces[characters.IndexOf(c)];
		var side = sideFaces[characters.IndexOf(c)];
		front.SetActive(lookingForward);
		side.SetActive(!lookingForward);
		var dialogue = c.GetComponentInChildren<HumanDialogue>();
		dialogue.mouth = lookingForward ? front.GetComponentInChildren<CharacterMouth>() : side.GetComponentInChildren<CharacterMouth>();
		dialogue.face = lookingForward ? front.GetComponentInChildren<CharacterFace>() : side.GetComponentInChildren<CharacterFace>();
	}

	void ActivateArtifact() {
		cam.Effects.FadeIn(Color.white, 0.1f);
		AudioController.Instance.PlaySound("Sado_Hands 4");
		artifact.GetComponent<Animation>().Play();
		flasher.Flash();
		// The flasher fires once and then stays paused.
		flasher.Paused = true;
		// Reparenting the glow onto the artifact makes it follow the jitter enabled on the next
		// line.
		artifactGlow.SetParent(artifact);
		artifact.GetComponent<JitterPosition>().enabled = true;
	}

	/// <summary>
	/// Raises the character's hand at once, then plays the corner animation and the pulse sound 0.2
	/// seconds later. index must be valid in both characters and tableCorners.
	/// </summary>
	void ActivateCorner(int index) {
		characters[index].animationController.GetComponent<Animator>().SetTrigger("handup");
		CustomCoroutine.WaitThenExecute(0.2f, () => {
			tableCorners[index].Play();
			AudioController.Instance.PlaySound("Hex_Pulse");
		});
	}

	void ActivateAllCornerBeams() {
		foreach (var item in tableCorners) {
			// Each corner needs a child named "beam" with a SpriteRenderer. Setting its color to
			// white makes the beam fully opaque.
			item.transform.Find("beam").GetComponent<SpriteRenderer>().color = Color.white;
		}
	}

	void StartMovie() {
		videoPlaceholder.SetActive(false);
		videoPlayer.Play();
	}

	void ToggleEffectsCamera(bool on) {
		effectsCamera.gameObject.SetActive(on);
	}

	/// <summary>
	/// Turning the portal on also starts the shake, the environment animation, the barkeep's float
	/// and the edge distortion. The off branch only hides the edge and stops the shake.
	/// </summary>
	void ToggleHexPortal(bool on) {
		portalEdge.gameObject.SetActive(on);
		if (on) {
			cam.ShakeCamera(0.03f, 0.025f, 35f);
			environmentAnim.Play();
			barkeepAnim.SetTrigger("float");
			edgeDistortion.SetActive(true);
		} else {
			cam.StopCameraShake();
		}
	}

	void ToggleDistortionRing(bool on) {
		distortionRing.gameObject.SetActive(on);
	}

	void ToggleHexEdgeParticles(bool on) {
		edgeParticles.gameObject.SetActive(on);
	}
}
