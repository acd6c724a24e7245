/*
 * Runs a one-time cutscene in which a trapped companion is freed and joins the party. Start puts
 * the companion's animator into its "trapped" state. Either a cursor selection or OnColliderHit
 * starts TrappedSequence and disables this component. The coroutine runs two dialogue events,
 * waiting each time for DialogueHandler to clear interactionOccurring. It fades to black, moves
 * both characters to marker positions, fades back in, and walks the companion left past the player
 * marker before hiding it. It ends by announcing the join, adding the companion to the party data
 * and saving this object as disabled.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSorceress
{
    public class LegTrappedEvent : InteractableObject
    {
        [SerializeField] private OverworldDialogue spacemarine;

        [SerializeField] private Transform playerMarker;
        [SerializeField] private Transform standingSpacemarineMarker;

        [SerializeField] private GameObject messageCollider;

        private void Start()
        {
            if (spacemarine != null)
            {
                spacemarine.GetComponentInChildren<Animator>().SetBool("trapped", true);
            }
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.Dialogue;
        }

        private void OnColliderHit()
        {
            StartCoroutine(TrappedSequence());
            enabled = false;
        }

        public override void OnCursorSelectEnd()
        {
            StartCoroutine(TrappedSequence());
            enabled = false;
        }

        private IEnumerator TrappedSequence()
        {
            messageCollider.SetActive(false);

            yield return new WaitForSeconds(0.5f);

            // One list, with the companion first and the player's speaker second, is reused for
            // both dialogue events.
            var speakers = new System.Collections.Generic.List<DialogueSpeaker>
            {
                spacemarine,
                OverworldPlayerController.instance.GetComponentInChildren<DialogueSpeaker>()
            };
            DialogueHandler.instance.RunEventById("FlashbackLegTrapped", speakers);
            // Polls once per frame, so the sequence stays suspended for as long as the dialogue
            // handler reports an interaction.
            while (DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }

            // Movement is locked after the first dialogue ends and is only restored near the end
            // of the sequence, after the join message.
            OverworldPlayerController.instance.movementEnabled = false;

            OverworldCameraController.instance.Effects.FadeOut(Color.black, 0.75f);

            // The one-second wait outlasts the 0.75 fade, so the characters are repositioned while
            // the screen is black.
            yield return new WaitForSeconds(1.0f);

            //move both chandrelle and spacemarine to new scene spots
            OverworldPlayerController.instance
                .GetComponent<OverworldMovement>()
                .SetPosition(playerMarker.position);
            OverworldPlayerController.instance
                .GetComponent<OverworldMovement>()
                .Move(new Vector2(0.01f, 0));

            // The companion's movement component is looked up on a parent, while its animator is
            // looked up on a child.
            spacemarine.GetComponentInParent<OverworldMovement>().SetPosition(standingSpacemarineMarker.position);
            spacemarine.GetComponentInChildren<Animator>().SetBool("trapped", false);

            OverworldCameraController.instance.Effects.FadeIn(Color.black, 0.75f, false);

            yield return new WaitForSeconds(1.5f);

            spacemarine.headOffset = new Vector2(1.0f, 1.5f);

            DialogueHandler.instance.RunEventById("FlashbackLegTrapped2", speakers);
            while (DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }
            //get spacemarine and move him
            OverworldPlayerController.instance.movementEnabled = false;
            yield return new WaitForSeconds(0.5f);

            OverworldMovement mover = spacemarine.GetComponentInParent<OverworldMovement>();
            // Steps the companion left once per frame until its x is at or left of the player
            // marker's x. If it already starts there, the loop is skipped and it is hidden at
            // once.
            while(mover.transform.position.x > playerMarker.position.x)
            {
                mover.Move(new Vector2(-1, 0));
                yield return new WaitForEndOfFrame();
            }

            mover.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.5f);

            BattleTextDisplayer.instance.ShowMessage(Localization.LocalizeText("Lazarus has joined the party![w:0.4]"), false);
            AudioController.Instance.PlaySound("success");

            yield return new WaitForSeconds(1.0f);

            OverworldPlayerController.instance.movementEnabled = true;

            // Party data changes only after the visuals finish, and the overworld item display is
            // refreshed right after the party change.
            GameData.SorceressData.AddSpacemarineToParty();
            ItemUseManager.instance.UpdateItemsOverworld();

            // Needs an OverworldSavedObject on this same GameObject to record that the event has
            // been used.
            this.GetComponent<OverworldSavedObject>().SaveDisabled();

            yield return new WaitForSeconds(0.5f);
        }
    }
}
