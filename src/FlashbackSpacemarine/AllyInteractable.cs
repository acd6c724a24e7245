/*
 * Lets the player talk to an ally. The cursor shows the dialogue icon only while the sequencer has
 * an interaction queued for this ally and no dialogue interaction is already running. Clicking
 * starts that interaction whenever one is queued.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class AllyInteractable : SpacemarineInteractable
    {
        public Humanoid Humanoid { get { return GetComponent<Humanoid>(); } }

		public override CursorType GetInteractionType()
		{
            if (SpacemarineDialogueHandler.Instance
                && !SpacemarineDialogueHandler.Instance.interactionOccurring
                && SpacemarineSequencer.instance != null)
            {
                if (SpacemarineSequencer.instance.HasInteractionForAlly(this))
                {
                    return CursorType.Dialogue;
                }
            }

            return CursorType.Default;
        }

        public override bool BlockShooting()
		{
            // Shooting stays blocked whenever no sequencer exists. Otherwise it is blocked only
            // while this ally has a pending interaction.
            return SpacemarineSequencer.instance == null || SpacemarineSequencer.instance.HasInteractionForAlly(this);
        }

		public override void OnCursorSelectStart()
		{
            if (SpacemarineSequencer.instance.HasInteractionForAlly(this))
            {
                SpacemarineSequencer.instance.DoAllyInteraction(this);
            }
		}
	}
}
