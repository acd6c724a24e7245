/*
 * Runs the tarot reading scene without a game panel. Start enables one block for each collected
 * card, and the card's enum value is used as the index into cardBlocks in both directions. When a
 * card is placed, OnCardPlaced waits for any voice log to finish, clears the current dialogue and
 * records the card as read. It then runs the dialogue event named after the placed block until the
 * block leaves the slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class TarotCardPuzzleSequencer : NoGamePanelSequencer
    {
        [Header("Tarot Cards")]
        [SerializeField]
        private CodeSlot tarotSlot;

        [SerializeField]
        private DialogueSpeaker catarinaSpeaker;

        [SerializeField]
        private List<GameObject> cardBlocks;

        protected override void Start()
        {
            base.Start();
            GamePanel.instance.CanPause = false;
            // Cursor interaction stays allowed while dialogue runs.
            Cursor.instance.SetInteractionDuringDialogueAllowed(true);

            EnableBlocks();
        }

        private void EnableBlocks()
        {
            // Each card's numeric value indexes cardBlocks, so card 2 activates cardBlocks[2].
            // Values past the end of the list and null entries are skipped.
            foreach (var card in GameData.FPPData.collectedCards)
            {
                if ((int)card < cardBlocks.Count && cardBlocks[(int)card] != null)
                {
                    cardBlocks[(int)card].SetActive(true);
                }
            }
        }

        public IEnumerator OnCardPlaced()
        {
            yield return StartCoroutine(CardPlacedSequence());
        }

        private void SaveReadingAndCheckAchievement()
        {
            // IndexOf maps the slotted block back to its card, and a card is added only once. The
            // achievement unlocks when the fourth distinct card is read.
            int blockIndex = cardBlocks.IndexOf(tarotSlot.Block.gameObject);

            if (!GameData.FPPData.readCards.Contains((TarotCard)blockIndex))
            {
                GameData.FPPData.readCards.Add((TarotCard)blockIndex);

                if (GameData.FPPData.readCards.Count > 3)
                {
                    AchievementManager.Unlock(Achievement.ACH_FPP_SECRET);
                }
            }
        }

        private IEnumerator CardPlacedSequence()
        {
            // When a voice log is playing, the speaker says one line, waits for the log to end,
            // then says another line before the reading continues.
            if (VoiceLogManager.instance.IsPlaying)
            {
                catarinaSpeaker.SpeakMessage("I'll let him finish...");
                yield return new WaitUntil(() => !catarinaSpeaker.isSpeaking);
                yield return new WaitUntil(() => !VoiceLogManager.instance.IsPlaying);
                yield return new WaitForSeconds(0.5f);
                catarinaSpeaker.SpeakMessage("Ahem.");

                yield return new WaitUntil(() => !catarinaSpeaker.isSpeaking);
            }

            DialogueHandler.instance.Interrupt();
            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);
            yield return new WaitForSeconds(0.25f);

            // The slot is checked again because the block may have been removed during the waits
            // above.
            if (tarotSlot.Block != null)
            {
                SaveReadingAndCheckAchievement();

                // The event id is the block name without "Tarot_", so a block named Tarot_Moon
                // runs FlashbackFPPTarotMoon.
                var blockId = tarotSlot.Block.name.Replace("Tarot_", string.Empty);
                DialogueHandler.instance.RunEventById("FlashbackFPPTarot" + blockId, new List<DialogueSpeaker>() { catarinaSpeaker });
                // The reading dialogue is interrupted as soon as the block leaves the slot.
                yield return new WaitUntil(() => tarotSlot.Block == null);

                DialogueHandler.instance.Interrupt();
            }
        }
    }
}
