/*
 * Drives a five-stage boss fight on top of the base round flow. Each player win raises
 * fightProgress and starts a scripted coroutine that plays a cutscene, swaps in the next opponent
 * (dummy, shells, hands, then a clapping fighter) and gives control back. A player loss runs a
 * death scene instead: a separate dead-player fighter faces a heart opponent, and afterwards Reset
 * respawns the player against the opponent for the current stage. isDeathSequence makes EndRound
 * ignore results while that scene runs, and the coroutines set the screen effects, the audio loop
 * mix and the giant head's lines as the stages change.
 */
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace FlashbackFighter
{
	/// <summary>
	/// Championship fight sequencer.
	/// </summary>
	public class ChampionFightSequencer : FightSequencer
	{
		[Header("Champion Fight")]
		[SerializeField] private GameObject reverbZone1 = null;
		[SerializeField] private GameObject reverbZone2 = null;
		[SerializeField] private GrabHook hook = null;
		[SerializeField] private Animator giantHead = null;
		[SerializeField] private FullScreenDialogue giantHeadDialogue = null;
		[SerializeField] private Animation cameraShake = null;
		[SerializeField] private LerpAlpha spiralPattern = null;
		[SerializeField] private NewsRipDisplayer newsRip = null;
		[SerializeField] private AIChampionDummy dummyOpponent = null;
		[SerializeField] private ShellsGameOpponent shellsOpponent = null;
		[SerializeField] private LerpChromaticAbberation aberration = null;
		[SerializeField] private Grayscale grayScale = null;
		[SerializeField] private GameObject deathScene = null;
		[SerializeField] private PlayerFighterController deadPlayer = null;
		[SerializeField] private FighterController heartOpponent = null;
		[SerializeField] private AIChampionHands handsOpponent = null;
		[SerializeField] private AIFighterController clappingOpponent = null;
		[SerializeField] private InputControlledAudio audioMixing = null;
		[SerializeField] private SpriteRenderer clapperEye = null;
		[SerializeField] private Sprite eyeOpen = null;
		[SerializeField] private Sprite eyeClosed = null;
		[SerializeField] private GameObject comboText = null;
		[SerializeField] private GameObject p3MoveBlockers = null;

		[Header("Debug")]
		public int startPhase;

		/// <summary>
		/// Count of stages cleared. It is incremented before EndRound's switch, so 1 means the
		/// first opponent is beaten and the dummy is current. It only ever increases, and Reset
		/// reads it to pick the opponent to respawn.
		/// </summary>
		private int fightProgress;
		/// <summary>
		/// Set for the whole of DeathSequence. While it is true, EndRound returns at once, so KOs
		/// inside the death scene neither count as stage wins nor start a second death.
		/// </summary>
		private bool isDeathSequence;

		protected override void Start()
		{
			base.Start();
			// Fades in from white after base.Start has already spawned the fighters and started
			// the intro flow.
			screenEffects.FadeIn(Color.white, 0.05f, true);
		}

		protected override void OnMatchBegin()
		{
			base.OnMatchBegin();
			// Runs when the base class reaches the match start after the intro dialogue. It
			// unpauses the mixed loop and starts loop 0.
			audioMixing.SetLoopPaused(false);
			audioMixing.PlayNextLoop(0);
		}

		public override void EndRound(bool playerWon)
		{
			// Replaces the base round counting entirely: base.EndRound is not called here, so no
			// rounds are tallied and no DoKO or wipe runs in this fight.
			if (isDeathSequence) return;

			// On a win both fighters are disabled and the player is locked and healed before the
			// stage coroutine starts. A fightProgress above 5 matches no case and starts nothing.
			if (playerWon)
			{
				opponent.enabled = false;
				player.enabled = false;
				player.GetComponent<PlayerFighterController>().SetMovementLocked(true, true);
				player.RefillHealth();

				fightProgress++;
				switch (fightProgress)
				{
					case 1:
						StartCoroutine(GiantHeadSequence());
						break;
					case 2:
						StartCoroutine(DummyDefeatedSequence());
						break;
					case 3:
						StartCoroutine(ShellsDefeatedSequence());
						break;
					case 4:
						StartCoroutine(HandsDefeatedSequence());
						break;
					case 5:
						// The loop is paused only for the final stage.
						audioMixing.SetLoopPaused(true);
						StartCoroutine(FinalSequence());
						break;
				}
			}
			else
			{
				StartCoroutine(DeathSequence());
			}
		}

		private IEnumerator DeathSequence()
		{
			comboText.SetActive(false);
			audioMixing.SetCutoff(250);
			isDeathSequence = true;

			// Waits until time runs at normal speed again before applying its own slow motion.
			yield return new WaitUntil(() => Time.timeScale == 1);

			//Slow motion
			float timeScale = 0.1f;
			Time.timeScale = timeScale;
			// WaitForSeconds uses scaled time, so at a timeScale of 0.1 this 0.1-second wait lasts
			// about one real second.
			yield return new WaitForSeconds(timeScale * 1f);
			Time.timeScale = 1;
			aberration.Abberation = 15;

			ComboTextUI.instance.EndCombo();
			player.GetComponent<PlayerFighterController>().SetMovementLocked(true, true);
			player.enabled = false;
			opponent.enabled = false;
			heartOpponent.anim.SetBool("beating", false);
			heartOpponent.RefillHealth();

			// The white flash covers the switch to the death scene. The 0.2-second wait gives it
			// time to fade up before the scene changes underneath.
			flash.intendedAlpha = 1;
			yield return new WaitForSeconds(0.2f);

			grayScale.enabled = true;
			deathScene.SetActive(true);

			// Both the LerpPosition target and the transform are set to the player's position, so
			// the dead player appears where the player fell.
			deadPlayer.GetComponent<LerpPosition>().Position = player.transform.position;
			deadPlayer.transform.position = player.transform.position;
			deadPlayer.UnlockInput();
			// Input is unlocked and movement is locked then unlocked on both sides, which leaves
			// the dead player free to move and fight the heart.
			deadPlayer.SetMovementLocked(true, true);
			deadPlayer.SetMovementLocked(false, false);
			deadPlayer.SetOpponent(heartOpponent);
			heartOpponent.SetOpponent(deadPlayer);

			// Puts the heart 3 units to the right of the dead player at its own height. For
			// example, a dead player at x = -1 places the heart at x = 2.
			heartOpponent.transform.position = new Vector2(deadPlayer.transform.position.x + 3, heartOpponent.transform.position.y);
			heartOpponent.GetComponent<LerpPosition>().Position = heartOpponent.transform.position;

			flash.intendedAlpha = 0;
			yield return new WaitForSeconds(0.1f);

			//Wait for heart to deplete a bit of health
			float startHealth = heartOpponent.NormalizedHealth;
			while (startHealth - heartOpponent.NormalizedHealth < 0.05f) yield return new WaitForEndOfFrame();

			// Reached only once the heart has lost at least 0.05 of its normalized health, such as
			// from 1.0 to 0.95. The check above runs once a frame with no timeout, so the scene
			// waits until the dead player lands hits.
			heartOpponent.anim.SetBool("beating", true);
			yield return new WaitForSeconds(2);
			flash.intendedAlpha = 1;
			yield return new WaitForSeconds(0.2f);

			grayScale.enabled = false;
			deathScene.SetActive(false);
			// Reset spawns a fresh player and reactivates the stage opponent. The new player is
			// then moved to wherever the dead player ended up.
			Reset();

			player.GetComponent<LerpPosition>().Position = deadPlayer.transform.position;
			player.transform.position = deadPlayer.transform.position;
			flash.intendedAlpha = 0;
			yield return new WaitForSeconds(0.1f);
			aberration.Abberation = 2;

			opponent.enabled = true;
			// The flag is cleared only after the opponent is re-enabled, so results count again
			// from this point.
			isDeathSequence = false;
			comboText.SetActive(true);
			audioMixing.SetCutoff(float.MaxValue);
		}

		private void Reset()
		{
			// Respawns the player and brings back the opponent that matches fightProgress: 1 is
			// the dummy, 2 the shells and 3 the hands. Any other value leaves the opponent as it
			// was. Each opponent's own Reset runs after it is switched in.
			SpawnPlayer();
			HealthBarUI.instance.SetHealth(true, 1);

			switch (fightProgress)
			{
				case 1: SwitchOpponent(dummyOpponent); dummyOpponent.Reset(); break;
				case 2: SwitchOpponent(shellsOpponent); shellsOpponent.Reset(); break;
				case 3: SwitchOpponent(handsOpponent); handsOpponent.Reset(); break;
			}
		}

		private void OnHitYourself()
		{
			// Speaks only when the head is silent, so repeated triggers don't cut off a line in
			// progress. The aberration level is raised along with the line.
			if (!giantHeadDialogue.isSpeaking)
			{
				giantHeadDialogue.SpeakMessage("[c:W]STOP HITTING YOURSELF.");
				aberration.Abberation = 2;
			}
		}

		private void OnBarSwing()
		{
			if (!giantHeadDialogue.isSpeaking)
			{
				giantHeadDialogue.SpeakMessage("[c:W]WATCH YOUR HEAD!");
				aberration.Abberation = 3;
			}
		}

		private void OnEyeballPhase()
		{
			// Uses the same silence check as the other head reactions, with the highest aberration
			// level of the three.
			if (!giantHeadDialogue.isSpeaking)
			{
				giantHeadDialogue.SpeakMessage("[c:W][t:0.1]EYE[w:0.3] [t:0]LOVE THIS PART");
				aberration.Abberation = 4;
			}
		}

		private void SwitchOpponent(AIFighterController opponent)
		{
			// Makes the given fighter current. It sets both health bars, activates the fighter and
			// links it and the player as each other's opponents. The parameter hides the field,
			// hence this.opponent. The previous opponent is not deactivated here.
			HealthBarUI.instance.SetNameAndPortrait(false, opponent.name);
			HealthBarUI.instance.SetHealth(false, 1);

			opponent.gameObject.SetActive(true);
			this.opponent = opponent;
			opponent.SetOpponent(player);
			player.SetOpponent(opponent);

			if (opponent is AIChampionHands)
			{
				// The move blockers are turned on only for the hands stage. HandsDefeatedSequence
				// and FinalSequence turn them off again.
				p3MoveBlockers.SetActive(true);
			}
		}

		private IEnumerator GiantHeadSequence()
		{
			reverbZone1.SetActive(false);
			reverbZone2.SetActive(true);
			yield return new WaitForSeconds(1);

			player.FaceEmotion = CharacterFace.Emotion.Quiet;

			// The hook carries off the defeated base opponent before the head rises.
			hook.GrabTransform(opponent.transform);
			yield return new WaitForSeconds(3);

			player.GetComponent<DialogueSpeaker>().SpeakMessage("[e:Quiet]OK...");
			yield return new WaitForSeconds(2);

			//Oh what the head?
			giantHead.gameObject.SetActive(true);
			AudioController.Instance.PlaySound("Sado_Rise");
			cameraShake.Play();
			yield return new WaitForSeconds(2);
			spiralPattern.intendedAlpha = 1;
			aberration.Abberation = 4;
			yield return new WaitForSeconds(5);
			cameraShake.Stop();
			aberration.Abberation = 1;
			yield return new WaitForSeconds(2);

			//Intro text
			giantHeadDialogue.SpeakMessage("[t:0.14][c:W]WELCOME TO THE SHOW!");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.5f);

			giantHeadDialogue.SpeakMessage("[t:0.1][c:W]YOU LOOK SO SMALL FROM UP HERE.[w:0.3] HEHEHE.");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.5f);

			giantHeadDialogue.SpeakMessage("[t:0.1][c:W]LET'S GET YOU WARMED UP.");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();

			//Start the fight!
			SwitchOpponent(dummyOpponent);
			player.enabled = true;
			player.GetComponent<PlayerFighterController>().SetMovementLocked(false, false);

			//After a few seconds, make the dummy talk
			yield return new WaitForSeconds(0.75f);
			dummyOpponent.ShowChampionFace();
			var speaker = dummyOpponent.GetComponent<DialogueSpeaker>();
			speaker.SpeakMessage("This dummy should work for that.");
			while (speaker.isSpeaking) yield return new WaitForEndOfFrame();
			// The music advances only once the dummy's line ends, so it lags the start of the
			// fight.
			audioMixing.PlayNextLoop(10);
		}

		private IEnumerator DummyDefeatedSequence()
		{
			aberration.Abberation = 1;
			HitSlider.instance.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.25f);

			player.FaceEmotion = CharacterFace.Emotion.Quiet;

			// Stage 2 runs the same hook removal on the dummy, then one head line before the
			// shells fight.
			hook.GrabTransform(dummyOpponent.transform);
			yield return new WaitForSeconds(2);

			giantHeadDialogue.SpeakMessage("[c:W]THAT WAS [t:0.12]FANTASTIC[t:0] TO WATCH");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();

			SwitchOpponent(shellsOpponent);
			audioMixing.PlayNextLoop(1);
			aberration.Abberation = 3.5f;
			player.enabled = true;
			player.GetComponent<PlayerFighterController>().SetMovementLocked(false, false);
			// The shells opponent is activated only after the player has control back.
			shellsOpponent.Activate();
		}

		private IEnumerator ShellsDefeatedSequence()
		{
			aberration.Abberation = 2;

			player.GetComponent<PlayerFighterController>().SetMovementLocked(true, true);
			player.enabled = false;
			yield return new WaitForSeconds(0.5f);

			player.FaceEmotion = CharacterFace.Emotion.Quiet;

			// The shells opponent is destroyed rather than hidden. fightProgress is 3 from here
			// on, so Reset never switches back to it.
			GameObject.Destroy(shellsOpponent.gameObject);
			screenEffects.GlitchScreen(0.1f);
			AudioController.Instance.PlaySound("Door_Missing");

			yield return new WaitForSeconds(0.75f);
			giantHeadDialogue.SpeakMessage("[c:W]I'M ON THE EDGE OF MY SEAT");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();

			yield return new WaitForSeconds(0.5f);
			giantHeadDialogue.SpeakMessage("[c:W]HOW WILL IT END?");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();

			yield return new WaitForSeconds(1);
			giantHeadDialogue.SpeakMessage("[c:W]OH RIGHT.[w:0.4] I ALREADY KNOW.");
			while (giantHeadDialogue.isSpeaking) yield return new WaitForEndOfFrame();

			audioMixing.PlayNextLoop(1.5f);
			SwitchOpponent(handsOpponent);
			AudioController.Instance.PlaySound("Sado_HandsIn");
			cameraShake.Play();
			yield return new WaitForSeconds(1);
			cameraShake.Stop();

			player.enabled = true;
			// After the hands arrive, the player's head goes back to following the cursor while
			// facing forward.
			player.anim.GetComponentInChildren<HeadRotator>().TrackCursorLookingForward();
			player.GetComponent<PlayerFighterController>().SetMovementLocked(false, false);
		}

		private IEnumerator HandsDefeatedSequence()
		{
			// Stage 4 stops both fighters, shuts down the head, spiral, shake and aberration
			// behind a flash, restores the first reverb zone, and starts the clapping opponent.
			player.enabled = false;
			opponent.enabled = false;
			p3MoveBlockers.SetActive(false);
			spiralPattern.GetComponent<AutoRotate>().rotateSpeed = 0;

			giantHead.SetTrigger("KO");
			cameraShake.Play();
			yield return new WaitForSeconds(2);
			flash.intendedAlpha = 1;
			yield return new WaitForSeconds(0.2f);
			flash.intendedAlpha = 0;
			aberration.Abberation = 0;
			cameraShake.Stop();
			giantHead.gameObject.SetActive(false);
			spiralPattern.gameObject.SetActive(false);
			reverbZone1.SetActive(true);
			reverbZone2.SetActive(false);
			audioMixing.PlayNextLoop(0);

			SwitchOpponent(clappingOpponent);
			clappingOpponent.anim.SetTrigger("clap");
			player.enabled = true;
			// The player is placed at x = -3 at its current height before ResetPosition is called.
			player.transform.position = new Vector3(-3, player.transform.position.y, 0);
			player.ResetPosition();
			player.GetComponent<PlayerFighterController>().SetMovementLocked(false, false);
			AudioController.Instance.SetLoopCutoff(float.MaxValue);
		}

		private IEnumerator FinalSequence()
		{
			p3MoveBlockers.SetActive(false);
			// Final stage: the player glitches out, speaks, vanishes behind the news display, the
			// screen flashes out and the next flashback scene loads. This takes about 21 seconds
			// plus the time spent speaking.
			clapperEye.sprite = eyeClosed;
			yield return new WaitForSeconds(2);

			player.GetComponent<GlitchedPlayerController>().GlitchOut();
			yield return new WaitForSeconds(2);

			var speaker = player.GetComponent<DialogueSpeaker>();
			speaker.SpeakMessage("[w:1]Granny[w:1] I'm coming home.");
			while (speaker.isSpeaking) yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(2);

			AudioController.Instance.PlaySound("glitch");
			screenEffects.GlitchScreen(0.3f);
			player.gameObject.SetActive(false);

			newsRip.SetRipShown(true);
			yield return new WaitForSeconds(6);

			// The slower flash speed makes the white-out gradual across the following 4-second
			// wait.
			flash.speed = 0.4f;
			flash.intendedAlpha = 1;
			yield return new WaitForSeconds(4);
			clapperEye.sprite = eyeOpen;

			yield return new WaitForSeconds(5);
			FlashbackManager.instance.NewSceneFromFlashback("flashback_fighter_5");
		}
	}
}
