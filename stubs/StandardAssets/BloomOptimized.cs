// Stand-in for UnityStandardAssets.ImageEffects.BloomOptimized (Unity Standard Assets): keeps its settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Bloom camera effect; keeps the threshold and intensity set on it (nothing is drawn).
    /// </summary>
    public class BloomOptimized : MonoBehaviour
    {
        public float threshold = 0.25f;
        public float intensity = 0.75f;
    }
}
