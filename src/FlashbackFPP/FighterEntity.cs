/*
 * Drives an externally controlled fighter from executed code instructions. ProcessInstruction
 * turns each instruction into movement flags, a strike, blocking or a taunt, and LateUpdate passes
 * any pending movement to the controller once per frame and then clears it. Delayed strikes and
 * the knockout report go through WaitThenExecute, which counts only time while the game panel is
 * unpaused. Reset returns the fighter to local x 0 with full health and re-enables a knocked-out
 * controller. A knockout flashes the screen and then hands this entity to the fighter puzzle
 * sequencer.
 */
using FlashbackFighter;
using System;
using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    public class FighterEntity : GameEntity
    {
        [Header("Fighter")]
        public ExternallyControlledFighter controller;
        public FighterController opponent;
        [SerializeField]
        private FighterController.StrikeType strikeType = FighterController.StrikeType.FastMid;

        [Header("Fighter Params")]
        [SerializeField]
        private float strikeDelay;

        protected bool moveLeft;
        protected bool moveRight;
        private DialogueSpeaker speaker;

        /// <summary>
        /// Links the controller to the opponent only when one is assigned, and caches the speaker
        /// found under the controller. The speaker may stay null, which the taunt and reset paths
        /// check.
        /// </summary>
        private void Awake()
        {
            if (opponent != null)
            {
                controller.SetOpponent(opponent);
            }

            speaker = controller.GetComponentInChildren<DialogueSpeaker>();
        }

        public override void ProcessInstruction(CodeInstruction instruction)
        {
            // Instructions are ignored while the fighter is knocked out or its controller object
            // is inactive.
            if (!controller.KnockedOut && controller.gameObject.activeSelf)
            {
                switch (instruction.verb)
                {
                    case Verb.MoveHorizontal:
                        // intPrimative 0 sets left and 1 sets right; any other value clears both
                        // flags, so the fighter stands still. The flags hold until the next
                        // LateUpdate reads them.
                        moveLeft = instruction.intPrimative == 0;
                        moveRight = instruction.intPrimative == 1;
                        break;
                    case Verb.Punch:
                        Strike();
                        break;
                    case Verb.Strike:
                        // The damage is written before the opponent check, so it changes even when
                        // no strike follows.
                        controller.damageStats.BaseAttackDamage = instruction.intPrimative;
                        if (opponent != null && !opponent.KnockedOut)
                        {
                            // With a delay, the strikeFastMid trigger is set at once and the
                            // strike itself fires after strikeDelay seconds of unpaused time.
                            if (strikeDelay > 0)
                            {
                                controller.anim.SetTrigger("strikeFastMid");
                                StartCoroutine(WaitThenExecute(strikeDelay, Strike));
                            }
                            else
                            {
                                Strike();
                            }
                        }
                        break;
                    case Verb.Block:
                        controller.ExternalSetBlocking(true);
                        break;
                    case Verb.Taunt:
                        controller.ExternalSetBlocking(false);
                        // Blocking is cleared first, and a new taunt is skipped while the speaker
                        // is still talking. The message is 5 to 19 symbols picked from the list.
                        if (speaker != null && !speaker.isSpeaking)
                        {
                            var randomText = CustomString.RandomCombinationOf(new System.Collections.Generic.List<string>
                      {
                          "!",
                          "@",
                          "#",
                          "$",
                          "%",
                          "*",
                          " "
                      }, UnityEngine.Random.Range(5, 20), true);
                            speaker.SpeakMessage("[c:R][t:0.05]" + randomText + "[w:0.3]");
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Unity also calls a method named Reset when the component is reset in the editor.
        /// </summary>
        public void Reset()
        {
            if (controller.KnockedOut)
            {
                // A knocked-out controller gets its animator rebound and is enabled again before
                // the rest of the reset.
                controller.anim.Rebind();
                controller.enabled = true;
            }

            if (speaker != null && speaker.isSpeaking)
            {
                speaker.Interrupt(false);
            }

            // Eyes
            var eyes = controller.anim.GetComponentInChildren<CharacterEyes>();
            if (eyes != null)
            {
                eyes.SetBlinking(false);
            }

            // Lerp Position
            var lerpPosition = controller.GetComponent<LerpPosition>();
            float x = 0;
            // Keeps the current local y and sets x to 0. The transform and LerpPosition both get
            // this same position, so the lerp target matches where the fighter was placed.
            var localPosition = new Vector2(x, controller.transform.localPosition.y);
            controller.transform.localPosition = localPosition;
            lerpPosition.LocalPosition = localPosition;

            controller.RefillHealth();
        }

        private void ActivateKO()
        {
            var sequencer = CodePuzzleSequencer.instance as FighterPuzzleSequencer;
            sequencer.OnFighterKO(this);
        }

        /// <summary>
        /// Flashes the code camera white over 1 s, then reports the knockout through ActivateKO
        /// after 0.75 s of unpaused time.
        /// </summary>
        private void OnFighterKO()
        {
            FPPCodeCameraController.instance.Effects.FadeIn(Color.white, 1, true);
            StartCoroutine(WaitThenExecute(0.75f, ActivateKO));
        }

        /// <summary>
        /// Adds Time.deltaTime only on frames when GamePanel is not paused, checking once per end
        /// of frame. For example, a 0.75 s wait at 60 fps needs about 45 unpaused frames, and
        /// paused frames add nothing. The action runs once, after the loop ends.
        /// </summary>
        private IEnumerator WaitThenExecute(float wait, Action action)
        {
            float timer = 0f;
            while (timer < wait)
            {
                if (!GamePanel.instance.Paused)
                {
                    timer += Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }

            action.Invoke();
        }

        private void Strike()
        {
            controller.ExternalStrike(strikeType);
        }

        private void LateUpdate()
        {
            // While options are paused the flags are left as they are, so a pending move is
            // applied on the first unpaused frame.
            if (InGameOptions.Paused) { return; }
            if (!controller.KnockedOut)
            {
                // Movement is applied and then cleared, so one MoveHorizontal instruction moves
                // the fighter for a single frame.
                controller.ExternalMove(moveLeft, moveRight);
                moveLeft = false;
                moveRight = false;
            }
        }
    }
}
