// Stand-in for OLDTVScreen (an "old TV" camera filter asset, global namespace): keeps its effect strengths.
using UnityEngine;

/// <summary>
/// Old-TV screen filter on a camera; keeps the strengths set on it (nothing is drawn).
/// </summary>
public class OLDTVScreen : MonoBehaviour
{
    public float noiseMagnetude;
    public float staticMagnetude;
    public float chromaticAberrationMagnetude;
    public float screenSaturation = 1f;
}
