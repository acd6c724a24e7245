/*
 * An NPC that can be talked to only while the hero is in pixel form; in full-size form it shows
 * the default cursor and ignores selection. It can optionally disappear after its dialogue. When
 * isWizzaro is set and CipherExists reports true, it switches to another actor id and pauses the
 * music.
 */
using FlashbackSorceress;
using System.Collections;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineNPCInteractable : OverworldNPCInteractable
    {
        [SerializeField] private bool isWizzaro;
        [SerializeField] private bool disableAfter;

        public override CursorType GetInteractionType()
        {
            if (SpacemarineRPGManager.IsPixelMode)
            {
                return base.GetInteractionType();
            }

            return CursorType.Default; //don't happen in flashback mode, e.g. final Wizzaro
        }

        public override void OnCursorSelectEnd()
        {
            if (SpacemarineRPGManager.IsPixelMode)
            {
                base.OnCursorSelectEnd();

                if (disableAfter)
                {
                    StartCoroutine(WaitThenDisable());
                }
            }
        }

        private IEnumerator WaitThenDisable()
        {
            // Waits until the dialogue handler no longer reports an interaction, so the NPC
            // vanishes only after the conversation ends.
            yield return new WaitUntil(() => { return !DialogueHandler.instance.interactionOccurring; });

            AudioController.Instance.PlaySound("rock_thump");
            var savedObj = GetComponent<OverworldSavedObject>();
            if (savedObj != null)
            {
                // Without an OverworldSavedObject the disabled state isn't saved, but the object
                // is still hidden.
                savedObj.SaveDisabled();
            }
            gameObject.SetActive(false);
        }

        protected override void AmendActorID()
        {
            if (isWizzaro && SimpleCryptoUtil.CipherExists())
            {
                var npcSpeaker = this.npcSpeaker as OverworldDialogue;
                npcSpeaker.SetActorId("WizarroRnDCipher");

                SpacemarineRPGManager.instance.PauseAudio();
            }
        }
    }
}
