// Stand-in for UnityEngine.Video.VideoPlayer: plays its clip in unscaled time; at the clip's end it
// sends loopPointReached and then wraps (when looping) or stops. Without a clip nothing plays.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour, IClockDriven
    {
        private bool playing;
        private bool paused;
        private double playTime;
        private bool awakeDone;

        public VideoPlayer()
        {
            ComponentClock.Add(this);
        }

        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Sent each time playback reaches the clip's end.</summary>
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        /// <summary>Starts playing on the first frame it is active and enabled, as Unity's default.</summary>
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;

        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return playing && paused; } }

        /// <summary>The playback position in seconds.</summary>
        public double time
        {
            get { return playTime; }
            set { playTime = clip != null ? System.Math.Max(0.0, System.Math.Min(value, clip.length)) : 0.0; }
        }

        /// <summary>The frame shown: time times the clip's frame rate.</summary>
        public long frame
        {
            get { return clip != null ? (long)(playTime * clip.frameRate) : -1; }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            playing = true;
            paused = false;
        }

        public void Pause()
        {
            if (playing)
            {
                paused = true;
            }
        }

        /// <summary>Stops and rewinds.</summary>
        public void Stop()
        {
            playing = false;
            paused = false;
            playTime = 0.0;
        }

        void IClockDriven.Advance()
        {
            if (!awakeDone && isActiveAndEnabled)
            {
                awakeDone = true;
                if (playOnAwake)
                {
                    Play();
                }
                return;
            }
            if (!playing)
            {
                return;
            }
            if (!isActiveAndEnabled || clip == null)
            {
                Stop();
                return;
            }
            if (paused)
            {
                return;
            }
            playTime += Time.unscaledDeltaTime * playbackSpeed;
            if (playTime >= clip.length)
            {
                if (isLooping && clip.length > 0.0)
                {
                    playTime %= clip.length;
                }
                else
                {
                    Stop();
                }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
