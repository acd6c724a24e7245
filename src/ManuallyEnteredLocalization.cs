/*
 * In Start, if the current language matches, replaces the TextMeshPro text with the whole text
 * asset and marks it dirty so it redraws.
 */
using UnityEngine;

public class ManuallyEnteredLocalization : MonoBehaviour {
    public Language language;
    public TextAsset text;

    void Start()
    {
        TMPro.TextMeshPro tmp = GetComponent<TMPro.TextMeshPro>();
        if (Localization.CurrentLanguage == language)
        {
            tmp.text = text.text;
            tmp.SetAllDirty();
        }
    }
}
