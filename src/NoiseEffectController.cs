using UnityEngine;

/// <summary>
/// Turns the camera's film-grain effect on or off, following the noise option.
/// </summary>
[RequireComponent(typeof(NoiseEffect))]
public class NoiseEffectController : MonoBehaviour
{
    public static NoiseEffectController instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        SetEffectEnabled(GameOptions.options.noiseEffectEnabled);
    }

    public void SetEffectEnabled(bool effectEnabled)
    {
        GetComponent<NoiseEffect>().enabled = effectEnabled;
    }
}
