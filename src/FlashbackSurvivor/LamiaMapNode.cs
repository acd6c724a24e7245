/*
 * Plays one of three Lamia dialogues, chosen by the Vallamir side-quest stage, a second after the
 * player occupies this node. Once the stage reaches 2, the hammer object is hidden. Leaving the
 * node interrupts the dialogue and cancels the sequence.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using UnityEngine;

    public class LamiaMapNode : MapNode
    {
        [SerializeField]
        private DialogueSpeaker lamiaSpeaker = default;

        [SerializeField]
        private GameObject hammer = default;

        protected override void Start()
        {
            base.Start();

            SetHammerEnabled();
        }

        public override void OnBecomeOccupied()
        {
            base.OnBecomeOccupied();

            StartCoroutine(DialogueSequence());
        }

        public override void OnBecomeUnoccupied()
        {
            base.OnBecomeUnoccupied();

            DialogueHandler.instance.Interrupt();
            StopAllCoroutines();
        }

        private void SetHammerEnabled()
        {
            // This only ever hides the hammer and never shows it again, so a stage of 2 or more
            // keeps it hidden from Start onward.
            if (hammer != null && GameData.GetSideQuestState("Vallamir").intVal >= 2)
            {
                hammer.SetActive(false);
            }
        }

        private IEnumerator DialogueSequence()
        {
            yield return new WaitForSeconds(1f);

            if (GameData.GetSideQuestState("Vallamir").intVal >= 2)
            {
                DialogueHandler.instance.RunEventById("FlashbackMapLamia3", lamiaSpeaker);
            }
            else if (GameData.GetSideQuestState("Vallamir").intVal == 1)
            {
                DialogueHandler.instance.RunEventById("FlashbackMapLamia2", lamiaSpeaker);
                // Stage 1 plays the handover dialogue and raises the stage to 2, so the next visit
                // plays FlashbackMapLamia3.
                GameData.GetSideQuestState("Vallamir").intVal = 2;
            }
            else
            {
                DialogueHandler.instance.RunEventById("FlashbackMapLamia1", lamiaSpeaker);
            }

            // The sequence waits until the dialogue ends, so the hammer is hidden after the
            // conversation rather than during it.
            yield return new WaitWhile(() => DialogueHandler.instance.interactionOccurring);

            // Comparing the hammer's state before and after limits the coin sound to the visit on
            // which it disappears.
            var hammerWasEnabled = hammer.activeSelf;
            SetHammerEnabled();

            if (!hammer.activeSelf && hammerWasEnabled)
            {
                AudioController.Instance.PlaySound("Pickup_Coin");
            }
        }
    }
}
