/*
 * Sphinx boss event. On Start it triggers the party event only while its saved record is active,
 * so a beaten sphinx does not return. Before the party dialogue it runs the sphinx's own dialogue,
 * shows a spotted bubble and pauses the music; after it, it starts the encounter and holds the
 * coroutine open for 100 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class SphinxBossEvent : OverworldPartyEvent
    {
        [SerializeField] private OverworldEnemyEncounter encounter;
        [SerializeField] private Animation spottedBubble;
        [SerializeField] private OverworldDialogue sphinxDialogue;
        /// <summary>
        /// Public static id that PowerOrbInteractable uses to find this boss's record; an inactive
        /// record means the sphinx was defeated.
        /// </summary>
        public static int SPHINX_SAVE_ID = 594128;
        private void Start()
        {
            // Requires an OverworldSavedObject on the same object whose record already exists.
            var state = GetComponent<OverworldSavedObject>().GetState();
            if (state.active)
            {
                TriggerEvent();
            }
        }

        protected override IEnumerator PreDialogue()
        {
            yield return new WaitForSeconds(0.5f);
            DialogueHandler.instance.RunEventById("FlashbackSphinxOverworld1", new List<DialogueSpeaker> {sphinxDialogue});
            // Polls every frame until the sphinx dialogue has finished.
            while(DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }
            
            yield return new WaitForSeconds(0.25f);
            spottedBubble.Play();
            AudioController.Instance.PlaySound("select");
            // The loop is paused before its cutoff is changed, both just before the final
            // one-second wait.
            AudioController.Instance.PauseLoop();
            AudioController.Instance.SetLoopCutoff(float.MaxValue);

            yield return new WaitForSeconds(1f);
        }

        protected override IEnumerator PostDialogue()
        {
            EncounterManager.instance.StartEncounter(encounter.encounter, encounter);
            yield return new WaitForSeconds(100f);
        }
    }
}
