// Stand-in for UnityStandardAssets.ImageEffects.ColorCorrectionCurves (Unity Standard Assets): keeps its saturation.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Color-correction camera effect; keeps the saturation set on it (nothing is drawn).
    /// </summary>
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public float saturation = 1f;
    }
}
