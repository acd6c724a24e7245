using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Drives the chromatic aberration of the camera effect on this object: its strength eases toward
/// baseAberration, and swells and shrinks around it at originalFrequency waves a second (none at
/// 0, where it reaches the level and stays).
/// </summary>
[RequireComponent(typeof(VignetteAndChromaticAberration))]
public class LerpChromaticAbberation : MonoBehaviour
{
    private const float SNAP_DISTANCE = 0.01f;

    public float baseAberration;

    public float originalFrequency;

    [SerializeField]
    private float speed = 2f;

    /// <summary>
    /// How far the wave swings the strength, as a fraction of it.
    /// </summary>
    [SerializeField]
    private float waveAmount = 0.5f;

    private float currentAberration;
    private float wavePhase;

    /// <summary>
    /// The level the strength eases toward.
    /// </summary>
    public float Abberation
    {
        set { baseAberration = value; }
    }

    private void Awake()
    {
        currentAberration = baseAberration;
    }

    private void Update()
    {
        currentAberration = Mathf.Abs(baseAberration - currentAberration) < SNAP_DISTANCE ? baseAberration : Mathf.Lerp(currentAberration, baseAberration, speed * Time.deltaTime);
        wavePhase = Mathf.Repeat(wavePhase + originalFrequency * Time.deltaTime, 1f);

        float wave = Mathf.Sin(wavePhase * 2f * Mathf.PI) * waveAmount;
        GetComponent<VignetteAndChromaticAberration>().chromaticAberration = currentAberration * (1f + wave);
    }
}
