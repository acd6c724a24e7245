/*
 * A readable sign: clicking it makes the DialogueSpeaker on the same object speak the localized
 * sign text, and clicks are ignored while that speaker is still talking.
 */
using System;
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldSignInteractable : InteractableObject
    {
        [TextArea, SerializeField] private String signText;

        public override CursorType GetInteractionType()
        {
            return CursorType.Dialogue;
        }

        public override void OnCursorSelectEnd()
        {
            var speaker = GetComponent<DialogueSpeaker>();
            if (!speaker.isSpeaking)
            {
                // The localized text is wrapped in the speaker's bracket tags at the start and
                // end.
                speaker.SpeakMessage("[t:0.001]" + Localization.LocalizeText(signText) + "[w:1]");
            }
        }
    }
    
}
