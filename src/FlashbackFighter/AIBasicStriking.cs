/*
 * Runs a five-state strike loop. The fighter backs off to x = 5, telegraphs its chosen strike,
 * closes in, strikes, then stands exposed until the player lands a hit or 2 seconds pass, and then
 * picks a new strike and starts over. Update advances the state once per unpaused frame. The
 * coroutines end the telegraph and strike states by setting the next state themselves, and the
 * telegraphingStarted and strikingStarted flags keep them from being started twice. Outside the
 * exposed window, player strikes within range are auto-defended and logged to detect button
 * mashing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFighter
{
	public class AIBasicStriking : AIFighterController
	{
		/// <summary>
		/// The cycle runs MovingBack, Telegraphing, ClosingIn, Striking, Exposed and then back to
		/// MovingBack.
		/// </summary>
		protected enum State { ClosingIn, Striking, Exposed, MovingBack, Telegraphing }
		protected State state = State.MovingBack;

		[SerializeField] private bool alwaysHigh;
		[SerializeField] private bool alwaysLow;
		[Header("Basic Striking")]
		[SerializeField] private bool chooseBasedOnRound = true;
		[SerializeField] protected Animation eyeArrows;

		private const int MAX_STORED_CLICKS = 5;
		private const float MASHING_THRESHOLD = 3.5f; // seconds
		private List<float> recentClicks = new List<float>();
		protected bool hasDroppedGuardOnce;
		/// <summary>
		/// The check sums the ages of the last five clicks, not their span. Clicks at 10.0, 10.2,
		/// 10.4, 10.6 and 10.8 seen at 10.8 have ages 0.8+0.6+0.4+0.2+0 = 2.0, which is under 3.5,
		/// so mashing fires. The oldest click is then dropped so the window slides, and on mashing
		/// the list is cleared so the next detection needs five fresh clicks.
		/// </summary>
		private void LogPlayerStrike()
		{
			recentClicks.Add(Time.timeSinceLevelLoad);
			if (recentClicks.Count == MAX_STORED_CLICKS)
			{
				float totalTime = 0f;
				foreach (float time in recentClicks)
				{
					totalTime += Time.timeSinceLevelLoad - time;
				}
				recentClicks.RemoveAt(0);
				if (totalTime < MASHING_THRESHOLD)
				{
					OnPlayerMashing();
					recentClicks.Clear();
				}
			}
		}

		protected virtual void OnPlayerMashing() { }

		protected override void Start()
		{
			base.Start();
			ChooseNextStrike();
		}

		protected override void OnPlayerStrike(FighterController.StrikeType type)
		{
			if (InRange(4f))
			{
				// Outside the exposed window, each strike within 4 units gets the matching dodge:
				// high is crouched, mid is blocked and low is jumped. Only these defended strikes
				// count toward mashing.
				if (!exposed || state != State.Exposed)
				{
					switch (type)
					{
						case FighterController.StrikeType.FastHigh:
							QuickDefend(FighterController.DefenseState.Crouching);
							break;
						case FighterController.StrikeType.FastMid:
							QuickDefend(FighterController.DefenseState.Blocking);
							break;
						case FighterController.StrikeType.FastLow:
							QuickDefend(FighterController.DefenseState.Jumping);
							break;
					}
					LogPlayerStrike();
				}
				else
				{
					SetDefenseState(FighterController.DefenseState.Blocking, true);
				}
			}
		}

		private const float EXPOSED_TIME = 2f;
		private const float BACK_POSITION_X = 5f;
		private FighterController.StrikeType nextStrike;
		protected float strikeTimer;
		protected float exposedTimer;
		protected bool telegraphingStarted;
		protected bool strikingStarted;
		protected bool exposed;

		protected void ChooseNextStrike()
		{
			// The int cast takes enum values 0 to 2. With round-based choice and PlayerWins above
			// 2, nextStrike keeps its previous value.
			if (chooseBasedOnRound)
			{
				// Against Joon, never hit the mid.
				switch(FightSequencer.instance.PlayerWins)
				{
					case 0:
						// The first round picks only between high and low, each with half the
						// chance.
						bool choice = Random.Range(0, 2) == 0;
						nextStrike = choice ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow;
						break;
					case 1:
						nextStrike = (FighterController.StrikeType) Random.Range(0, 3);
						break;
					case 2:
						nextStrike = (FighterController.StrikeType) Random.Range(0, 3);
						break;
				}
			}
			else if (alwaysHigh) nextStrike = FighterController.StrikeType.FastHigh;
			else if (alwaysLow) nextStrike = FighterController.StrikeType.FastLow;
			else nextStrike = (FighterController.StrikeType) Random.Range(0, 3);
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

		protected void SetMouthOpen()
		{
			HumanDialogue dialogue = GetComponent<HumanDialogue>();
			if (dialogue != null && dialogue.isSpeaking)
				return;
			CharacterMouth mouth = GetComponentInChildren<CharacterMouth>();
			if (mouth != null)
			{
				// The mouth hangs open only while the fighter is exposed and its last strike
				// missed. It is left alone while the fighter is speaking.
				if (exposed && !hitLastStrike)
				{
					mouth.OpenMouth();
				}
				else
				{
					mouth.CloseMouth();
				}
			}
		}

		#region Coroutines
		/// <summary>
		/// The telegraph lasts 1.25 s without eye arrows, or 1.4 s with them, before closing in
		/// starts.
		/// </summary>
		protected IEnumerator TelegraphSingleStrike(FighterController.StrikeType strike)
		{
			yield return new WaitForSeconds(0.25f);
			SetHeadRotation(strike);
			if (eyeArrows != null)
			{
				yield return new WaitForSeconds(0.15f);
				eyeArrows.Play();
				AudioController.Instance.PlaySound("MiSingh_Gem");
			}
			yield return new WaitForSeconds(1f);
			EndTelegraphState();
		}

		private IEnumerator DoStrike()
		{
			// If either fighter is knocked out the strike is skipped, but the coroutine still
			// moves on to the exposed state.
			if (!KnockedOut && !opponent.KnockedOut)
				yield return StartCoroutine(WarnThenStrike(nextStrike, 0.7f, true));
			yield return new WaitForSeconds(0.1f);
			EndHitWarning();
			// A missed strike plays the guard-break sound before the exposed window opens.
			if (!hitLastStrike)
				AudioController.Instance.PlaySound("guard_break");
			EndStrikeState();
		}

		protected virtual void UpdateTelegraphing()
		{
			Move(false, false, false);
			if (!telegraphingStarted)
			{
				telegraphingStarted = true;
				StartCoroutine(TelegraphSingleStrike(nextStrike));
			}
		}

		protected virtual void UpdateClosingIn()
		{
			SetHeadRotation(nextStrike);
			if (!InStrikingRange())
				StayInStrikingRange();
			else
				state = State.Striking;
		}

		protected virtual void UpdateStriking()
		{
			Move(false, false, false);
			if (!strikingStarted)
				StartCoroutine(DoStrike());
			// The flag is set after the check, so DoStrike starts only on the first Striking
			// frame.
			strikingStarted = true;
		}
		#endregion

		private void HandleColoredSprites()
		{
			UpdateColoredSpritesEnabled();
			foreach (SpriteRenderer coloredSprite in coloredSprites)
			{
				// Colored sprites are hidden whenever auto-defense is off, which is the case
				// during the exposed window.
				if (coloredSprite.gameObject.activeSelf && !autoDefend)
					coloredSprite.gameObject.SetActive(false);
			}
		}

		protected virtual void Update()
		{
			if (InGameOptions.Paused) return;
			SetFacing();
			SetMouthOpen();
			HandleColoredSprites();
			switch (state)
			{
				case State.MovingBack:
					SetHeadRotation(FighterController.StrikeType.FastMid);
					exposed = false;
					autoDefend = true;
					// Backing off continues until x reaches BACK_POSITION_X (5). Telegraphing then
					// begins.
					if (transform.position.x < BACK_POSITION_X)
						Move(false, true, false);
					else
						state = State.Telegraphing;
					break;
				case State.Telegraphing:
					UpdateTelegraphing();
					break;
				case State.ClosingIn:
					UpdateClosingIn ();
					break;
				case State.Striking:
					CustomAnimator.SafeResetTrigger(anim, "endStrike");
					UpdateStriking ();
					break;
				case State.Exposed:
					SetHeadRotation(FighterController.StrikeType.FastHigh);
					Move(false, false, false);
					// A landed hit knocks the opponent back and ends the exposed window in the
					// same frame. Otherwise the window stays open until exposedTimer passes 2 s.
					if (hitLastStrike) opponent.KnockBack(3f);
					if (hitLastStrike || exposedTimer > EXPOSED_TIME)
					{
						exposedTimer = 0f;
						state = State.MovingBack;
						ChooseNextStrike();
						CustomAnimator.SafeSetTrigger(anim, "endStrike");
					}
					else
					{
						hasDroppedGuardOnce = true;
						exposed = true;
						autoDefend = false;
						exposedTimer += Time.deltaTime;
					}
					break;
			}
		}
	}
}
