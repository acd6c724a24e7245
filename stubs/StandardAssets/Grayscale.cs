// Stand-in for UnityStandardAssets.ImageEffects.Grayscale (Unity Standard Assets): a camera effect switched on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Grayscale camera effect; only its enabled state matters here (nothing is drawn).
    /// </summary>
    public class Grayscale : MonoBehaviour
    {
    }
}
