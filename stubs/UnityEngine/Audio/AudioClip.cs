// Stand-in for UnityEngine.AudioClip: a named sound with a sample count and rate. A blank
// placeholder clip lasts one second (44100 samples at 44100 Hz), so sources playing it do end.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip()
        {
            samples = 44100;
            frequency = 44100;
            channels = 1;
        }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }

        /// <summary>Seconds: samples divided by frequency.</summary>
        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }
    }
}
