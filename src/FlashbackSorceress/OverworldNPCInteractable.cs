/*
 * A dialogue interactable for NPCs that picks the actor id its OverworldDialogue speaks as, then
 * hands the player's and the NPC's speakers to DialogueHandler. Start records the authored id and
 * applies the last set progress-flag modifier. Each interaction resets to that flag-modified id
 * and may replace it with a sidequest-specific one. On selection, it hands off to an
 * OverworldPartyEvent, runs the dialogue once before an enemy encounter, or just starts the
 * dialogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FlashbackSorceress
{
    public class OverworldNPCInteractable : InteractableObject
    {
        [SerializeField] protected DialogueSpeaker npcSpeaker; // this reference does not need to be saved/loaded

        // progress modifiers
        [SerializeField] bool triggerPartyEvent;
        [SerializeField] bool triggerEncounter;
        [SerializeField] List<string> progressModifiers; // these get added to the end of the base actor id to determine the right one
        
        /// <summary>
        /// A match occurs when the sidequest's state intVal equals sidequestProgress. The id then
        /// becomes originalActorId + sidequestId + progress; for example, base "X", quest "Q" and 2
        /// give "XQ2".
        /// </summary>
        [System.Serializable]
        class SidequestModifier
        {
            public string sidequestId = string.Empty;
            public int sidequestProgress = -1;
        }
        [SerializeField] List<SidequestModifier> sidequestModifiers;

        bool encounterTriggered;
        string originalActorId;
        string flagModifiedActorId;

        /// <summary>
        /// npcSpeaker must be an OverworldDialogue. flagModifiedActorId is read after the flag
        /// pass, so the sidequest checks can restart from it.
        /// </summary>
        void Start() 
        {
            var overworldDialogue = npcSpeaker as OverworldDialogue;
            originalActorId = overworldDialogue.GetActorId();
            ApplyProgressFlagModifier();
            flagModifiedActorId = overworldDialogue.GetActorId();
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.Dialogue;
        }

        public override void OnCursorSelectEnd()
        {
            if (triggerPartyEvent)
            {
                GetComponent<OverworldPartyEvent>().TriggerEvent();
            }
            else if (triggerEncounter)
            {
                if (!encounterTriggered)
                {
                    StartCoroutine(DialogueThenEncounter());
                }
            }
            else
            {
                StartEvent();
            }
        }

        /// <summary>
        /// encounterTriggered is set first, so selecting again during the dialogue starts nothing.
        /// The coroutine then waits for the dialogue to end before disabling the BoxCollider2D and
        /// starting the encounter.
        /// </summary>
        IEnumerator DialogueThenEncounter()
        {
            encounterTriggered = true;
            StartEvent();
            yield return new WaitUntil(()=>!DialogueHandler.instance.interactionOccurring);
            GetComponent<BoxCollider2D>().enabled = false;
            GetComponent<OverworldEnemyEncounter>().StartEncounter();
        }

        void StartEvent()
        {
            ApplySideQuestModifier();
            AmendActorID();

            DialogueHandler.instance.CheckForInteraction(new List<DialogueSpeaker>() 
            {
                OverworldPlayerController.instance.GetComponentInChildren<DialogueSpeaker>(), 
                npcSpeaker
            });
        }

        /// <summary>
        /// A hook for subclasses that runs after the sidequest id is chosen and before the dialogue
        /// starts.
        /// </summary>
        protected virtual void AmendActorID() {}

        void ApplyProgressFlagModifier()
        {
            var overworldDialogue = npcSpeaker as OverworldDialogue;
            // Each match overwrites the id, always building on originalActorId, so suffixes don't
            // stack and the last matching entry wins.
            foreach(string modifier in progressModifiers) 
            {
                if (GameData.SorceressData.HasFlag(modifier))
                {
                    overworldDialogue.SetActorId(originalActorId + modifier);
                }
            }
        }

        void ApplySideQuestModifier()
        {
            if (sidequestModifiers != null && sidequestModifiers.Count > 0)
            {
                var overworldDialogue = npcSpeaker as OverworldDialogue;
                overworldDialogue.SetActorId(flagModifiedActorId);
                // Same rule: the last matching entry wins, starting from the flag-modified id.
                foreach(var modifier in sidequestModifiers) 
                {
                    if (GameData.GetSideQuestState(modifier.sidequestId).intVal == modifier.sidequestProgress)
                    {
                        overworldDialogue.SetActorId(originalActorId + modifier.sidequestId + modifier.sidequestProgress);
                    }
                }
            }
        }
    }
}
