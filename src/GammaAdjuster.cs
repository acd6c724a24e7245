using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Applies the gamma option through a full-screen overlay image that outlives scene loads: above
/// the default gamma of 0 the screen is washed with white, below it darkened with black.
/// </summary>
[RequireComponent(typeof(Image))]
public class GammaAdjuster : MonoBehaviour
{
    public static GammaAdjuster instance;

    /// <summary>
    /// The overlay's opacity at a gamma of 1 or -1.
    /// </summary>
    private const float MAX_OVERLAY_ALPHA = 0.5f;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void RefreshGammaLevel()
    {
        float gamma = GameOptions.options.gamma - GameOptions.DEFAULT_GAMMA;
        Color tint = gamma > 0f ? Color.white : Color.black;
        tint.a = Mathf.Clamp01(Mathf.Abs(gamma)) * MAX_OVERLAY_ALPHA;
        GetComponent<Image>().color = tint;
    }
}
