// Stand-in for UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration (Unity Standard Assets): keeps its strengths.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Vignette and color-fringe camera effect; keeps the strengths set on it (nothing is drawn).
    /// </summary>
    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
        public float chromaticAberration = 0.2f;
    }
}
