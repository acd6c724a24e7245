// Stand-in for UnityEngine.AudioReverbZone: a reverb area, kept with its inner and outer radius.
namespace UnityEngine
{
    public sealed class AudioReverbZone : Behaviour
    {
        public float minDistance { get; set; } = 10f;
        public float maxDistance { get; set; } = 15f;
    }
}
