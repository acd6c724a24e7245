using UnityEngine;

namespace FlashbackFighter
{
    /// <summary>
    /// Granny's speech in the cooking scene. Once the tutorial starts her bubbles move by the
    /// tutorial offset, clear of the pies she tosses.
    /// </summary>
    public class CookingGrannyDialogue : FlashbackDialogue
    {
        [Header("Cooking Granny")]
        [SerializeField] private Vector2 tutorialBubbleOffset = new Vector2(0f, 2f);

        public void StartTutorialDialogue()
        {
            bubbleOffset = tutorialBubbleOffset;
        }
    }
}
