/*
 * Drives the alligator opponent, whose intro behaviour depends on how many rounds the player has
 * won: trash talk in the first two rounds, or a scripted walk-off that ends the round in the
 * third. On top of the inherited aggressive striking it shows its tiredness through steam, sleep
 * particles and a looping audio volume, all recomputed every unpaused frame. When it tires, it
 * talks in its sleep, and after the first round that talk names the height of its next strike.
 * Fast low strikes within the opponent's attack range are always jumped over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFighter
{
	public class AIAlligator : AIAggressiveStriking
	{
		/// <summary>
		/// Tired phases last 5 s in the first round and 3.5 s in every later one.
		/// </summary>
		protected override float TiredTime { get { return FightSequencer.instance.PlayerWins == 0 ? 5f : 3.5f; } }

		[SerializeField] ParticleSystem steamParticles;
		private void SetSteamEmission()
		{
			ParticleSystem.EmissionModule emission = steamParticles.emission;
			// Steam grows as the tiredness timer fills, for example half of TIME_TO_TIRED gives 15
			// particles per second. It shuts off entirely once tired.
			emission.rateOverTime = tired ? 0f : ((tiredTimer / TIME_TO_TIRED) * 30f);
		}

		[SerializeField] ParticleSystem sleepParticles;
		private void SetSleepEmission()
		{
			ParticleSystem.EmissionModule emission = sleepParticles.emission;
			emission.rateOverTime = tired ? 1f : 0f;
		}

		/// <summary>
		/// A PlayerWins value other than 0, 1 or 2 starts no sequence, but steam still plays.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			switch (FightSequencer.instance.PlayerWins)
			{
				case 0:
					StartCoroutine(Round1Sequence());
					break;
				case 1:
					StartCoroutine(Round2Sequence());
					break;
				case 2:
					StartCoroutine(WalkOffSequence());
					break;
			}
			steamParticles.Play();
		}

		private void OnEnable()
		{
			steamParticles.Play();
			sleepParticles.Play();
			GetComponent<AudioSource>().Play();
		}

		private void OnDisable()
		{
			steamParticles.Stop();
			sleepParticles.Stop();
			GetComponent<AudioSource>().Stop();
		}

		/// <summary>
		/// The event is run with this fighter's own DialogueSpeaker as the only speaker.
		/// </summary>
		private void StartDialogue(string dialogueCode)
		{
			DialogueHandler.instance.RunEventById(dialogueCode, new List<DialogueSpeaker>() { GetComponent<DialogueSpeaker>() });
		}

		#region Dialogue Sequences

		private IEnumerator Round1Sequence()
		{
			yield return new WaitForSeconds(2.5f);
			opponent.FaceEmotion = CharacterFace.Emotion.Angry;
			StartDialogue("FlashbackFighterAlligatorTrashtalk");
		}

		private IEnumerator Round2Sequence()
		{
			// In the demo build the second round skips the trash talk and goes straight to the
			// walk-off.
			if (ScriptDefines.SXSW_DEMO)
			{
				StartCoroutine(WalkOffSequence());
				yield break;
			}

			yield return new WaitForSeconds(2.5f);
			opponent.FaceEmotion = CharacterFace.Emotion.Angry;
			StartDialogue("FlashbackFighterAlligatorTrashtalk");
		}

		private IEnumerator WalkOffSequence()
		{
			// Disabling the component stops its Update and triggers OnDisable, which silences the
			// particles and audio. Coroutines already started on this behaviour keep running.
			this.enabled = false;
			var speaker = GetComponent<DialogueSpeaker>();
			opponent.FaceEmotion = CharacterFace.Emotion.Calm;
			speaker.SpeakMessage("[t:0.07]You know what man?[w:0.4] Just [profanity:S]!@#$[profanity:E] it man.");
			while (speaker.isSpeaking)
			{
				yield return new WaitForEndOfFrame();
				// The opponent is disabled again on every frame of the first line, so it stays
				// frozen while the alligator talks.
				if (opponent != null)
					opponent.enabled = false;
			}
			yield return new WaitForSeconds(1f);
			speaker.SpeakMessage("[t:0.05]I said [profanity:S]!@#$[profanity:E]ing shut it down.");
			while (speaker.isSpeaking)
			{
				yield return new WaitForEndOfFrame();
			}
			AudioController.Instance.StopLoop();
			yield return new WaitForSeconds(1.5f);
			// The walk-off runs as its own coroutine, so the last line is spoken while the
			// alligator is already moving.
			StartCoroutine(DoWalkOff());
			yield return new WaitForSeconds(1f);
			speaker.SpeakMessage("[t:0.07]Good [profanity:S]!@#$[profanity:E]ing fight, man.");
			while (speaker.isSpeaking)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		private IEnumerator DoWalkOff()
		{
			// Resetting the scale undoes any flip, so the walk-off animation faces right.
			transform.Find("Scaler").transform.localScale = Vector2.one;
			anim.SetTrigger("walkoff");
			// LerpPosition is turned off so it cannot pull the alligator back while the loop moves
			// it by hand.
			GetComponent<LerpPosition>().enabled = false;
			// It moves 2 units per second until x reaches 11, so from x = 5 the exit takes about 3
			// seconds. Only then is the round ended and the object deactivated.
			while (transform.position.x < 11f)
			{
				transform.position += Vector3.right * Time.deltaTime * 2f;
				yield return new WaitForEndOfFrame();
			}
			FightSequencer.instance.EndRound(true);
			gameObject.SetActive(false);
		}

		#endregion

		private void SleepTalk()
		{
			string text;
			if (FightSequencer.instance.PlayerWins > 0)
			{
				// After the player has a win, the inherited strikingHigh flag is flipped and the
				// sleep talk spells out the result as a hint.
				strikingHigh = !strikingHigh;
				text = strikingHigh ? "[c:R]strike high[c:F]" : "[c:R]strike middle[c:F]";
			}
			else
			{
				// Random.Range with ints excludes 5, so values 0 to 4 occur and 4 falls to the
				// default.
				switch (Random.Range(0, 5))
				{
					case 0:
						text = "bunny rabbits";
						break;
					case 1:
						text = "little kitties";
						break;
					case 2:
						text = "mommy";
						break;
					case 3:
						text = "lollipops";
						break;
					default:
						text = "cuddle me";
						break;
				}
			}
			GetComponent<DialogueSpeaker>().SpeakMessage("[c:F][v:0.5]zzz [w:0.3] zzz [w:0.3] " + Localization.LocalizeText(text, false) + " [w:0.3] zzz");
		}

		protected override void OnBecomeTired()
		{
			base.OnBecomeTired();
			// The sleep talk starts 0.75 s after tiring begins.
			CustomCoroutine.WaitThenExecute(0.75f, new System.Action(SleepTalk), false);
		}

		protected override void OnPlayerStrike(FighterController.StrikeType type)
		{
			if (type == FighterController.StrikeType.FastLow && InRange(opponent.attackRange))
			{
				QuickDefend(FighterController.DefenseState.Jumping);
				AudioController.Instance.PlayRandomSound("Wallhit_Metal");
			}
			else
				base.OnPlayerStrike(type);
		}

		protected override void Update()
		{
			if (InGameOptions.Paused) return;
			SetSteamEmission();
			SetSleepEmission();
			// The looping audio is audible only while tired.
			GetComponent<AudioSource>().volume = tired ? 0.25f : 0f;
			base.Update();
		}
	}
}
