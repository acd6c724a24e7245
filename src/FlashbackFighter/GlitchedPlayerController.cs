/*
 * Swaps the player's normal body for a glitching one, plays a sound, and makes the dialogue
 * component look up the face and mouth again on the newly active body.
 */
using UnityEngine;

namespace FlashbackFighter
{
    public class GlitchedPlayerController : PlayerFighterController
    {
        [Header("Glitched")]
        // Default body and Glitchy body
        [SerializeField]
        private GameObject defaultBody;
        [SerializeField]
        private GameObject glitchingBody;

        public void GlitchOut()
        {
            AudioController.Instance.PlaySound("glitch");
            defaultBody.SetActive(false);
            glitchingBody.SetActive(true);
            // Run after the swap so the lookup finds the glitching body's face, not the hidden
            // one.
            base.GetComponent<FlashbackDialogue>().ReFindFaceAndMouth();
        }
    }
}
