/*
 * Adds a one-time door opening to a voice-over interactable. A click plays the base voice line,
 * then schedules the open animation after animationDelay and can start a music loop that fades in
 * from silence.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class DoorInteractable : VoiceOverInteractable
    {
        [Header("Door")]
        [SerializeField]
        private Animation openAnimation;
        [SerializeField]
        private float animationDelay;
        [SerializeField]
        private string fadeInAudioTrackId;

        private bool open;

        public override void OnCursorSelectStart()
        {
            base.OnCursorSelectStart();
            Open();
        }

        private void Open()
        {
            if (!open)
            {
                CustomCoroutine.WaitThenExecute(animationDelay, PlayAnimation);
                // open is set at once, so clicks during the delay do not schedule the animation or
                // the music again.
                open = true;

                if (!string.IsNullOrEmpty(fadeInAudioTrackId))
                {
                    AudioController.Instance.SetLoop(fadeInAudioTrackId);
                    AudioController.Instance.SetLoopVolume(0f, false);
                    AudioController.Instance.FadeInLoop(0.1f, 0.25f);
                }
            }
        }

        private void PlayAnimation()
        {
            openAnimation.Play();
        }
    }
}
