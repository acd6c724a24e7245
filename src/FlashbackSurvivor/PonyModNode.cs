/*
 * When this node becomes occupied and the save's PonyMod check is false, plays a one-off scripted
 * sequence. The music switches to a hum and the screen glitches, and then a mod window scrolls an
 * asset-loading log. The screen glitches again and the wasteland loop returns. A progress flag is
 * recorded and a secret achievement unlocks. The coroutine runs on the node itself, so the
 * player's StopAllCoroutines in PlayerMapMovement does not interrupt it.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using System.Collections.Generic;
    using SaveLoad;
    using UnityEngine;

    public class PonyModNode : MapNode
    {
        public override void OnBecomeOccupied()
        {
            base.OnBecomeOccupied();
            // The base occupancy handling always runs first; only the sequence is gated.
            if (!GameData.SurvivorData.PonyMod) { this.StartCoroutine(this.DoModSequence()); }
        }

        private IEnumerator DoModSequence()
        {
            // OnBecomeOccupied fires when the walk toward this node begins, so this one-second
            // delay lets the effects start roughly as the figure arrives, depending on walk speed.
            yield return new WaitForSeconds(1.0f);

            AudioController.Instance.SetLoop("broken_hum");
            MapCameraController.instance.Effects.GlitchScreen(2.0f);
            // Only the progress label is localized, once up front and reused; file names and the
            // load lines stay literal.
            string localizedUnpackingAssets = Localization.LocalizeText("Unpacking assets", false);
            MapSequences seq = MapNodeManager.instance.mapSequences;

            // Shown in list order; the 27-line block below is appended twice, giving 54 lines.
            List<string> logMessages = new List<string>();
            logMessages.Add("Loading mod assets for 'FRIENDLY.mod'");
            logMessages.Add("Scanning 'FRIENDLY.mod' for assets");
            logMessages.Add(localizedUnpackingAssets + " 0%");
            logMessages.Add(localizedUnpackingAssets + " 1%");
            logMessages.Add(localizedUnpackingAssets + " 4%");
            logMessages.Add("wee.mp3");
            logMessages.Add(localizedUnpackingAssets + " 6%");
            logMessages.Add(localizedUnpackingAssets + " 10%");
            logMessages.Add(localizedUnpackingAssets + " 25%");
            logMessages.Add(localizedUnpackingAssets + " 31%");
            logMessages.Add("flower1.png");
            logMessages.Add("flower2.png");
            logMessages.Add("flower3.png");
            logMessages.Add("flower4.png");
            logMessages.Add(localizedUnpackingAssets + " 49%");
            logMessages.Add(localizedUnpackingAssets + " 60%");
            logMessages.Add(localizedUnpackingAssets + " 64%");
            logMessages.Add(localizedUnpackingAssets + " 65%");
            logMessages.Add("confetti.particles");
            logMessages.Add(localizedUnpackingAssets + " 66.4%");
            logMessages.Add(localizedUnpackingAssets + " 66.5%");
            logMessages.Add("color.palette");
            logMessages.Add(localizedUnpackingAssets + " 66.6%");
            logMessages.Add("happy1.png");
            logMessages.Add(localizedUnpackingAssets + " 79%");
            logMessages.Add(localizedUnpackingAssets + " 100%");
            logMessages.Add("Loaded mod assets for 'FRIENDLY.mod'");

            // Repeat the above lines
            logMessages.Add("Loading mod assets for 'FRIENDLY.mod'");
            logMessages.Add("Scanning 'FRIENDLY.mod' for assets");
            logMessages.Add(localizedUnpackingAssets + " 0%");
            logMessages.Add(localizedUnpackingAssets + " 1%");
            logMessages.Add(localizedUnpackingAssets + " 4%");
            logMessages.Add("wee.mp3");
            logMessages.Add(localizedUnpackingAssets + " 6%");
            logMessages.Add(localizedUnpackingAssets + " 10%");
            logMessages.Add(localizedUnpackingAssets + " 25%");
            logMessages.Add(localizedUnpackingAssets + " 31%");
            logMessages.Add("flower1.png");
            logMessages.Add("flower2.png");
            logMessages.Add("flower3.png");
            logMessages.Add("flower4.png");
            logMessages.Add(localizedUnpackingAssets + " 49%");
            logMessages.Add(localizedUnpackingAssets + " 60%");
            logMessages.Add(localizedUnpackingAssets + " 64%");
            logMessages.Add(localizedUnpackingAssets + " 65%");
            logMessages.Add("confetti.particles");
            logMessages.Add(localizedUnpackingAssets + " 66.4%");
            logMessages.Add(localizedUnpackingAssets + " 66.5%");
            logMessages.Add("color.palette");
            logMessages.Add(localizedUnpackingAssets + " 66.6%");
            logMessages.Add("happy1.png");
            logMessages.Add(localizedUnpackingAssets + " 79%");
            logMessages.Add(localizedUnpackingAssets + " 100%");
            logMessages.Add("Loaded mod assets for 'FRIENDLY.mod'");

            // The closing effects wait until the mod window sequence has finished.
            yield return this.StartCoroutine(seq.ModWindowSequence(logMessages));

            AudioController.Instance.PlaySound("glitch");
            MapCameraController.instance.Effects.GlitchScreen(0.6f);
            // Replaces the hum loop set at the start with the wasteland loop.
            AudioController.Instance.SetLoop("wasteland");
            // Recorded only after the whole window sequence has played.
            GameData.SurvivorData.progressFlags.Add("PonyMod");

            AchievementManager.Unlock(Achievement.ACH_SURVIVOR_SECRET);
        }
    }
}
