/*
 * Queues its voice log with priority, once, when clicked. InteractColor turns black after it has
 * played or while the manager's current VO id contains this id, so hovering no longer highlights
 * it, and a click in that state queues nothing.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class VoiceOverInteractable : Outlined3DInteractable
    {
        [Header("Voice Log")]
        [SerializeField]
        private string voiceLogId;

        private bool hasPlayed;

        protected override Color InteractColor
        {
            get
            {
                if (hasPlayed || VoiceLogIdAlreadyPlaying())
                {
                    return Color.black;
                }
                return base.InteractColor;
            }
        }

        public override void OnCursorSelectStart()
        {
            base.OnCursorSelectStart();
            if (!hasPlayed && !VoiceLogIdAlreadyPlaying())
            {
                VoiceLogManager.instance.QueueVO(voiceLogId, true);
                hasPlayed = true;
                SetColor(Color.black);
            }
        }

        private bool VoiceLogIdAlreadyPlaying()
        {
            return VoiceLogManager.instance.CurrentVOID.Contains(voiceLogId);
        }
    }
}
