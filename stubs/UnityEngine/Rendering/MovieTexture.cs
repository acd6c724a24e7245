// Stand-in for UnityEngine.MovieTexture (gone from modern Unity, still used by the game): a movie
// that plays for its duration (1 s for a blank placeholder) and then stops, unless it loops.
namespace UnityEngine
{
    public class MovieTexture : Texture, IClockDriven
    {
        private float playTime;

        public MovieTexture()
        {
            ComponentClock.Add(this);
        }

        public float duration { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        /// <summary>Stops and rewinds.</summary>
        public void Stop()
        {
            isPlaying = false;
            playTime = 0f;
        }

        void IClockDriven.Advance()
        {
            if (!isPlaying)
            {
                return;
            }
            playTime += Time.unscaledDeltaTime;
            if (playTime >= duration)
            {
                if (loop && duration > 0f)
                {
                    playTime %= duration;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
