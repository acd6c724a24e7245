// Stand-in for UnityEngine.AudioLowPassFilter: keeps its cutoff frequency and resonance.
namespace UnityEngine
{
    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }
}
