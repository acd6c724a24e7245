using FlashbackFighter;
using SonicBloom.Koreo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    /// <summary>
    /// Boss for the brawling fight. Its phases run in enum order, and NextPhase advances them one
    /// at a time.
    /// </summary>
    public class AIBattleIrving : AIBasicStriking
    {
        enum Phase
        {
            Basic,
            ProjectedTriple,
            BarrageInterruptedByMove
        }

        Phase phase;

        float p3Timer;
        bool p3LastStrikeHigh;
        bool p3DialogueSpoken;
        List<FighterController.StrikeType> strikeOrder = new List<FighterController.StrikeType>();

        // We do not want basic flow to continue until a cutscene is over
        // The person calling NextPhase should make this happenning offscreen, just in case
        public void NextPhase()
        {
            StartCoroutine(WaitForNextPhase());
        }

        public void OnDefeated()
        {
            // This also cancels any pending phase change or strike sequence.
            StopAllCoroutines();

            // Reenable rotation
            HeadRotator rotator = GetComponentInChildren<HeadRotator>();
            rotator.enabled = true;
            // A point at float.MinValue on x keeps the head turned fully to the left.
            rotator.TrackPoint(new Vector2(float.MinValue, 0f));

            // Look winded
            anim.SetBool("movingforward", false);
            anim.SetBool("standing", true);

            // Close mouth
            exposed = false;
            SetMouthOpen();

            // Turn off this AI
            enabled = false;
        }

        /// <summary>
        /// The phase changes only once the boss is moving back and no longer exposed, plus 0.5s.
        /// Every call advances one step, so extra calls past the last phase match no switch case.
        /// </summary>
        IEnumerator WaitForNextPhase()
        {
            while (state != State.MovingBack || exposed)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.5f);
            ++phase;
        }

        /// <summary>
        /// This only has an effect in the barrage phase. Zeroing the timer makes the next strike
        /// wait the full 0.75s.
        /// </summary>
        public void InterruptPhase3Striking()
        {
            if (phase == Phase.BarrageInterruptedByMove)
            {
                p3Timer = 0f;
                hitLastStrike = false; // Make it so that it will not count as speed bonus
                EndStrikeState();
            }
        }

        void AddStrikes(int numStrikes)
        {
            // Clear old strikes
            strikeOrder = new List<FighterController.StrikeType>();

            // Make sure the first strike can't be high
            FighterController.StrikeType lastType = FighterController.StrikeType.FastHigh;

            for (int i = 0; i < numStrikes; ++i)
            {
                // Pick a random order for these sets
                FighterController.StrikeType type = (FighterController.StrikeType)(Random.Range(0, 2) == 0 ? FighterController.StrikeType.FastHigh : FighterController.StrikeType.FastLow);

                // Make sure we do not use the low too often
                if (lastType == FighterController.StrikeType.FastLow)
                {
                    // After a low the next strike is always high, so two lows never follow each
                    // other. lastType starts as high, so the first strike is a 50/50 pick. Three
                    // strikes can give Low, High, Low but never Low, Low.
                    type = FighterController.StrikeType.FastHigh;
                }

                // Add the strike and record it as the last one
                strikeOrder.Add(type);
                lastType = type;
            }
        }

        /// <summary>
        /// Each strike is called out, followed by the end of speech plus 0.3s. Striking starts 0.5s
        /// after the last callout.
        /// </summary>
        IEnumerator ProjectStrikes()
        {
            // Set it up
            AddStrikes(3);
            anim.SetBool("movingforward", false);

            DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();

            // Run through and telegraph each strike as speaking
            foreach (FighterController.StrikeType strike in strikeOrder)
            {
                SetHeadRotation(strike);

                if (strike == FighterController.StrikeType.FastHigh)
                {
                    speaker.SpeakMessage("[e:Happy]High.[w:0.1]");
                }
                else
                {
                    speaker.SpeakMessage("[e:Happy]Low.[w:0.1]");
                }

                while (speaker.isSpeaking)
                {
                    yield return new WaitForEndOfFrame();
                }
                yield return new WaitForSeconds(0.3f);
            }

            yield return new WaitForSeconds(0.5f);

            EndTelegraphState();
        }

        bool ContinueStriking()
        {
            // Stop once either fighter is knocked out or the opponent's controller is turned off.
            return !KnockedOut && !opponent.KnockedOut && opponent.enabled;
        }

        IEnumerator DoProjectedStrikes()
        {
            foreach (FighterController.StrikeType strike in strikeOrder)
            {
                // Check if we should continue
                if (ContinueStriking())
                {
                    // Strike at the right place
                    SetHeadRotation(strike);

                    // Show the danger warning
                    StartHitWarning();
                    yield return new WaitForSeconds(0.7f);

                    // Check if we should continue
                    if (ContinueStriking())
                    {
                        // This is checked again after the 0.7s warning, because the fight can end
                        // during it.
                        Strike(strike);
                    }
                }
            }
            yield return new WaitForSeconds(0.1f);

            // End any danger warning
            EndHitWarning();

            // Clearing the list stops UpdateClosingIn from looking toward old strikes.
            strikeOrder.Clear();
            // The sound only plays when the final strike did not land.
            if (!hitLastStrike)
            {
                AudioController.Instance.PlaySound("guard_break");
            }
            EndStrikeState();
        }

        IEnumerator Phase3Dialogue()
        {
            // Check if we need to speak
            if (!p3DialogueSpoken)
            {
                // This is set before speaking, so the line is said once per fight even if
                // telegraphing restarts.
                p3DialogueSpoken = true;
                DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();
                speaker.SpeakMessage("[e:Happy]This was fun.[w:0.2][e:Calm] But it's time to submit.");

                // Wait until this dialogue stops
                while (speaker.isSpeaking)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // End telegraphing
            EndTelegraphState();
        }

        void EndTelegraphState()
        {
            telegraphingStarted = false;
            state = State.ClosingIn;
        }

        void EndStrikeState()
        {
            strikingStarted = false;
            state = State.Exposed;
        }

        protected override void UpdateTelegraphing()
        {
            // Stay still while telegraphing
            Move(false, false, false);

            // Do normal logic if basic
            DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();
            // While dialogue plays, the boss stays in the telegraph state.
            if (speaker.isSpeaking)
            {
                return;
            }

            switch (phase)
            {
                case Phase.Basic:
                    EndTelegraphState();
                    break;
                case Phase.ProjectedTriple:
                    if (!telegraphingStarted)
                    {
                        StartCoroutine(ProjectStrikes());
                    }
                    telegraphingStarted = true;
                    break;
                case Phase.BarrageInterruptedByMove:
                    // End telegraphing as soon as dialogue is finished
                    if (p3DialogueSpoken)
                    {
                        // This ends telegraphing on the first update after the line finishes.
                        // telegraphingStarted keeps the coroutine from starting twice.
                        EndTelegraphState();
                    }
                    if (!telegraphingStarted)
                    {
                        StartCoroutine(Phase3Dialogue());
                    }
                    telegraphingStarted = true;
                    break;
            }
        }

        protected override void UpdateClosingIn()
        {
            // Move close by default
            base.UpdateClosingIn();

            // Look at the next strike
            if (phase == Phase.ProjectedTriple && strikeOrder.Count > 0)
            {
                SetHeadRotation(strikeOrder[0]);
            }
            if (phase == Phase.BarrageInterruptedByMove)
            {
                SetHeadRotation(p3LastStrikeHigh ? FighterController.StrikeType.FastLow : FighterController.StrikeType.FastHigh);
            }
        }

        protected override void UpdateStriking()
        {
            switch (phase)
            {
                case Phase.Basic:
                    base.UpdateStriking();
                    break;
                case Phase.ProjectedTriple:
                    // Hold still while striking in this mode
                    Move(false, false, false);

                    // Check if we have just started a strike
                    if (!strikingStarted)
                    {
                        StartCoroutine(DoProjectedStrikes());
                    }
                    strikingStarted = true;
                    break;
                case Phase.BarrageInterruptedByMove:
                    Move(false, false, false);
                    p3Timer += Time.deltaTime;
                    // One strike every 0.75s. At 60 fps that is about every 45 frames.
                    if (p3Timer > 0.75f)
                    {
                        // Alternate from the last strike type
                        p3Timer = 0f;
                        Strike(p3LastStrikeHigh ? FighterController.StrikeType.FastLow : FighterController.StrikeType.FastHigh);
                        p3LastStrikeHigh = !p3LastStrikeHigh;
                        // After the flip, the head turns toward the strike that comes next, not
                        // the one just thrown.
                        SetHeadRotation(p3LastStrikeHigh ? FighterController.StrikeType.FastLow : FighterController.StrikeType.FastHigh);
                    }

                    // If the opponent gets out of range, the boss closes in again and restarts
                    // telegraphing.
                    if (!InRange(3.5f))
                    {
                        state = State.ClosingIn;
                    }
                    break;
            }
        }
    }
}
