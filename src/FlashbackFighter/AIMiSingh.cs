/*
 * A fighter whose behaviour depends on how many rounds the player has won. Start launches one of
 * three intro coroutines; the third turns on an ultimate mode in which a ghost grandpa animator
 * acts out three strikes before the real ones. Each cycle runs through the inherited states:
 * telegraphing fills strikeOrder, closing in turns the head toward its first entry, and striking
 * replays every entry through WarnThenStrike, then clears the list and sets Exposed. The static
 * failedRound3Count outlives each instance, so later runs of the third-round intro skip most of
 * its dialogue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFighter
{
	public class AIMiSingh : AIBasicStriking
	{
		/// <summary>
		/// Static, so it is shared by every instance and not reset here; Round3Sequence increments
		/// it when it finishes.
		/// </summary>
		private static int failedRound3Count = 0;

		[Header("Mi-Singh")]
		[SerializeField] private SpriteRenderer headMark;
		[SerializeField] private GameObject glowEyes;
		[SerializeField] private GameObject necklace;
		[SerializeField] private Animator grandpa;

		[SerializeField] private Color spritesColor;

		[SerializeField] private Animator shield;

		private bool ultimateMode = false;
		/// <summary>
		/// True while the third-round intro runs; UpdateTelegraphing returns early until it clears.
		/// </summary>
		private bool ultimateSequence = false;

		private List<FighterController.StrikeType> strikeOrder = new List<FighterController.StrikeType>();

		protected override void Start()
		{
			base.Start();

			// Show eyes
			headMark.gameObject.SetActive(true);
			glowEyes.SetActive(true);
			necklace.SetActive(true);

			// PlayerWins 0, 1 and 2 map to rounds one to three; any other value starts no intro
			// coroutine.
			switch (FightSequencer.instance.PlayerWins)
			{
				case 0:
					// Round 1
					moveSpeed = 3f;
					StartCoroutine(Round1Sequence());
					break;
				case 1:
					// Round 2
					moveSpeed = 3f;
					StartCoroutine(Round2Sequence());
					break;
				case 2:
					// Round 3
					moveSpeed = 3f;
					StartCoroutine(Round3Sequence());
					break;
			}

			SetColoredSpritesColor(spritesColor);
		}

		private IEnumerator Round1Sequence()
		{
			if (opponent != null)
				opponent.FaceEmotion = CharacterFace.Emotion.Quiet;

			yield return new WaitForSeconds(1.5f);
			GetComponent<DialogueSpeaker>().SpeakMessage("I must remember my lessons: [t:0.4][t:0.1][c:G]always [p]look where you intend to strike.[w:0.5]");
		}

		private IEnumerator Round2Sequence()
		{
			yield return new WaitForSeconds(2.5f);
			GetComponent<DialogueSpeaker>().SpeakMessage("My ancestors are ashamed.[w:0.3] I must fight harder!");
		}

		private IEnumerator Round3Sequence()
		{
			// Set first so telegraphing stays paused through all the waits below.
			ultimateSequence = true;
			autoDefend = true;
			hitLastStrike = true;

			yield return new WaitForSeconds(1.5f);

			AudioController.Instance.SetLoopVolume(0.5f);

			var speaker = GetComponent<DialogueSpeaker>();
			if (failedRound3Count == 0)
			{
				speaker.SpeakMessage("I never was as strong as my ancestors...");
				// Polls every frame until the line finishes so the next step doesn't talk over it.
				while(speaker.isSpeaking)
				{
					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForSeconds(0.2f);
			}

			// Flip around to face camera
			SetFacing();
			GetComponentInChildren<HeadRotator>().TrackPoint(new Vector2(float.MinValue,10f));
			yield return new WaitForSeconds(1.5f);

			// Show eyes
			headMark.enabled = true;
			glowEyes.SetActive(true);
			face.enabled = false;

			// Player confused
			opponent.FaceEmotion = CharacterFace.Emotion.Quiet;

			// Talk to grandpa
			if (failedRound3Count == 0)
			{
				GetComponent<DialogueSpeaker>().SpeakMessage("[p][c:R]Grandpa? [w:0.3]Some help?");

				while (speaker.isSpeaking)
				{
					yield return new WaitForEndOfFrame();
				}

				yield return new WaitForSeconds(0.25f);
			}
			// On later runs only this shorter grandpa line plays before the ghost appears.
			if (failedRound3Count > 0)
			{
				GetComponent<DialogueSpeaker>().SpeakMessage("[c:P]Match my fists,[w:0.2] young one.");

				while (speaker.isSpeaking)
				{
					yield return new WaitForEndOfFrame();
				}

				yield return new WaitForSeconds(0.25f);
			}

			// Throw grandpa on
			grandpa.gameObject.SetActive(true);
			AudioController.Instance.PlaySound("MiSingh_Ghost");
			AudioController.Instance.SetLoopVolume(1f);

			yield return new WaitForSeconds(1.5f);

			// Grandpa taunt
			if (failedRound3Count == 0)
			{
				GetComponent<DialogueSpeaker>().SpeakMessage("[c:P]Fool.[w:0.3] Follow my fists.");

				while (speaker.isSpeaking)
				{
					yield return new WaitForEndOfFrame();
				}

				yield return new WaitForSeconds(1f);
			}

			ultimateMode = true;
			// Counted only once the intro completes, so a later run of this sequence takes the
			// shorter branches.
			failedRound3Count++;
			ultimateSequence = false;
		}

		protected override void OnPlayerMashing()
		{
			if (hasDroppedGuardOnce)
			{
				// Only after the guard has dropped once does mashing make the player comment; this
				// fighter's own speech is interrupted, and the player's line is skipped if they
				// are already talking.
				string randomizedMessage = CustomString.ConstructRandomizedString(false, new List<string>[]
				{
					new List<string> { "It's no use.",
										"This isn't working.",
										"Hm.",
										"I can't hit him." },

					new List<string> { "[w:0.4] " },

					new List<string> { "Gotta wait until he drops his guard.",
										"Gotta defend until he misses.",
										"I can't hit him until his guard is dropped." },
				});

				GetComponent<DialogueSpeaker>().Interrupt(false);
				if (!opponent.GetComponent<DialogueSpeaker>().isSpeaking)
				{
					opponent.GetComponent<DialogueSpeaker>().SpeakMessage(randomizedMessage);
				}
			}
		}

		#region telegraphing

		protected override void UpdateTelegraphing()
		{
			// Stand still
			Move(false, false, false);

			// Stop when dialogue is happening
			DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();
			if (speaker.isSpeaking || ultimateSequence)
			{
				return;
			}

			// Starts the strike coroutine only once per telegraph phase; the grandpa path clears
			// the flag again in EndTelegraphState.
			if (!telegraphingStarted)
			{
				// Strike!
				if (ultimateMode)
				{
					StartCoroutine(DoGrandpaStrikes());
				}
				else
				{
					AddStrikes(1);
					StartCoroutine(TelegraphSingleStrike(strikeOrder[0]));
				}
			}
			telegraphingStarted = true;
		}

		#endregion telegraphing

		#region closingin

		protected override void UpdateClosingIn()
		{
			base.UpdateClosingIn();
			// Relies on strikeOrder having been filled during telegraphing, since it reads the
			// first entry.
			SetHeadRotation(strikeOrder[0]);
		}

		#endregion closingin

		#region striking

		protected override void UpdateStriking()
		{
			Move(false, false, false);

			if (!strikingStarted)
			{
				StartCoroutine(DoRealStrikes());
			}
			strikingStarted = true;
		}

		protected override void OnKO()
		{
			base.OnKO();
			if(grandpa.isActiveAndEnabled)
				grandpa.SetTrigger("KO");
			face.eyes.gameObject.SetActive(true);
			face.eyes.SetBlinking(true);
			glowEyes.SetActive(false);
			headMark.gameObject.SetActive(false);
			necklace.SetActive(false);
		}

		#endregion striking

		#region quickdefend

		protected override void QuickDefend(DefenseState state)
		{
			base.QuickDefend(state);
			shield.SetTrigger("flash");
		}

		#endregion quickdefend

		private IEnumerator DoGrandpaStrikes()
		{
			// Knockback if in range
			if (InRange(4f))
			{
				opponent.KnockBack(4f);
			}

			AddStrikes(3);
			anim.SetBool("movingforward", false);

			// Each strike takes 0.15 + 0.65 = 0.8 seconds, so three strikes plus the final 0.5
			// second pause hold telegraphing for 2.9 seconds before closing in.
			foreach (FighterController.StrikeType strike in strikeOrder)
			{
				grandpa.SetTrigger("strike" + strike.ToString());
				PlayStrikeSound(strike);
				SetHeadRotation(strike);
				yield return new WaitForSeconds(0.15f);
				eyeArrows.Play("misingh_eyearrows_fast");
				AudioController.Instance.PlaySound("MiSingh_Gem");
				yield return new WaitForSeconds(0.65f);
			}
			yield return new WaitForSeconds(0.5f);

			EndTelegraphState();
		}

		private IEnumerator DoRealStrikes()
		{
			foreach (FighterController.StrikeType strike in strikeOrder)
			{
				// Strikes are skipped once either fighter is knocked out, but the loop still
				// finishes and the state still ends.
				if (!KnockedOut && !opponent.KnockedOut)
				{
					yield return new WaitForSeconds(0.25f);
					yield return StartCoroutine(WarnThenStrike(strike, 0.7f, true));
				}
			}

			yield return new WaitForSeconds(0.1f);
			EndHitWarning();

			strikeOrder.Clear();

			// hitLastStrike is set true at the start of round three; if it is false after the
			// strikes, the guard-break sound plays.
			if (!hitLastStrike)
			{
				AudioController.Instance.PlaySound("guard_break");
			}

			EndStrikeState();
		}

		/// <summary>
		/// Replaces the list rather than appending. lastType starts as FastHigh so the first strike
		/// can be either; after a low the next is forced high, so rolls of low, low, high give low,
		/// high, high.
		/// </summary>
		private void AddStrikes(int numStrikes)
		{
			strikeOrder = new List<FighterController.StrikeType>();

			// Add strikes, avoid repeated low strikes
			FighterController.StrikeType lastType = FighterController.StrikeType.FastHigh;
			for (int i = 0; i < numStrikes; i++)
			{
				FighterController.StrikeType randomType = UnityEngine.Random.Range(0, 2) == 0 ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
				if (lastType == FighterController.StrikeType.FastLow) randomType = FighterController.StrikeType.FastHigh;
				strikeOrder.Add(randomType);
				lastType = randomType;
			}
		}

		private void EndTelegraphState()
		{
			telegraphingStarted = false;
			state = State.ClosingIn;
		}

		private void EndStrikeState()
		{
			strikingStarted = false;
			state = State.Exposed;
		}
	}
}
