/*
 * Runs a scripted fighting tutorial as one long coroutine that alternates referee and player lines
 * with waits on what the player does. Start subscribes four handlers to the player's events, and
 * these only set flags and counters for movement, in-range strikes, hits taken and defenses.
 * TutorialSequence polls those values each frame, and clears many of them before the stage that
 * tests them. The stages run in a fixed order: intro dialogue, moving both ways, a first hit,
 * aiming at all three heights, a called-out strike drill, blocking, ducking, holding and landing
 * jumps, a 10-hit combo, and a closing fight against the referee that ends in a fade and a scene
 * change.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackFighter {
	public class TutorialSequencer : MonoBehaviour {
		[SerializeField] private PlayerFighterController player;
		[SerializeField] private AIRefereeTutorial referee;
		[SerializeField] private AIDummy dummy;
		[SerializeField] private ComboTextUI comboText;
		[SerializeField] private LinearLerpAlpha fade;
		[SerializeField] private NewsRipDisplayer newsRip;

		/// <summary>
		/// These are written only by the event handlers. The coroutines read them, and the aiming,
		/// drill and defense stages clear the ones they test so that earlier input does not count.
		/// </summary>
		private bool movedLeft;
		private bool movedRight;
		private bool firstHit;
		private bool struckHi;
		private bool struckMid;
		private bool struckLo;
		private bool incorrectStrike;
		private int blockCount;
		private int duckCount;
		private int jumpCount;
		private int hitCount;

		/// <summary>
		/// The handlers are attached before the sequence starts because the coroutine sees player
		/// input only through them.
		/// </summary>
		private void Start() {
			player.MoveInput += OnPlayerMove;
			player.StrikeInput += OnPlayerStrike;
			player.TakeHitEvent += OnPlayerTakeHit;
			player.DefendEvent += OnPlayerDefend;
			StartCoroutine(TutorialSequence());
		}

		private void OnPlayerMove(bool moveLeft) {
			if (moveLeft) {
				movedLeft = true;
			} else {
				movedRight = true;
			}
		}

		private void OnPlayerStrike(FighterController.StrikeType strike) {
			// Strikes outside attack range are ignored entirely, so swinging at air counts neither
			// as the first hit nor as aiming. An in-range strike of any other type still sets
			// firstHit but sets no height flag.
			if (player.InRange(player.attackRange)) {
				firstHit = true;
				switch (strike) {
					case FighterController.StrikeType.FastHigh:
						struckHi = true;
						break;
					case FighterController.StrikeType.FastMid:
						struckMid = true;
						break;
					case FighterController.StrikeType.FastLow:
						struckLo = true;
						break;
				}
			}
		}

		/// <summary>
		/// Taking a hit wipes all three defense counters, so each defense stage needs its two
		/// defenses with no hit between them. hitCount decides when the hint lines play.
		/// </summary>
		private void OnPlayerTakeHit(FighterController.StrikeType strike) {
			blockCount = 0;
			jumpCount = 0;
			duckCount = 0;
			hitCount++;
		}

		private void OnPlayerDefend(FighterController.DefenseState defense) {
			switch (defense) {
				case FighterController.DefenseState.Blocking:
					blockCount++;
					break;
				case FighterController.DefenseState.Jumping:
					jumpCount++;
					break;
				case FighterController.DefenseState.Crouching:
					duckCount++;
					break;
			}
		}

		/// <summary>
		/// Starts a line on the speaker's FlashbackDialogue and returns it without waiting, so
		/// callers poll isSpeaking to block until the line ends.
		/// </summary>
		private FlashbackDialogue SayLine(FighterController speaker, string line) {
			FlashbackDialogue dialogue = speaker.GetComponent<FlashbackDialogue>();
			dialogue.SpeakMessage(line);
			return dialogue;
		}

		/// <summary>
		/// Clears the three height flags, waits for the next in-range fast strike at any height,
		/// then compares it with the requested type. For example, if FastLow is requested and the
		/// player strikes high, struckHi is true and struckLo is false, so incorrectStrike is set.
		/// The method never clears that flag, so the caller must reset it. A wrong strike also adds
		/// a half-second pause and waits for the referee's "No" to finish.
		/// </summary>
		private IEnumerator WaitForCorrectStrike(FighterController.StrikeType type) {
			bool correctStrike = false;
			struckHi = false;
			struckMid = false;
			struckLo = false;
			while (!struckHi && !struckMid && !struckLo) {
				yield return new WaitForEndOfFrame();
			}

			switch (type) {
				case FighterController.StrikeType.FastHigh:
					correctStrike = struckHi;
					break;
				case FighterController.StrikeType.FastMid:
					correctStrike = struckMid;
					break;
				case FighterController.StrikeType.FastLow:
					correctStrike = struckLo;
					break;
			}

			if (!correctStrike) {
				incorrectStrike = true;
				yield return new WaitForSeconds(0.5f);
				FlashbackDialogue dialogue = SayLine(referee, "[t:0.06]No");
				while (dialogue.isSpeaking) {
					yield return new WaitForEndOfFrame();
				}
			}
			yield break;
		}

		private IEnumerator TutorialSequence() {
			comboText.SetTextVisible(false);
			// Player input is off during the intro so only the scripted standing poses play; input
			// comes back once the referee's opening lines end.
			player.enabled = false;
			player.GetComponentInChildren<Animator>().SetBool("standing", true);
			player.GetComponentInChildren<Animator>().Play("standing", 0, 0f);
			referee.GetComponentInChildren<Animator>().SetBool("standing", true);
			referee.GetComponentInChildren<Animator>().Play("standing", 0, 0f);
			dummy.GetComponentInChildren<Animator>().SetBool("standing", true);
			// The player faces the dummy until the final stage switches its opponent to the
			// referee.
			player.SetOpponent(dummy);
			dummy.SetOpponent(player);
			referee.SetOpponent(player);

			yield return new WaitForSeconds(1f);
			DialogueHandler.instance.RunEventById(
				"FlashbackFighterTutorial1",
				new System.Collections.Generic.List<DialogueSpeaker> {
					player.GetComponent<DialogueSpeaker>(),
					referee.GetComponent<DialogueSpeaker>()
				}
			);

			// Blocks until the dialogue event started above has finished.
			while (DialogueHandler.instance.interactionOccurring) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1f);

			FlashbackDialogue speaker = SayLine(referee, "Now.[w:0.4] [t:0.06]Raise your arms [w:0.2] and stand like this.");
			yield return new WaitForSeconds(2f);
			referee.GetComponentInChildren<Animator>().SetBool("standing", false);
			yield return new WaitForSeconds(1f);
			speaker = SayLine(player, "[w:0.5][e:Quiet]This is ridiculous.[w:0.4] I'm from a cooking game.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.1f);
			speaker = SayLine(referee, "Do you see a door?[w:0.3] You only have one option, Bryce.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(3f);
			player.enabled = true;
			player.GetComponentInChildren<Animator>().SetBool("standing", false);
			dummy.GetComponentInChildren<Animator>().SetBool("standing", false);
			yield return new WaitForSeconds(2f);
			speaker = SayLine(referee, "That's correct.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1f);
			referee.GetComponentInChildren<Animator>().SetBool("standing", true);
			if (movedLeft || movedRight) {
				speaker = SayLine(referee, "Keep moving.[w:0.4] Limber up.");
			} else {
				speaker = SayLine(referee, "Move around a bit.[w:0.4] Limber up.");
			}
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			
			// Thresholds use Time.timeSinceLevelLoad, so seconds spent while a line is speaking
			// still count toward the next one.
			float startTime = Time.timeSinceLevelLoad;
			int defianceProgress = 0;
			bool reminded = false;
			// Loops until the player has moved in both directions. The reminder plays once, after
			// 4 s. The refusal lines play only while neither direction has been tried, the first
			// after 2 s and the second after 9 s; defianceProgress keeps them in that order and
			// plays each one once.
			while (!movedLeft || !movedRight) {
				if (Time.timeSinceLevelLoad - startTime > 4f && !reminded) {
					reminded = true;
					speaker = SayLine(referee, "[t:0.07]Move left, move right.[w:0.3] Left, right.[w:0.3] Let's go.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
				}

				if (!movedLeft && !movedRight && Time.timeSinceLevelLoad - startTime > 2f && defianceProgress == 0) {
					speaker = SayLine(player, "No.[w:0.5][e:Quiet] I signed up to be a sous-chef.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					defianceProgress++;
				}

				if (!movedLeft && !movedRight && Time.timeSinceLevelLoad - startTime > 9f && defianceProgress == 1) {
					speaker = SayLine(player, "I'm not moving.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					yield return new WaitForSeconds(0.5f);
					speaker = SayLine(referee, "I can wait all day.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					defianceProgress++;
				}
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(2f);
			speaker = SayLine(referee, "That's correct.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.5f);
			// If a strike already landed during the movement stage, the prompt changes and the
			// later "correct" line is skipped.
			bool figuredOutPunchingEarly = false;
			if (firstHit) {
				speaker = SayLine(referee, "I see you've figured out punching.");
				figuredOutPunchingEarly = true;
			} else {
				speaker = SayLine(referee, "Strike the dummy right now.");
			}
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			startTime = Time.timeSinceLevelLoad;
			defianceProgress = 0;
			// Uses the same escalation as the movement stage: a refusal after 5 s, then a refusal
			// and the referee's reply after 12 s. The stage ends as soon as any in-range strike
			// lands.
			while (!firstHit) {
				if (Time.timeSinceLevelLoad - startTime > 5f && defianceProgress == 0) {
					speaker = SayLine(player, "My hands are my livelihood. [w:0.4]I won't bust them on some[w:0.2] raggedy dummy.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					defianceProgress++;
				}

				if (Time.timeSinceLevelLoad - startTime > 12f && defianceProgress == 1) {
					speaker = SayLine(player, "I want out of this whole gig.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					yield return new WaitForSeconds(0.5f);
					speaker = SayLine(referee, "There's no way out other than punching that [w:0.3][t:0.4]raggedy [t:0]dummy.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					defianceProgress++;
				}
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1f);
			if (!figuredOutPunchingEarly) {
				speaker = SayLine(referee, "That's [w:0.3][t:0.05]-ahem [w:0.3][t:0]correct.");
				while (speaker.isSpeaking) {
					yield return new WaitForEndOfFrame();
				}
			}
			
			yield return new WaitForSeconds(1f);
			speaker = SayLine(referee, "Show me that you can aim your strikes.[w:0.4] Look at your target and your fist will follow.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			// Cleared so strikes from earlier stages don't count; the loop ends only after high,
			// middle and low have each landed, in any order.
			struckHi = false;
			struckMid = false;
			struckLo = false;
			while (!struckHi || !struckMid || !struckLo) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1f);
			speaker = SayLine(referee, "[t:0.06]Now strike high!");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}

			// The result of this first called strike is not used, because incorrectStrike is
			// forced true right after it so the drill below runs at least once.
			yield return StartCoroutine(WaitForCorrectStrike(FighterController.StrikeType.FastHigh));
			incorrectStrike = true;
			// Each pass clears the flag and calls Low, High, Middle and High. Any wrong strike
			// sets the flag again, and the whole four-call pass repeats. Only the strikes are
			// awaited; the call-outs are not waited on.
			while (incorrectStrike) {
				incorrectStrike = false;
				yield return new WaitForSeconds(0.5f);
				speaker = SayLine(referee, "[t:0.06]Low!");
				yield return StartCoroutine(WaitForCorrectStrike(FighterController.StrikeType.FastLow));
				yield return new WaitForSeconds(0.5f);
				speaker = SayLine(referee, "[t:0.06]High!");
				yield return StartCoroutine(WaitForCorrectStrike(FighterController.StrikeType.FastHigh));
				yield return new WaitForSeconds(0.5f);
				speaker = SayLine(referee, "[t:0.06]Middle!");
				yield return StartCoroutine(WaitForCorrectStrike(FighterController.StrikeType.FastMid));
				yield return new WaitForSeconds(0.5f);
				speaker = SayLine(referee, "[t:0.06]High!");
				yield return StartCoroutine(WaitForCorrectStrike(FighterController.StrikeType.FastHigh));
			}
			speaker = SayLine(referee, "[t:0.06][c:R][p][e:Happy]YES!");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.4f);
			referee.GetComponentInChildren<Animator>().SetBool("standing", false);
			yield return new WaitForSeconds(0.4f);
			speaker = SayLine(referee, "[t:0.06][e:Happy]I'm [p][c:R]HYPED!");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.4f);
			speaker = SayLine(referee, "[e:Calm][t:0.06]Ok, ok.[w:0.5] Defense.[w:0.4] You can duck,[w:0.3] block,[w:0.3] or jump.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.4f);
			dummy.AdvanceTutorial();
			yield return new WaitForSeconds(0.4f);
			speaker = SayLine(referee, "[t:0.06]Watch your opponent.[w:0.4] Walk backwards and you'll block middle strikes.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			// Needs two blocks with no hit between them (see OnPlayerTakeHit). The hint fires
			// after 10 s or on the third hit. Resetting timer to -10 means the next timed hint
			// needs 20 more seconds, for example at about 10 s and then 30 s. timer grows only in
			// frames of this loop, not while the hint is speaking.
			hitCount = 0;
			blockCount = 0;
			float timer = 0f;
			while (blockCount < 2) {
				timer += Time.deltaTime;
				if (hitCount > 2 || timer > 10f) {
					timer = -10f;
					speaker = SayLine(referee, "I said[w:0.3] walk [p]backwards to block.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					hitCount = 0;
				}
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.4f);
			dummy.AdvanceTutorial();
			speaker = SayLine(referee, "[t:0.06]Ducking is an option for high strikes.[w:0.5] Move down to get out of the way.[w:0.3]");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			hitCount = 0;
			duckCount = 0;
			// Works like blocking, except that only hits trigger the hint; there is no time-based
			// reminder.
			while (duckCount < 2) {
				if (hitCount > 2) {
					speaker = SayLine(referee, "Never ducked before?[w:0.3] Press yourself downwards.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					hitCount = 0;
				}
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.4f);
			dummy.AdvanceTutorial();
			speaker = SayLine(referee, "[t:0.06]And lastly,[w:0.3] you JUMP for low strikes.[w:0.4] Opposite of ducking.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			speaker = SayLine(referee, "[t:0.06]Show me a nice,[w:0.2] long[w:0.2] jump.[w:0.4] Hold it.[w:0.3]");
			// The line above is not awaited, so this loop runs while it speaks. jumpTimer counts
			// only continuous holding of "EnterDoor" and resets on release, so the button must be
			// held for player.JumpAirTime seconds in one go. Hints come at 5 s and 10 s on
			// hintTimer, which then restarts the cycle.
			float jumpTimer = 0f;
			bool firstLineSaid = false;
			float hintTimer = 0f;
			while (jumpTimer < player.JumpAirTime) {
				if (Input.GetButton("EnterDoor")) {
					jumpTimer += Time.deltaTime;
				} else {
					jumpTimer = 0f;
				}
				hintTimer += Time.deltaTime;
				if (hintTimer > 5f && !firstLineSaid) {
					speaker = SayLine(referee, "The opposite of ducking.[w:0.4] Hold [p]upwards!");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					firstLineSaid = true;
				}
				if (hintTimer > 10f) {
					speaker = SayLine(referee, "It's tricky huh?[w:0.3] All about the timing.[w:0.3] Gotta hold it.");
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
					}
					hintTimer = 0f;
					firstLineSaid = false;
				}
				yield return new WaitForEndOfFrame();
			}
			// Waits for the opening jump line to finish so the next stage doesn't talk over it.
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			dummy.AdvanceTutorial();
			speaker = SayLine(referee, "Nice.[w:0.4] Now jump over these strikes.");
			hitCount = 0;
			jumpCount = 0;
			// Needs two jumps with no hit between them. This stage has no hint, so it waits for as
			// long as that takes.
			while (jumpCount < 2) {
				yield return new WaitForEndOfFrame();
			}
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.4f);
			dummy.AdvanceTutorial();
			speaker = SayLine(referee, "[t:0.06]Yes[w:0.3][e:Happy] YES[w:0.3] [p][c:R]YES!");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(0.6f);
			dummy.AdvanceTutorial();
			comboText.SetTextVisible(true);
			// The combo starts from zero, and the checks below end the stage once it passes 9,
			// that is, at 10 hits.
			comboText.combo = 0;
			referee.MoveForward(1f);
			yield return new WaitForSeconds(0.5f);
			referee.AdvanceTutorial();
			speaker = SayLine(referee, "[t:0.06][e:Happy]Now get a [c:R]10 [c:B]Combo![w:0.3] Hit it, don't get hit.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			startTime = Time.timeSinceLevelLoad;
			int remindCounter = 0;
			bool gotCombo = false;
			// Reminders play at 10 s and 20 s, then startTime resets so the pair repeats every 20
			// s. The combo is also checked while a reminder speaks, so reaching 10 mid-line ends
			// the stage once the line finishes.
			while (!gotCombo) {
				if (Time.timeSinceLevelLoad - startTime > 10f && remindCounter == 0) {
					speaker = SayLine(referee, "[e:Calm]Understand?[w:0.15] [e:Happy][c:R]10 hits in a row.[w:0.3]");
					remindCounter++;
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
						if (comboText.combo > 9) {
							gotCombo = true;
						}
					}
				}
				if (Time.timeSinceLevelLoad - startTime > 20f && remindCounter == 1) {
					speaker = SayLine(referee, "[e:Calm]Hit it 10 times in a row...[w:0.15] [e:Happy][c:R]without getting hit.[w:0.3]");
					remindCounter = 0;
					while (speaker.isSpeaking) {
						yield return new WaitForEndOfFrame();
						if (comboText.combo > 9) {
							gotCombo = true;
						}
					}
					startTime = Time.timeSinceLevelLoad;
				}
				if (comboText.combo > 9) {
					gotCombo = true;
				}
				yield return new WaitForEndOfFrame();
			}
			referee.MoveForward(1f);
			yield return new WaitForSeconds(0.5f);
			speaker = SayLine(referee, "[t:0.06][e:Happy]OK[w:0.2] now [c:R]1000!");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(5f);
			referee.MoveForward(1f);
			yield return new WaitForSeconds(2f);
			speaker = SayLine(referee, "[t:0.06][e:Happy]Come on[w:0.2] [c:R]1000");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			referee.MoveForward(1f);
			yield return new WaitForSeconds(2f);
			speaker = SayLine(referee, "[t:0.06][e:Happy]Use your ultimate![w:0.2] Come on.");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(1f);
			speaker = SayLine(referee, "[t:0.06][e:Happy]I told you how.[w:0.2] Activate it!");
			while (speaker.isSpeaking) {
				yield return new WaitForEndOfFrame();
			}
			referee.MoveForward(2f);
			// Points the player at the referee and moves the dummy aside by disabling it and
			// shifting its LerpPosition target 2 units right.
			player.SetOpponent(referee);
			dummy.enabled = false;
			dummy.GetComponent<LerpPosition>().Position = new Vector2(dummy.transform.position.x + 2f, dummy.transform.position.y);
			// Exits when the player either hits the referee or is knocked out first; only a hit
			// plays the angry exchange and the news display.
			while (!referee.hitByPlayer) {
				if (player.KnockedOut) {
					break;
				}
				yield return new WaitForEndOfFrame();
			}
			if (!player.KnockedOut) {
				player.SetMovementLocked(true, true);
				referee.AdvanceTutorial();
				speaker = SayLine(referee, "[t:0.06][e:Angry]Did you just [w:0.4][t:0.02][p][c:R]hit[c:B][w:0.5][p] ME?[w:0.5]");
				while (speaker.isSpeaking) {
					yield return new WaitForEndOfFrame();
				}
				referee.AdvanceTutorial();
				// Player input is cut while the coroutine waits for the knockout.
				player.enabled = false;
				while (!player.KnockedOut) {
					yield return new WaitForEndOfFrame();
				}
				newsRip.ShowForSeconds(25f);
				referee.AdvanceTutorial();
			}
			yield return new WaitForSeconds(2f);
			speaker = SayLine(referee, "You're in my world now.[w:0.3] Get out there and fight.");
			yield return new WaitUntil(() => !speaker.isSpeaking);
			yield return new WaitForSeconds(1.5f);
			// Fades the overlay toward alpha 1, then after 4 s hands off to FlashbackManager to
			// load the next flashback scene.
			fade.LerpTo(1f, 0.02f);
			yield return new WaitForSeconds(4f);
			FlashbackManager.instance.NewSceneFromFlashback("flashback_fighter_2");
		}
	}
}
