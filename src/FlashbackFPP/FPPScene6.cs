using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// The shotgun scene: the weapon is put away while a computer screen is in use, the bomb sound
    /// loops once the bomb puzzle is solved, and a death silences the scene before it reloads.
    /// </summary>
    public class FPPScene6 : FPPScene
    {
        [SerializeField]
        private string bombSoundId = "FPP_Bomb_Beep";

        private AudioSource bombSound;

        public override void OnScreenStarted(ComputerScreen screen)
        {
            base.OnScreenStarted(screen);
            if (FpsController.instance != null)
            {
                FpsController.instance.SetWeaponActive(false);
            }
        }

        public override void OnScreenCompleted(ComputerScreen screen)
        {
            base.OnScreenCompleted(screen);
            if (FpsController.instance != null)
            {
                FpsController.instance.SetWeaponActive(true);
            }
        }

        public void StartBombSound()
        {
            bombSound = AudioController.Instance.PlaySound(bombSoundId);
            if (bombSound != null)
            {
                bombSound.loop = true;
                bombSound.outputAudioMixerGroup = AudioController.Instance.GetMixerGroup("FPPAudioMixer", "Main SFX");
            }
        }

        /// <summary>
        /// Stops the bomb, the music and any voice-over; FpsController then reloads the scene.
        /// </summary>
        public void OnPlayerDied()
        {
            if (bombSound != null)
            {
                bombSound.Stop();
            }
            AudioController.Instance.StopLoop();
            if (VoiceLogManager.instance != null)
            {
                VoiceLogManager.instance.StopAllVO();
            }
        }
    }
}
