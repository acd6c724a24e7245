// Stand-in for UnityEngine.AudioSource: keeps its settings; Play/Pause/UnPause/Stop set isPlaying,
// and while playing `time` moves on with unscaled time (times pitch) until the clip's end, where a
// looping source wraps and any other stops. Disabling the source stops it, as in Unity. No sound is made.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour, IClockDriven
    {
        private bool playing;
        private bool paused;
        private float playTime;
        private List<AudioClip> oneShots = new List<AudioClip>();

        public AudioSource()
        {
            ComponentClock.Add(this);
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>True from Play until Stop or the clip's end, except while paused or disabled.</summary>
        public bool isPlaying
        {
            get { return playing && !paused && isActiveAndEnabled; }
        }

        /// <summary>The playback position in seconds, within the clip.</summary>
        public float time
        {
            get { return playTime; }
            set { playTime = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f); }
        }

        /// <summary>The clips started with PlayOneShot, in order.</summary>
        internal IList<AudioClip> PlayedOneShots
        {
            get { return oneShots.AsReadOnly(); }
        }

        /// <summary>Plays the clip: resumes a paused source, restarts a playing one, else starts at `time`.</summary>
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            if (playing && !paused)
            {
                playTime = 0f;
            }
            playing = true;
            paused = false;
        }

        /// <summary>Stops and rewinds to the start.</summary>
        public void Stop()
        {
            playing = false;
            paused = false;
            playTime = 0f;
        }

        public void Pause()
        {
            if (playing)
            {
                paused = true;
            }
        }

        public void UnPause()
        {
            paused = false;
        }

        /// <summary>Plays a clip over the source's own clip; the clip is recorded.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                oneShots.Add(clip);
            }
        }

        void IClockDriven.Advance()
        {
            if (!playing)
            {
                return;
            }
            if (!isActiveAndEnabled || clip == null)
            {
                Stop();
                return;
            }
            if (paused || AudioListener.pause)
            {
                return;
            }
            playTime += Time.unscaledDeltaTime * Mathf.Abs(pitch);
            float length = clip.length;
            if (playTime >= length)
            {
                if (loop && length > 0f)
                {
                    playTime %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
}
