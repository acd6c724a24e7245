// Stand-in for DigitalRuby.RainMaker.RainScript2D (RainMaker): a 2D rain effect that keeps its settings.
using UnityEngine;

namespace DigitalRuby.RainMaker
{
    /// <summary>
    /// 2D rain and wind; keeps the rain intensity and wind volume set on it (nothing is drawn or heard).
    /// </summary>
    public class RainScript2D : MonoBehaviour
    {
        /// <summary>
        /// Rain strength, 0 (none) to 1 (heavy).
        /// </summary>
        public float RainIntensity;

        /// <summary>
        /// Scales the wind sound's volume.
        /// </summary>
        public float WindSoundVolumeModifier = 0.5f;
    }
}
