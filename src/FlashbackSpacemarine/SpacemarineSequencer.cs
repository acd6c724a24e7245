/*
 * Runs scripted scene events set up as a list of Sequences. Each Sequence has a trigger, an
 * optional condition on other sequences, and one result. Every unpaused frame, CheckTriggers
 * starts a RunSequence coroutine for each sequence not yet started whose trigger and condition
 * both hold. The eventRunning flag makes those coroutines carry out their results one at a time.
 * Subclasses extend this through the virtual hooks, named coroutines and the protected squad
 * helpers.
 */
using System.Collections;
using System.Collections.Generic;
using static GameData;
using SaveLoad;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Handles various events that are parameterised events
    /// </summary>
    public class SpacemarineSequencer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake. The last sequencer to wake wins.
        /// </summary>
        public static SpacemarineSequencer instance;

        /// <summary>
        /// List order matters for the PreviousEventCompleted condition. Lookups by id use Find, so
        /// only the first entry with a given id is ever matched.
        /// </summary>
        public List<Sequence> sequences;
        public enum TriggerType { OnStart, AreaReached, EnemyKilled, ExternallyTriggered }
        public enum Result { None, AlliesToWaypoint, CustomCoroutine, DialogueSequence, Teleport, AddProgressFlag }
        public enum ConditionType { None, PreviousEventCompleted, SpecificEventCompleted, SpecificEventNOTCompleted }

        [System.Serializable]
        public class Sequence
        {
            public string id;

            [Header("Result")]
            public Result result;

            /// <summary>
            /// Fields tagged EnumHide belong to one result, condition or trigger value and are only
            /// read by the code for that value.
            /// </summary>
            [EnumHide("result", (int)Result.AlliesToWaypoint)]
            public Waypoint waypoint;
            [EnumHide("result", (int)Result.AlliesToWaypoint)]
            public bool leadPlayer;
            [EnumHide("result", (int)Result.AlliesToWaypoint)]
            public bool doNotWaitForCompletion;

            [EnumHide("result", (int)Result.CustomCoroutine)]
            public string coroutineId;

            [EnumHide("result", (int)Result.DialogueSequence)]
            public string dialogueId;
            [EnumHide("result", (int)Result.DialogueSequence)]
            public TransmissionPositions positions;
            [EnumHide("result", (int)Result.DialogueSequence)]
            public float waitBeforeTime;
            [EnumHide("result", (int)Result.DialogueSequence)]
            public bool duckAudio;

            [EnumHide("result", (int)Result.Teleport)]
            public Waypoint teleportTarget;

            [EnumHide("result", (int)Result.AddProgressFlag)]
            public string progressFlagId;


            [Header("Condition")]
            public ConditionType condition;

            [EnumHide("condition", (int)ConditionType.SpecificEventCompleted)]
            public string specificEventId;

            [EnumHide("condition", (int)ConditionType.SpecificEventNOTCompleted)]
            public string notSpecificEventId;


            [Header("Trigger")]
            public TriggerType trigger;

            [EnumHide("trigger", (int)TriggerType.AreaReached)]
            public Collider2D areaToReach;


            [EnumHide("trigger", (int)TriggerType.EnemyKilled)]
            public EnemyAI enemyToKill;


            /// <summary>
            /// Runtime state: started is set when RunSequence begins, and completed is set when it
            /// ends or by MarkSequenceComplete.
            /// </summary>
            [HideInInspector]
            public bool started;
            [HideInInspector]
            public bool completed;

            /// <summary>
            /// Works as a latch. Once IsTriggered or TriggerSequence sets it true, later checks
            /// skip the trigger test.
            /// </summary>
            private bool triggered;
            public bool Triggered { get { return triggered; } set { triggered = value; } }
        }
        protected SpacemarineDialogueHandler dialogueHandler;

        /// <summary>
        /// True while one RunSequence is carrying out its result. Other started sequences wait
        /// until it clears.
        /// </summary>
        bool eventRunning;
        protected virtual void Awake()
        {
            instance = this;
        }
        protected virtual void Start()
        {
            dialogueHandler = SpacemarineDialogueHandler.Instance;
        }
        protected virtual void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            CheckTriggers();
        }
        
        protected void Save()
        {
            // Scene state is captured first so that the save that follows includes it.
            SceneStateManager.instance.SaveSceneState();
            SaveManager.Save();
        }

        /// <summary>
        /// The base version returns true. Subclasses can override it.
        /// </summary>
        public virtual bool OnPlayerDeath()
        {
            return true;
        }

        public void TriggerSequence(string id)
        {
            // An unknown id makes Find return null, and the next line then throws.
            Sequence seq = sequences.Find(x => x.id == id);
            seq.Triggered = true;
        }

        /// <summary>
        /// Marking a sequence complete this way means CheckTriggers never runs its result. It also
        /// satisfies any conditions that depend on it. Unknown ids are ignored.
        /// </summary>
        public void MarkSequenceComplete(string id)
        {
            Sequence seq = sequences.Find(x => x.id == id);

            if (seq != null)
            {
                seq.completed = true;
            }
        }

        public List<Sequence> GetCompletedSequences()
        {
            // The local list hides the field, which is why the loop reads this.sequences.
            List<Sequence> sequences = new List<Sequence>();
            foreach (Sequence seq in this.sequences)
            {
                if (seq.completed)
                {
                    sequences.Add(seq);
                }
            }

            return sequences;
        }

        public bool SequenceIsCompleted(string id)
        {
            List<Sequence> sequences = GetCompletedSequences();
            return sequences.Find(x => x.id == id) != null;
        }

        /// <summary>
        /// Includes sequences that have started but are still waiting for eventRunning to clear.
        /// </summary>
        public List<Sequence> GetCurrentlyPlayingSequences()
        {
            List<Sequence> sequences = new List<Sequence>();
            foreach (Sequence seq in this.sequences)
            {
                if (seq.started && !seq.completed)
                {
                    sequences.Add(seq);
                }
            }
            return sequences;
        }

        public virtual bool HasInteractionForAlly(AllyInteractable ally)
        {
            return false;
        }

        public virtual void DoAllyInteraction(AllyInteractable ally)
        {

        }

        

        /// <summary>
        /// Because &amp;&amp; short-circuits, IsTriggered runs before ConditionMet. A trigger can
        /// therefore latch even while its condition fails, and the sequence starts on a later frame
        /// once the condition holds. Several sequences can start in the same frame and then queue
        /// on eventRunning.
        /// </summary>
        private void CheckTriggers()
        {
            foreach (Sequence seq in sequences)
            {
                if (!seq.started && !seq.completed && IsTriggered(seq) && ConditionMet(seq))
                {
                    StartCoroutine(RunSequence(seq));
                }
            }
        }

        /// <summary>
        /// Missing ids resolve in opposite ways: SpecificEventCompleted with an unknown id is never
        /// met, while SpecificEventNOTCompleted with an unknown id is always met.
        /// PreviousEventCompleted on the first list entry is never met. ConditionType.None falls
        /// through to true.
        /// </summary>
        bool ConditionMet(Sequence seq)
        {
            switch (seq.condition)
            {
                case ConditionType.SpecificEventCompleted:
                    {
                        Sequence requiredSequence = sequences.Find(x => x.id == seq.specificEventId);
                        if (requiredSequence == null)
                        {
                            return false;
                        }
                        return requiredSequence.completed;
                    }
                case ConditionType.SpecificEventNOTCompleted:
                    {
                        Sequence requiredSequence = sequences.Find(x => x.id == seq.notSpecificEventId);
                        if (requiredSequence == null)
                        {
                            return true;
                        }
                        return !requiredSequence.completed;
                    }
                case ConditionType.PreviousEventCompleted:
                    {
                        int index = sequences.IndexOf(seq);
                        if (index > 0)
                        {
                            return sequences[index - 1].completed;
                        }
                        return false;
                    }
                default:
                    return true;
            }
        }

        /// <summary>
        /// Retrieve triggered state for the sequence based on its trigger type
        /// </summary>
        bool IsTriggered(Sequence seq)
        {
            if (seq.Triggered)
            {
                return true;
            }

            bool triggered = false;
            switch (seq.trigger)
            {
                // OnStart sequences trigger on the first unpaused frame.
                case TriggerType.OnStart:
                    triggered = true;
                    break;

                case TriggerType.AreaReached:
                    if (seq.areaToReach != null)
                    {
                        // A null area never triggers. A set area is tested against the player's
                        // position every frame until it contains it.
                        triggered = seq.areaToReach.OverlapPoint(Player.instance.transform.position);
                    }
                    break;

                case TriggerType.EnemyKilled:
                    // A missing or destroyed enemy reference counts as killed.
                    triggered = seq.enemyToKill == null || seq.enemyToKill.IsDead;
                    break;

            }
            // ExternallyTriggered has no case here, so it stays false until TriggerSequence sets
            // the latch.
            seq.Triggered = triggered;
            return triggered;
        }

        IEnumerator RunSequence(Sequence seq)
        {
            // Set before waiting, so CheckTriggers does not start the same sequence again while it
            // waits its turn.
            seq.started = true;

            while(eventRunning)
            {
                yield return new WaitForEndOfFrame();
            }

            eventRunning = true;

            switch (seq.result)
            {
                case Result.AlliesToWaypoint:
                    // Any earlier squad movement is cancelled first. With doNotWaitForCompletion,
                    // the sequence completes while the squad is still moving.
                    SquadManager.instance.CancelSquadMovement();
                    if (seq.doNotWaitForCompletion)
                    {
                        StartCoroutine(SquadManager.instance.MoveSquadToWaypoint(seq.waypoint, seq.leadPlayer));
                    }
                    else
                    {
                        yield return StartCoroutine(SquadManager.instance.MoveSquadToWaypoint(seq.waypoint, seq.leadPlayer));
                    }
                    break;

                case Result.CustomCoroutine:
                    if (!string.IsNullOrEmpty(seq.coroutineId))
                    {
                        // Unity's string overload starts a coroutine method with that name on this
                        // component, which lets subclasses supply their own coroutines.
                        yield return StartCoroutine(seq.coroutineId);
                    }
                    break;
                case Result.DialogueSequence:
                    if (!string.IsNullOrEmpty(seq.dialogueId))
                    {
                        // Waits for any dialogue already in progress, then the configured delay.
                        // If duckAudio is set, the loop volume is halved during the dialogue and
                        // restored to its earlier value afterwards.
                        yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
                        yield return new WaitForSeconds(seq.waitBeforeTime);
                        float previousVolume = AudioController.Instance.LoopVolume;
                        if (seq.duckAudio)
                        {
                            AudioController.Instance.SetLoopVolume(0.5f, true);
                        }
                        SpacemarineDialogueHandler.Instance.RunEventById(seq.dialogueId, seq.positions);
                        yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
                        if (seq.duckAudio)
                        {
                            AudioController.Instance.SetLoopVolume(previousVolume, true);
                        }
                        yield return new WaitForSeconds(0.5f);
                    }
                    break;
                case Result.Teleport:
                    if (seq.teleportTarget != null)
                    {
                        yield return StartCoroutine(TeleportToWaypoint(seq.teleportTarget));
                    }
                    break;

                case Result.AddProgressFlag:
                    SpacemarineData.AddFlag(seq.progressFlagId);
                    break;
            }

            // The flag is cleared before completed is set, and both happen in the same frame, so
            // the next queued sequence and any dependent condition see the change together.
            eventRunning = false;
            seq.completed = true;
        }

        /// <summary>
        /// Uses real-time waits, so it runs at any time scale, and it ends by forcing the time
        /// scale back to 1.
        /// </summary>
        IEnumerator TeleportToWaypoint(Waypoint wp)
        {
            BufferingEffect.instance.Show();
            yield return new WaitForSecondsRealtime(0.1f);
            SquadManager.instance.TeleportSquadToPoint(wp, true);
            yield return new WaitForSecondsRealtime(0.1f);
            Time.timeScale = 1;
            BufferingEffect.instance.Hide();
        }

        protected AllyAI GetSquadmember(string id)
        {
            // Matches the squad member by its Humanoid speakerId. Returns null when none matches.
            AllyAI squadmember = SquadManager.instance.Allies.Find(x => x.GetComponent<Humanoid>().speakerId == id);
            return squadmember;
        }
        protected IEnumerator MoveSquadmemberTo(AllyAI squadmember, Vector2 position)
        {
            if(squadmember == null)
            {
                // A null squad member makes the coroutine end at once rather than wait forever.
                yield break;
            }
            squadmember.MoveToPoint(position, false);
            yield return new WaitUntil(() => squadmember.DestinationReached);
        }
    }
}
