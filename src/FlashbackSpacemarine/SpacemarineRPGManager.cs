using FlashbackSorceress;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Runs the pixel-form RPG scene: tracks whether the hero is in pixel form, turns every gate
    /// to match, carries health back from the RPG hero and plays the pixel tracks.
    /// </summary>
    public class SpacemarineRPGManager : MonoBehaviour
    {
        public static SpacemarineRPGManager instance;

        /// <summary>
        /// False when the scene has no manager.
        /// </summary>
        public static bool IsPixelMode
        {
            get { return instance != null && instance.pixelMode; }
        }

        private bool pixelMode;

        private void Awake()
        {
            instance = this;
        }

        public void SetPixelMode(bool pixelMode)
        {
            this.pixelMode = pixelMode;

            foreach (PixelGateVolume gate in FindObjectsOfType<PixelGateVolume>())
            {
                gate.SetPixelMode(pixelMode);
            }
        }

        /// <summary>
        /// Gives the full-size hero the RPG hero's share of health and restarts its hit, shot
        /// and movement timers, as if it had just arrived.
        /// </summary>
        public void MatchStatsToRPGAndReset()
        {
            UnitInfo rpgUnit = GameData.SpacemarineData.RPGUnitInfo;
            Player player = Player.instance;

            player.Hittable.SetHealth(player.Hittable.MaxHealth * rpgUnit.NormalizedHealth);
            player.Hittable.UpdateLastHitTime();
            player.UpdateLastShotTime();
            player.IsMoving = false;
        }

        public void PauseAudio()
        {
            AudioController.Instance.PauseLoop();
        }

        public void SetAudioTrack(string bgmId)
        {
            AudioController.Instance.CrossFadeLoopIfNotPlaying(bgmId);
        }
    }
}
