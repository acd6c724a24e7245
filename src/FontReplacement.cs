/*
 * Asset describing one font swap: the TextMesh Pro fonts in baseFontsToReplace are to be replaced
 * by ReplacementFont, with preserveTextEffects as a flag for whoever applies it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[CreateAssetMenu(fileName = "ReplacementEntry", menuName = "Localization/ReplacementEntry", order = 1)]
public class FontReplacement : ScriptableObject {
    [SerializeField]
    private TMP_FontAsset replacementFont;
    [HeaderAttribute("OS Specific Replacements")]
    [SerializeField]
    private TMP_FontAsset osxReplacementFont;
    public List<TMP_FontAsset> baseFontsToReplace = new List<TMP_FontAsset>();
    public bool preserveTextEffects = true;

    public TMP_FontAsset ReplacementFont {
        get {
            return replacementFont;
        }
    }
}
