/*
 * Drives a scripted bar flashback scene as one coroutine that moves through fixed stages. Once the
 * first patron is gone, it starts the looping track and subscribes to its Koreography events.
 * OnMusicEvent turns each text payload into either an instant screen effect or a one-way flag.
 * SceneSequence waits on those flags in order to show Irving, play the dialogue cutscenes, raise
 * TV distortion and lower screen SFX volume. It ends by blinking in the face shot and, in
 * FPPScene7, starting the finale transition.
 */
using Framework.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using FlashbackBarkeep;
using PixelCrushers.DialogueSystem;
using SonicBloom.Koreo;

namespace FlashbackFPP
{

public class BarkeepFlashbackSequencer : CodePuzzleSequencer
{
	[Header("Barkeep Flashback")]
	[SerializeField] private BarPatron initialPatron;
	[SerializeField] private BarkeepFlashbackCutscene cutscene;
	[SerializeField] private BartenderGameManager game;
	[SerializeField] private PatronSpawner spawner;
	[SerializeField] private BarPatron irving;
	[SerializeField] private Barkeep barkeep;
	[SerializeField] private GameObject squareGlitch;
	[SerializeField] private GameObject cutsceneBackground;
	[SerializeField] private GameObject faceGlitch;
	[SerializeField] private GameObject faceShot;
	[SerializeField] private OLDTVScreen tvEffect;
	[SerializeField] private GameObject butler;

	private bool glitching;
	
	private int sceneProgress;
	
	/// <summary>
	/// Set only by OnMusicEvent and never reset, so a cue that arrives before SceneSequence reaches
	/// its wait is kept and that wait then passes at once.
	/// </summary>
	private bool irvingAppear;
	private bool irvingDisappear;
	
	private bool dialogue1;
	private bool dialogue2;
	private bool dialogue3;
	
	private bool stringsTriggered;
	private bool finalMelodyTriggered;
	private bool zoomOutTriggered;

	private bool showFace;

	/// <summary>
	/// Set once the music subscription is made, so OnDisable unsubscribes only if SceneSequence got
	/// that far.
	/// </summary>
	private bool subscribedToKoreo;

	private const string BGM_ID = "FPP_Oh_Susannah";
	
	protected override void Start()
	{
		base.Start();

		StartCoroutine(SceneSequence());
	}

	private void OnDisable()
	{
		if (subscribedToKoreo)
		{
			AudioController.Instance.UnSubscribeToMusicEvent(BGM_ID, OnMusicEvent);
		}
	}
	
	private IEnumerator SceneSequence()
	{
		// Fetched once up front, because its mixer's exposed volume is lowered in three later
		// steps (-6, -8, then -10 dB) as the scene goes on.
		AudioMixerGroup mixerGroup = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Screen SFX");
	
		yield return new WaitForSeconds(3f);
		
		initialPatron.gameObject.SetActive(true);

		// Unity's overloaded == makes a destroyed object compare equal to null, so this waits
		// until the first patron object has been destroyed.
		yield return new WaitUntil(() => initialPatron == null);

		spawner.enabled = true;
		
		// Music events only arrive after this subscription, so every later flag wait depends on
		// the looping track having started here.
		AudioController.Instance.SetLoop(BGM_ID);
		AudioController.Instance.SubscribeToMusicEvent(OnMusicEvent);
		subscribedToKoreo = true;
		
		yield return new WaitUntil(() => irvingAppear);
		
		// Awaited rather than fired off, so the full-strength flash ends and resets grain before
		// NoiseOn sets a steady 0.75. That level lasts until a NoiseOff cue or another flash
		// resets it.
		yield return StartCoroutine(DoNoiseFlash(0.2f));
		
		NoiseOn(0.75f);
		
		PatronsActive(false);
		
		irving.gameObject.SetActive(true);

		barkeep.ShowWheelchair = true;
		
		yield return new WaitUntil(() => irvingDisappear);

		barkeep.ShowWheelchair = false;
		
		NoiseFlash(0.2f);
		
		PatronsActive(true);
		
		irving.gameObject.SetActive(false);
		
		yield return new WaitUntil(() => dialogue1);
		
		NoiseFlash(0.2f);
		
		butler.SetActive(false);
		
		// Uses the defaults, so the barkeep and patrons are paused during dialogue 1 and resumed
		// after it.
		yield return StartCoroutine(ShowDialogue(1));
		
		SetDistortionMagnitude(0.01f);
		
		yield return new WaitUntil(() => dialogue2);

		NoiseFlash(0.2f);
		
		SetDistortionMagnitude(0.02f);

		cutsceneBackground.SetActive(false);

		// Passing false for disableGame keeps the bar game running behind dialogues 2 and 3.
		yield return StartCoroutine(ShowDialogue(2, true, false));
		
		mixerGroup.audioMixer.SetFloat("Screen SFX Volume", -6f);
		
		squareGlitch.SetActive(true);
		
		yield return new WaitUntil(() => dialogue3);

		NoiseFlash(0.2f);

		SetDistortionMagnitude(0.03f);

		yield return StartCoroutine(ShowDialogue(3, true, false));
		
		mixerGroup.audioMixer.SetFloat("Screen SFX Volume", -8f);

		cutsceneBackground.SetActive(true);

		PatronsActive(true);

		yield return new WaitUntil(() => stringsTriggered);
		
		SetDistortionMagnitude(0.05f);

		// Leaves the cutscene open after dialogue 4 and pauses gameplay only while it plays.
		yield return StartCoroutine(ShowDialogue(4, false));
		
		mixerGroup.audioMixer.SetFloat("Screen SFX Volume", -10f);
		
		yield return new WaitUntil(() => finalMelodyTriggered);
		
		game.gameObject.SetActive(false);
		squareGlitch.SetActive(false);

		NoiseFlash(0.2f);
		
		SetDistortionMagnitude(0f);

		cutscene.ShowStomping();

		yield return new WaitUntil(() => zoomOutTriggered);
		
		OnSceneCompleted();
		
		yield return new WaitUntil(() => showFace);

		// Not awaited, so the 20-second wait below runs alongside the face blinks.
		StartCoroutine(ShowFaceFinal());

		yield return new WaitForSeconds(20f);
		
		// Only an FPPScene7 runs the finale; in any other scene the sequence simply ends here.
		FPPScene7 scene7 = FPPScene.instance as FPPScene7;
		
		if (scene7 != null)
		{
			StartCoroutine(scene7.FinaleTransition());
		}
	}

	protected override void Update()
	{
		// While the in-game options are paused, the base CodePuzzleSequencer update does not run
		// at all.
		if (InGameOptions.Paused)
		{
			return;
		}
		
		base.Update();
	}

	/// <summary>
	/// Plays one cutscene and waits for it to finish. With disableGame true, the barkeep and
	/// patrons are switched off first and back on afterwards; with false, gameplay keeps running.
	/// closeAfter is passed straight to the cutscene.
	/// </summary>
	private IEnumerator ShowDialogue(int index, bool closeAfter = true, bool disableGame = true)
	{
		if (disableGame)
		{
			barkeep.enabled = false;
			PatronsActive(false);
		}

		yield return StartCoroutine(cutscene.CutSceneSequence(index, closeAfter));

		if (disableGame)
		{
			barkeep.enabled = true;
			PatronsActive(true);
		}
	}

	/// <summary>
	/// Toggles both the patrons already spawned and the spawner itself, so no new patrons appear
	/// while inactive.
	/// </summary>
	private void PatronsActive(bool active)
	{
		spawner.SetPatronsActive(active);
		spawner.enabled = active;
	}
	
	// effects
	
	private void Glitch(float length)
	{
		FPPCodeCameraController.instance.Effects.GlitchScreen(length);

		// Flips the wheelchair on each call rather than setting it, so an even number of Glitch
		// cues leaves it as it was.
		barkeep.ShowWheelchair = !barkeep.ShowWheelchair;
	}

	private void NoiseFlash(float length)
	{
		StartCoroutine(DoNoiseFlash(length));
	}

	private void NoiseOn(float intensity)
	{
		// Setting min and max to the same value pins the grain to one level; NoiseOff restores the
		// 0.01–0.02 range.
		NoiseEffect noise = FPPCodeCameraController.instance.GetComponent<NoiseEffect>();

		noise.grainIntensityMin = intensity;
		noise.grainIntensityMax = intensity;
	}

	private void NoiseOff()
	{
		NoiseEffect noise = FPPCodeCameraController.instance.GetComponent<NoiseEffect>();

		noise.grainIntensityMin = 0.01f;
		noise.grainIntensityMax = 0.02f;
	}

	private void Invert(float length)
	{
		StartCoroutine(DoInvert(length));
	}
	
	private void Shear()
	{
		FPPScene7 scene = FPPScene.instance as FPPScene7;
		
		if (scene != null)
		{
			scene.ShearEffect();
		}
	}

	private void FaceGlitch(float length)
	{
		StartCoroutine(DoFaceGlitch(length));
	}

	private void SetDistortionMagnitude(float magnitude)
	{
		// Static is kept at twice the chromatic aberration, for example 0.05 gives 0.1 static, and
		// 0 turns both off.
		tvEffect.chromaticAberrationMagnetude = magnitude;
		tvEffect.staticMagnetude = magnitude * 2f;
	}
	
	private IEnumerator DoInvert(float length)
	{
		// Rolls the game camera upside down and later resets it to zero rotation, not to its prior
		// angles, so overlapping inverts all end when the first one finishes.
		FPPGameCameraController.instance.transform.eulerAngles = new Vector3(0, 0, 180);
		yield return new WaitForSeconds(length);
		FPPGameCameraController.instance.transform.eulerAngles = Vector3.zero;
	}

	private IEnumerator DoNoiseFlash(float length)
	{
		// Overlapping flashes are not tracked: whichever ends first resets grain to the baseline
		// range.
		NoiseOn(5f);
		yield return new WaitForSeconds(length);
		NoiseOff();
	}

	private IEnumerator DoFaceGlitch(float length)
	{
		faceGlitch.SetActive(true);
		yield return new WaitForSeconds(length);
		faceGlitch.SetActive(false);
	}
	
	/// <summary>
	/// Blinks the face shot on for 0.2 s and off for 0.1 s twice, then leaves it on, about 0.6 s in
	/// all.
	/// </summary>
	private IEnumerator ShowFaceFinal()
	{
		faceShot.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		faceShot.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		
		faceShot.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		faceShot.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		
		faceShot.SetActive(true);
	}

	private void OnMusicEvent(KoreographyEvent evt)
	{
		// The effects rely on the game camera controller, so while it is missing every cue is
		// dropped, including those that set stage flags.
		if (FPPGameCameraController.instance == null)
		{
			return;
		}
		
		if (evt.HasTextPayload())
		{
			// Spaces are stripped first, so a payload written as "Glitch 2" matches "Glitch2";
			// unmatched text is only logged.
			string textValue = evt.GetTextValue().Replace(" ", string.Empty);

			Debug.Log("Koreographer: " + textValue);
			
			switch (textValue)
			{
				case "SmallGlitch":
					Invert(0.05f);
					break;
				case "NoiseOn":
					NoiseOn(0.5f);
					break;
				case "NoiseOff":
					NoiseOff();
					break;
				case "Glitch1":
					Glitch(0.1f);
					break;
				case "GlitchNoise":
					NoiseFlash(0.1f);
					break;
				case "Glitch2":
					NoiseFlash(0.1f);
					Glitch(0.1f);
					Invert(0.1f);
					break;
				case "Glitch3":
					NoiseFlash(0.1f);
					Glitch(0.1f);
					Invert(0.1f);
					Shear();
					break;
				case "GlitchLong":
					NoiseFlash(0.5f);
					Glitch(0.5f);
					Invert(0.5f);
					Shear();
					break;
				case "Glitch4":
					Invert(0.2f);
					NoiseFlash(0.2f);
					Glitch(0.2f);
					Shear();
					break;
				case "FaceGlitch":
					FaceGlitch(0.1f);
					break;
				case "IrvingAppear":
					irvingAppear = true;
					break;
				case "IrvingDisappear":
					irvingDisappear = true;
					break;
				case "Dialogue1":
					dialogue1 = true;
					break;
				case "Dialogue2":
					dialogue2 = true;
					break;
				case "Dialogue3":
					dialogue3 = true;
					break;
				case "SpeedUpSquares":
					// GetComponentsInChildren skips inactive children by default, so only effects
					// active at this moment get the faster frequency.
					foreach (SquareGlitchEffect effect in squareGlitch.GetComponentsInChildren<SquareGlitchEffect>())
					{
						effect.originalFrequency = 0.03f;
					}
					break;
				case "HighPitchStrings":
					stringsTriggered = true;
					break;
				case "FinalMelody":
					// Setting both flags lets the zoom-out stage follow the stomping without
					// waiting for another cue.
					finalMelodyTriggered = true;
					zoomOutTriggered = true;
					break;
				case "ShowFace":
					showFace = true;
					break;
			}
		}
	}
}

}
