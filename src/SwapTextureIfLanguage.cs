/*
 * In Awake, replaces the renderer's main texture with alternateTexture when the current language
 * equals language, or, if swapIfNot is set, when the two differ.
 */
using UnityEngine;

public class SwapTextureIfLanguage : MonoBehaviour {
    [SerializeField]
    private Language language;
    [SerializeField]
    private bool swapIfNot;
    [SerializeField]
    private Texture alternateTexture;

    void Awake()
    {
        if (swapIfNot)
        {
            if (Localization.CurrentLanguage != language)
            {
                SetAlternateTexture();
            }
        }
        else
        {
            if (Localization.CurrentLanguage == language)
            {
                SetAlternateTexture();
            }
        }
    }

    private void SetAlternateTexture()
    {
        // Renderer.material gives this renderer its own material copy, so other objects that share
        // the material keep their texture.
        GetComponent<Renderer>().material.mainTexture = alternateTexture;
    }
}
