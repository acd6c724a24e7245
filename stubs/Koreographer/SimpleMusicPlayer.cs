// Stand-in for SonicBloom.Koreo.Players.SimpleMusicPlayer (Koreographer): plays a Koreography's music time.
using UnityEngine;

namespace SonicBloom.Koreo.Players
{
    /// <summary>
    /// Plays one Koreography: while playing, each Update advances its music time by the frame's
    /// time and lets the Koreographer send the events passed. No sound is made.
    /// </summary>
    public class SimpleMusicPlayer : MonoBehaviour
    {
        private Koreography koreography;
        private int sampleTime;
        private int lastSentTime = -1;
        private bool isPlaying;

        /// <summary>
        /// True while the music time advances.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
        }

        /// <summary>
        /// Loads the Koreography into the Koreographer and sets the start time; plays if asked.
        /// </summary>
        public void LoadSong(Koreography koreo, int startSampleTime = 0, bool autoPlay = true)
        {
            if (koreography != null && koreography != koreo)
            {
                Koreographer.Instance.UnloadKoreography(koreography);
            }
            koreography = koreo;
            sampleTime = startSampleTime;
            lastSentTime = startSampleTime - 1;
            isPlaying = false;
            if (koreo != null)
            {
                Koreographer.Instance.LoadKoreography(koreo);
                isPlaying = autoPlay;
            }
        }

        public void Play()
        {
            isPlaying = koreography != null;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Stops and goes back to the start.
        /// </summary>
        public void Stop()
        {
            isPlaying = false;
            sampleTime = 0;
            lastSentTime = -1;
        }

        /// <summary>
        /// The current music time in samples.
        /// </summary>
        public int GetSampleTime()
        {
            return sampleTime;
        }

        private void Update()
        {
            if (!isPlaying || koreography == null)
            {
                return;
            }
            // Events from the last sent time (exclusive) up to the new time are sent.
            sampleTime += (int)(Time.deltaTime * koreography.SampleRate);
            Koreographer.Instance.ProcessKoreography(koreography, lastSentTime + 1, sampleTime);
            lastSentTime = sampleTime;
        }
    }
}
