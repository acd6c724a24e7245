// Stand-in for NoiseEffect (the legacy Standard Assets "Noise" image effect, global namespace as its caller names it unimported): keeps its grain range.
using UnityEngine;

/// <summary>
/// Film-grain camera effect; keeps the grain intensity range set on it (nothing is drawn).
/// </summary>
public class NoiseEffect : MonoBehaviour
{
    public float grainIntensityMin = 0.1f;
    public float grainIntensityMax = 0.2f;
}
