/*
 * A radio variant of the flashback dialogue: it builds bubbles without a side pointer and destroys
 * the current bubble whenever its message ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FlashbackSpacemarine
{
    public class SpacemarineRadioDialogue : FlashbackDialogue
    {
        protected override DialogueBubble InstantiateBubble()
        {
            DialogueBubble bubble = base.InstantiateBubble();
            bubble.ShowSidePointer(false);
            return bubble;
        }

        public override void OnMessageEnded()
        {
            base.OnMessageEnded();
            Destroy(currentBubble.gameObject);
        }
    }
}
