/*
 * Drives the fighter scene as a series of phases that advance through knockouts. OnFighterKO
 * compares each KO with the outcome the phase forbids. A KO that differs advances the phase and
 * starts ShowNewGoal, which shows a forum post, reveals new code slots, swaps the opponent and
 * resets both fighters. A matching KO just resets the fight. CommenceFight is public and is not
 * started in this class. In the last phase, Update ends the scene once the player passes a marker.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using FlashbackFPP;
using FlashbackFighter;

namespace FlashbackFPP
{
    public class FighterPuzzleSequencer : CodePuzzleSequencer
    {
        /// <summary>
        /// The order matters: OnFighterKO advances with phase + 1, and ShowNewGoal picks forum
        /// posts by (int)phase - 1.
        /// </summary>
        enum Phase {
            MakeWillieWin,
            MakeWillieLose,
            WillieBlock,
            WillieTaunt,
            WillieUltimate,
            EndScene
        }

        private Phase phase;

        [Header("Fighter Sequencer")]
        [SerializeField]
        private Transform endUltimateMarker;

        [SerializeField]
        private FighterEntity playerFighter;
        [SerializeField]
        private FighterEntity fighter1;
        [SerializeField]
        private FighterEntity fighter2;
        [SerializeField]
        private FighterEntity fighter3;

        [SerializeField]
        private CodeBlock block1, block2;
        [SerializeField]
        private CodeSlot slot2;
        [SerializeField]
        private CodeBlock block3;
        [SerializeField]
        private CodeSlot slot3;

        /// <summary>
        /// Starts as fighter1 and is replaced in SetOpponentForPhase. ResetFighters resets
        /// whichever fighter is current.
        /// </summary>
        private FighterEntity opponentFighter;

        private bool blocksFilledHintGiven;
        /// <summary>
        /// Adds up unpaused time during WillieTaunt while any slot is empty. It is never reset, so
        /// gaps between empty spells count together toward the 2.5 s limit.
        /// </summary>
        private float blocksEmptyTimer;
        private const float BLOCKS_HINT_TIME = 2.5f;
		
        [Header("ForumPosts")]
        [SerializeField]
        private List<ForumPostInfo> forumPosts;

        protected override void Start()
        {
            base.Start();

            opponentFighter = fighter1;
            // Pausing stays off until CommenceFight has revealed the first block.
            GamePanel.instance.CanPause = false;
            fighter1.GetComponent<FighterInstructionSender>().enabled = false;
            block1.gameObject.SetActive(false);
           
        }

        protected override void Update()
        {
            if (InGameOptions.Paused)
                return;

            base.Update();

            // The hint is spoken at most once.
            if (phase == Phase.WillieTaunt && !blocksFilledHintGiven && !CodeBlocksManager.instance.AllSlotsFilled && !GamePanel.instance.Paused)
            {
                blocksEmptyTimer += Time.deltaTime;

                if (blocksEmptyTimer > BLOCKS_HINT_TIME)
                {
                    GiveBlocksHint();
                    blocksFilledHintGiven = true;
                }
            }

            // phase becomes EndScene in the same frame, so EndSceneSequence starts only once.
            if (phase == Phase.WillieUltimate) {
                if(playerFighter.controller.transform.position.x > endUltimateMarker.position.x) {
                    StartCoroutine(EndSceneSequence());
                    phase = Phase.EndScene;
                }
            }
        }

        void GiveBlocksHint()
        {
            DialogueSpeaker irving = fighter2.GetComponentInChildren<DialogueSpeaker>();
            if (irving != null)
            {
                irving.SpeakMessage("[t:0.15]Siiigh.[t:0][w:0.3] No honor in beating up a fighter with[w:0.2] [c:R][t:0.15]empty move slots[c:B]...");
            }
        }

        public IEnumerator CommenceFight()
        {
            yield return new WaitForSeconds(0.5f);
            fighter1.GetComponent<FighterInstructionSender>().enabled = true;

            if(!S6Debug.SkipKeyHeld())
                yield return new WaitForSeconds(1.5f);

            List<DialogueSpeaker> speakers = new List<DialogueSpeaker>() { fighter1.GetComponentInChildren<DialogueSpeaker>() };
            DialogueHandler.instance.RunEventById("FlashbackFighterPuzzle1", speakers);

            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            yield return new WaitForSeconds(0.5f);

            AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
            block1.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            GamePanel.instance.CanPause = true;
        }

        public void OnFighterKO(FighterEntity knockedOutFighter)
        {
            // True when the fighter knocked out is playerFighter.
            bool p1Won = knockedOutFighter == playerFighter;

            // Holding the debug skip key forces the block phase with a win. That outcome matches
            // the goal, so the phase advances to WillieTaunt.
            if (S6Debug.SkipKeyHeld())
            {
                phase = Phase.WillieBlock;
                p1Won = false;
            }

            bool p1Expected = false;

            switch (phase)
            {
                case Phase.MakeWillieWin:
                    p1Expected = true;
                    break;
                case Phase.MakeWillieLose:
                    p1Expected = false;
                    break;
                case Phase.WillieBlock:
                    p1Expected = true;
                    break;
                case Phase.WillieTaunt:
                    p1Expected = false;
                    break;
                case Phase.WillieUltimate:
                    p1Expected = true;
                    break;
                default:
                    break;
            }

            // The phase advances when the outcome differs from p1Expected. For example, in
            // MakeWillieWin (expected true), a KO of the opponent gives p1Won false, so the phase
            // moves to MakeWillieLose. ShowNewGoal does not read phase until after its first wait,
            // so it sees the new phase.
            if ((p1Expected && !p1Won) || (!p1Expected && p1Won))
            {
                StartCoroutine(ShowNewGoal());
                phase = phase + 1;
            }
            else
            {
                ResetFighters();
            }
        }

        IEnumerator EndSceneSequence()
        {
            FPPCodeCameraController.instance.Effects.GlitchScreen(0.4f);
            AudioController.Instance.PlaySound("glitch");
            AudioController.Instance.StopLoop();

            // The player's controller is hidden while the glitch plays.
            playerFighter.controller.gameObject.SetActive(false);

            // The hint constant doubles as a 2.5 s pause here.
            yield return new WaitForSeconds(BLOCKS_HINT_TIME);

            DialogueSpeaker irvingSpeaker = fighter3.GetComponentInChildren<DialogueSpeaker>();

            irvingSpeaker.SpeakMessage("Banned.[w:0.3]");

            yield return new WaitUntil(() => !irvingSpeaker.isSpeaking);

            yield return new WaitForSeconds(1f);

            irvingSpeaker.SpeakMessage("Sorry, pal.");

            yield return new WaitUntil(() => !irvingSpeaker.isSpeaking);

            

            yield return new WaitForSeconds(1f);

            GamePanel.instance.CanPause = true;
            OnSceneCompleted();
        }

        /// <summary>
        /// Pausing is blocked for the first 2 s. After that the game is force-paused while the post
        /// is shown and dismissed.
        /// </summary>
        IEnumerator ShowNewGoal()
        {
            GamePanel.instance.CanPause = false;
            FPPForumPost.instance.HideEntirely();
            AudioController.Instance.PauseLoop();

            yield return new WaitForSeconds(2f);

            GamePanel.instance.CanPause = true;
            GamePanel.instance.ForcePaused(true);

            // For example, WillieBlock (2) shows post 1. When there are fewer posts, the last one
            // is reused, so at least one post is needed.
            int forumPostIndex = (int)phase - 1;
            if(forumPostIndex >= forumPosts.Count) {
                forumPostIndex = forumPosts.Count - 1;
            }
            FPPForumPost.instance.ShowPost(forumPosts[forumPostIndex]);

            yield return new WaitForSeconds(1.5f);
            // The player must hold Confirm, and it counts only after 1.5 s.
            yield return new WaitUntil(() => Input.GetButton("Confirm"));

            FPPForumPost.instance.ShowOnlyObjective();

            yield return new WaitForSeconds(0.75f);

            GamePanel.instance.ForcePaused(false);

            // Slots appear first, then the opponent is set, so ResetFighters resets the new
            // opponent.
            ShowNewCodeSlots();

            SetOpponentForPhase();
            ResetFighters();
        }

        private void ShowNewCodeSlots()
        {
            switch (phase)
            {
                case Phase.WillieBlock:
                    AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
                    block2.gameObject.SetActive(true);
                    slot2.gameObject.SetActive(true);
                    break;
                case Phase.WillieUltimate:
                    AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
                    block3.gameObject.SetActive(true);
                    slot3.gameObject.SetActive(true);
                    break;
            }
        }

        private void SetOpponentForPhase()
        {
            // Only fighter1 and fighter2 are hidden here, and fighter3 is left as it is.
            fighter1.controller.gameObject.SetActive(false);
            fighter2.controller.gameObject.SetActive(false);

            switch (phase)
            {
                case Phase.MakeWillieWin:
                case Phase.MakeWillieLose:
                    opponentFighter = fighter1;
                    break;
                case Phase.WillieBlock:
                case Phase.WillieTaunt:
                    opponentFighter = fighter2;
                    HealthBarUI.instance.SetNameAndPortrait(false, "Shinobee");
                    break;
                case Phase.WillieUltimate:
                    opponentFighter = fighter3;
                    HealthBarUI.instance.SetNameAndPortrait(false, "Irving");
                    break;
                default:
                    break;
            }

            // Both of the player's opponent references are set before the new opponent is
            // activated.
            playerFighter.opponent = opponentFighter.controller;
            playerFighter.controller.SetOpponent(opponentFighter.controller);
            opponentFighter.controller.gameObject.SetActive(true);
        }

        private void ResetFighters()
        {
            GamePanel.instance.DistortionFlash();
            AudioController.Instance.PlaySound("ReverseMod_Accept");
            playerFighter.Reset();
            opponentFighter.Reset();
        }
    }
}
