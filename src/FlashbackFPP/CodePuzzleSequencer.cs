/*
 * Runs a puzzle scene's scripted events from an inspector list of Sequence entries, each pairing a
 * trigger, an optional condition and a result. Start hides the code and game panels and starts
 * IntroSequence, which reveals them again in order. Each unpaused frame, Update polls every
 * sequence that is neither started nor completed and starts RunSequence for those whose trigger
 * and condition both hold. RunSequence uses the shared eventRunning flag so results play one at a
 * time, then either rearms a retriggerable sequence or marks it completed. An EndLevel result, or
 * a subclass calling OnSceneCompleted, runs the outro, which finally reports the puzzle completed
 * to the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FlashbackFPP
{
    public class CodePuzzleSequencer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it refers to whichever sequencer awoke last.
        /// </summary>
        public static CodePuzzleSequencer instance;
        /// <summary>
        /// When set, IntroSequence waits on a loading UI found among this object's children,
        /// inactive ones included, so one must exist.
        /// </summary>
        [SerializeField] private bool playLoadingAnimation;

        /// <summary>
        /// Order matters here: PreviousEventCompleted checks the entry directly before, and id
        /// lookups use the first match.
        /// </summary>
        public List<Sequence> sequences;
        [SerializeField]
        private string endPuzzleSound;
        [SerializeField]
        private float endPuzzleWaitTime;

        /// <summary>
        /// True while a result is playing. RunSequence coroutines that start meanwhile poll it once
        /// per frame before they play.
        /// </summary>
        protected bool eventRunning;

        /// <summary>
        /// True from the start of IntroSequence until it ends. OnIntroComplete triggers wait for it
        /// to clear.
        /// </summary>
        protected bool doingIntro = false;
        /// <summary>
        /// True for the whole of CompletedSequence.
        /// </summary>
        protected bool doingOutro = false;

        /// <summary>
        /// Holds NodesPanel's Active value from the previous unpaused frame, so BlockClosed can
        /// detect the frame on which the panel went from open to closed.
        /// </summary>
        private bool nodesPanelWasOpen;

        /// <summary>
        /// Scales the three fixed outro waits. At 1 they total 0.75 + 0.65 + 0.45 = 1.85 s after
        /// the game panel's part.
        /// </summary>
        protected virtual float OutroSpeed {
            get {
                return 1.0f;
            }
        }

        protected virtual void Awake()
        {
            instance = this;
        }

        protected virtual void Start()
        {
            FPPGameCameraController.instance.PreIntroAnimation();
            FPPCodeCameraController.instance.Effects.FadeIn(Color.black, 2.5f, true);

            // Both panels start hidden so that IntroSequence can bring them in one after the
            // other.
            if (CodePanel.instance != null)
                CodePanel.instance.gameObject.SetActive(false);

            if (GamePanel.instance != null)
                GamePanel.instance.gameObject.SetActive(false);

            StartCoroutine(IntroSequence());
        }

        protected virtual IEnumerator IntroSequence()
        {
            doingIntro = true;

            if (playLoadingAnimation)
            {
                yield return StartCoroutine(GetComponentInChildren<GameworksLoadingUI>(true).LoadingSequence());
            }

            // The extra second is spent only when a game panel exists.
            if (GamePanel.instance != null)
                yield return new WaitForSeconds(1f);

            if (CodePanel.instance != null)
                CodePanel.instance.gameObject.SetActive(true);

            // The game panel appears half a second after the code panel. doingIntro stays true
            // until the panel's own InitialSequence has finished.
            if (GamePanel.instance != null)
            {
                yield return new WaitForSeconds(0.5f);
                GamePanel.instance.gameObject.SetActive(true);

                FPPGameCameraController.instance.WipeAnimation(false);
                yield return StartCoroutine(GamePanel.instance.InitialSequence());
            }

            doingIntro = false;
        }

        /// <summary>
        /// Order of the outro: pause the game, play the end sound and wait endPuzzleWaitTime, then
        /// run the game panel's completed sequence. After that the code panel is hidden and the 5 s
        /// fade starts. Audio mixing is reset and completion reported 0.45 × OutroSpeed seconds
        /// after the fade begins.
        /// </summary>
        IEnumerator CompletedSequence()
        {
            doingOutro = true;

            if (GamePanel.instance != null)
            {
                GamePanel.instance.ForcePaused(true);
                AudioController.Instance.PlaySound(endPuzzleSound);
                yield return new WaitForSeconds(endPuzzleWaitTime);
                GamePanel.instance.PlayCompletedSequence();
            }

            if (CodePanel.instance != null)
            {
                yield return new WaitForSeconds(0.75f * OutroSpeed);
                CodePanel.instance.Hide();
            }

            yield return new WaitForSeconds(0.65f * OutroSpeed);
            FPPCodeCameraController.instance.Effects.FadeOut(Color.black, 5f);
            yield return new WaitForSeconds(0.45f * OutroSpeed);

            ResetAudioMixing();
            PuzzleScene.instance.SetPuzzleCompleted();

            doingOutro = false;
        }

        protected virtual void ResetAudioMixing()
        {
            AudioController.Instance.SetLoopMixing("FPPAudioMixer", "Main BGM");
        }

        /// <summary>
        /// While paused, no triggers are checked and nodesPanelWasOpen keeps its value from before
        /// the pause.
        /// </summary>
        protected virtual void Update()
        {
            if (InGameOptions.Paused)
                return;

            // CheckTriggers must run before nodesPanelWasOpen is refreshed, so that BlockClosed
            // compares this frame's panel state with last frame's.
            CheckTriggers();
            if (NodesPanel.instance != null)
                nodesPanelWasOpen = NodesPanel.instance.Active;
        }

        /// <summary>
        /// Entry point for EndLevel results and subclasses. It starts the outro without waiting for
        /// it.
        /// </summary>
        public virtual void OnSceneCompleted()
        {
            StartCoroutine(CompletedSequence());
        }

        /// <summary>
        /// Builds a new list on each call, keeping the order of sequences.
        /// </summary>
        public List<Sequence> GetCompletedSequences()
        {
            List<Sequence> completed = new List<Sequence>();

            foreach(Sequence s in sequences) {
                if(s.completed) {
                    completed.Add(s);
                }
            }

            return completed;
        }

        /// <summary>
        /// True only if a completed sequence has this id. Unknown ids give false.
        /// </summary>
        public bool SequenceIsCompleted(string id) {
            List<Sequence> completedSequences = GetCompletedSequences();
            return (completedSequences.Find(x => x.id == id) != null);
        }

        /// <summary>
        /// Latches Triggered on each VerbUsed sequence whose verb equals the instruction's and
        /// whose verbEntity is empty or matches the entity id, ignoring case. For example, "Door"
        /// matches "door". The flag stays set until RunSequence clears it, so the sequence can
        /// still fire later once its condition holds.
        /// </summary>
        public virtual void OnInstructionExecuted(CodeInstruction instruction)
        {
            foreach(Sequence seq in sequences) {
                if(seq.trigger == TriggerType.VerbUsed) {
                    bool verbMatches = seq.verb == instruction.verb;
                    // The && short-circuit means instruction.entity is read only when verbEntity
                    // is not empty.
                    bool entityNameNullOrMatches = string.IsNullOrEmpty(seq.verbEntity) || seq.verbEntity.ToLower() == instruction.entity.id.ToLower();

                    if(verbMatches && entityNameNullOrMatches) {
                        seq.Triggered = true;
                    }
                }
            }
        }

        /// <summary>
        /// The id must match an entry, because Find yields null otherwise and setting Triggered
        /// throws. IsTriggered has no case for ExternallyTriggered or GoalReached, so such
        /// sequences fire only after Triggered is set from outside.
        /// </summary>
        public void TriggerSequence(string id) {
            sequences.Find(x => x.id == id).Triggered = true;
        }

        /// <summary>
        /// Unity's StartCoroutine runs RunSequence up to its first yield, so started is already
        /// true before the loop moves on. The same sequence is therefore never started twice.
        /// </summary>
        void CheckTriggers()
        {
            foreach (Sequence seq in sequences)
            {
                if (!seq.started && !seq.completed)
                {
                    // IsTriggered runs first and stores its answer in Triggered. ConditionMet is
                    // evaluated only when that answer is true.
                    if (IsTriggered(seq) && ConditionMet(seq))
                    {
                        StartCoroutine(RunSequence(seq));
                    }
                }
            }
        }

        /// <summary>
        /// A missing specificEventId target gives false, so the sequence never runs. A missing
        /// notSpecificEventId target gives true. PreviousEventCompleted is never met by the first
        /// entry. None falls to the default and is always met.
        /// </summary>
        bool ConditionMet(Sequence seq) {
            switch (seq.condition)
            {
                case ConditionType.SpecificEventCompleted:
                    Sequence specEvent = sequences.Find(x => x.id == seq.specificEventId);
                    if (specEvent == null)
                        return false;

                    return specEvent.completed;
                case ConditionType.SpecificEventNOTCompleted:
                    Sequence notEvent = sequences.Find(x => x.id == seq.notSpecificEventId);
                    if (notEvent == null)
                        return true;

                    return !notEvent.completed;
                case ConditionType.PreviousEventCompleted:
                    // For example, the entry at index 3 waits until the entry at index 2 is
                    // completed. A retriggerable predecessor is never marked completed.
                    int i = sequences.IndexOf(seq);
                    if(i > 0) {
                        return sequences[i - 1].completed;
                    } else {
                        return false;
                    }

                default:
                    return true;
            }
        }

        /// <summary>
        /// Once Triggered is true this returns immediately. Otherwise the trigger type is evaluated
        /// and the result stored, so a trigger seen on one frame stays latched until RunSequence
        /// clears it.
        /// </summary>
        bool IsTriggered(Sequence seq)
        {
            if (seq.Triggered)
                return true;

            bool triggered = false;

            switch (seq.trigger)
            {
                case TriggerType.OnStart:
                    triggered = true;
                    break;

                case TriggerType.OnIntroComplete:
                    if (!doingIntro)
                        triggered = true;
                    break;

                case CodePuzzleSequencer.TriggerType.PuzzleOpened:
                    // NodesPanel.instance is used without a null check here, and puzzleOpened must
                    // be assigned.
                    if (NodesPanel.instance.Active && seq.puzzleOpened.gameObject.activeSelf) {
                            triggered = true;
                    }
                    break;

                case TriggerType.BlockOpened:
                    if(NodesPanel.instance.Active) {
                        // A null blockOpened accepts whichever block is open.
                        if (NodesPanel.instance.CurrentBlock == seq.blockOpened || seq.blockOpened == null) {
                            triggered = true;
                        }
                    }
                    break;

                case TriggerType.BlockClosed:
                    // True only on the first unpaused frame after the panel closes, because the
                    // next Update stores false in nodesPanelWasOpen. The result is latched below.
                    if(!NodesPanel.instance.Active && nodesPanelWasOpen) {
                        if(NodesPanel.instance.CurrentBlock == seq.blockClosed || seq.blockClosed == null) {
                            triggered = true;
                        }
                    }

                   break;

                // With both block and slot set, the block must sit in that slot. With only the
                // block set, any slot will do. With only the slot set, any block in it counts.
                // With neither set, this never triggers.
                case TriggerType.BlockSlotted:
                    if (seq.blockSlotted != null)
                    {
                        if (seq.blockSlotted.Slot != null)
                        {
                            if (seq.slotSlotted == null || seq.slotSlotted == seq.blockSlotted.Slot)
                                triggered = true;
                        }
                    }
                    else if (seq.slotSlotted != null)
                    {
                        if (seq.slotSlotted.Block != null)
                            triggered = true;
                    }
                    break;
            }

            // Also writes false, but only when Triggered was already false, because true values
            // return earlier.
            seq.Triggered = triggered;

            return triggered;
        }

        /// <summary>
        /// started is set before waiting, so CheckTriggers skips this sequence while it queues
        /// behind another running result.
        /// </summary>
        IEnumerator RunSequence(Sequence seq)
        {
            seq.started = true;
            while (eventRunning)
            {
                yield return new WaitForEndOfFrame();
            }

            eventRunning = true;

            switch (seq.result)
            {
                case Result.CustomCoroutine:
                    // Unity's string overload of StartCoroutine starts the IEnumerator method of
                    // that name on this component, so subclasses can supply such methods.
                    if (!string.IsNullOrEmpty(seq.coroutineId))
                        yield return StartCoroutine(seq.coroutineId);
                    break;

                case Result.DialogueSequence:
                    yield return new WaitForSeconds(seq.waitBeforeTime);

                    List<DialogueSpeaker> speakers = new List<DialogueSpeaker>();

                    DialogueEvent dialogueEvent = EventManager.GetEventById(seq.dialogueId);
                    // When the dialogue's actor ids include this particular id, the assistant is
                    // opened first. Its speaker is passed to the dialogue once it is ready.
                    if (dialogueEvent.conditions.actorIds.Contains("Irving"))
                    {
                        CodeAssistant.instance.Open(seq.quickOpen);
                        yield return new WaitUntil(() => CodeAssistant.instance.ReadyToSpeakDialogue);

                        speakers.Add(CodeAssistant.instance.Speaker);
                    }

                    // Interaction during dialogue is allowed here and is not switched back off in
                    // this method.
                    Cursor.instance.SetInteractionDuringDialogueAllowed(true);
                    DialogueHandler.instance.RunEventById(seq.dialogueId, speakers);

                    yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

                    if (seq.closeAfter)
                        CodeAssistant.instance.Close();
                    break;

                case Result.EndLevel:
                    // The outro runs on its own coroutine, so eventRunning clears right away
                    // instead of waiting for it.
                    OnSceneCompleted();
                    break;

                case Result.VoiceOver:
                    yield return new WaitForSeconds(seq.waitBeforeVO);
                    // Only queues the voice line, so eventRunning clears without waiting for
                    // playback.
                    VoiceLogManager.instance.QueueVO(seq.VOSoundId, false, false);
                    break;
            }

            eventRunning = false;

            // Clearing both flags lets the next CheckTriggers re-evaluate the trigger from
            // scratch. Otherwise completed keeps the sequence out of CheckTriggers for good.
            if (seq.canRetrigger)
            {
                seq.Triggered = false;
                seq.started = false;
            }
            else
            {
                seq.completed = true;
            }
        }

        /// <summary>
        /// The fields fall under Result, Condition and Trigger headers. Each EnumHide names the
        /// enum field and the value its field belongs to.
        /// </summary>
        [Serializable]
        public class Sequence {
            public string id;
            public bool canRetrigger;

            [Header("Result")]
            public Result result;

            [EnumHide("result", (int)Result.CustomCoroutine)]
            public string coroutineId;

            [EnumHide("result", (int)Result.DialogueSequence)]
            public string dialogueId;
            [EnumHide("result", (int)Result.DialogueSequence)]
            public float waitBeforeTime;
            [EnumHide("result", (int)Result.DialogueSequence)]
            public bool quickOpen;
            [EnumHide("result", (int)Result.DialogueSequence)]
            public bool closeAfter;

            [EnumHide("result", (int)Result.VoiceOver)]
            public string VOSoundId;
            [EnumHide("result", (int)Result.VoiceOver)]
            public float waitBeforeVO;

            [Header("Condition")]
            public ConditionType condition;

            [EnumHide("condition", (int)ConditionType.SpecificEventCompleted)]
            public string specificEventId;
            [EnumHide("condition", (int)ConditionType.SpecificEventNOTCompleted)]
            public string notSpecificEventId;

            [Header("Trigger")]
            public TriggerType trigger;

            [EnumHide("trigger", (int)TriggerType.VerbUsed)]
            public Verb verb;
            [EnumHide("trigger", (int)TriggerType.VerbUsed)]
            public string verbEntity;

            [EnumHide("trigger", (int)TriggerType.BlockOpened)]
            public CodeBlock blockOpened;
            [EnumHide("trigger", (int)TriggerType.BlockClosed)]
            public CodeBlock blockClosed;
            [EnumHide("trigger", (int)TriggerType.BlockSlotted)]
            public CodeBlock blockSlotted;
            [EnumHide("trigger", (int)TriggerType.BlockSlotted)]
            public CodeSlot slotSlotted;

            [EnumHide("trigger", (int)TriggerType.PuzzleOpened)]
            public NodesPuzzle puzzleOpened;

            /// <summary>
            /// Runtime state set by RunSequence, not meant to be authored.
            /// </summary>
            [HideInInspector]
            public bool started;
            [HideInInspector]
            public bool completed;

            private bool triggered;
            public bool Triggered {
                get {
                    return triggered;
                }
                set {
                    triggered = value;
                }
            }
        }

        /// <summary>
        /// None is handled by the default branch of ConditionMet, which always passes.
        /// </summary>
        public enum ConditionType {
            None,
            PreviousEventCompleted,
            SpecificEventCompleted,
            SpecificEventNOTCompleted
        }

        public enum Result {
            None,
            EndLevel,
            CustomCoroutine,
            DialogueSequence,
            VoiceOver
        }

        /// <summary>
        /// GoalReached, VerbUsed and ExternallyTriggered have no polling case in IsTriggered and
        /// depend on Triggered being set from outside.
        /// </summary>
        public enum TriggerType {
            OnStart,
            GoalReached,
            BlockOpened,
            BlockSlotted,
            VerbUsed,
            BlockClosed,
            OnIntroComplete,
            ExternallyTriggered,
            PuzzleOpened
        }
    }
}
