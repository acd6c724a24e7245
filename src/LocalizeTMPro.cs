/*
 * Translates a TextMesh Pro component's text in Awake. The English source is captured once, from
 * localizationKey when it is set, otherwise from the component's text. Localize always translates
 * that stored source, so calling it again never translates already translated text. Call
 * SetEnglishText first whenever the English text changes.
 */
using UnityEngine;
using TMPro;

public class LocalizeTMPro : MonoBehaviour
{
    [SerializeField]
    private bool allCaps;
    [SerializeField]
    private bool removePeriods;
    [SerializeField]
    private string localizationKey;

    private string englishText;
    private TextMeshPro tmp;
    private TextMeshProUGUI tmpGUI;

    private void Awake()
    {
        tmp = GetComponent<TextMeshPro>();
        tmpGUI = GetComponent<TextMeshProUGUI>();
        SetEnglishText();
        Localize();
    }

    public void SetEnglishText()
    {
        if (tmp != null)
        {
            englishText = tmp.text;
        }
        else
        {
            englishText = tmpGUI.text;
        }

        if (!string.IsNullOrEmpty(localizationKey))
        {
            englishText = localizationKey;
        }
    }

    public void Localize()
    {
        if (!string.IsNullOrEmpty(englishText))
        {
            if (tmp != null)
            {
                tmp.SetText(GetLocalizedText(englishText));
            }
            else
            {
                tmpGUI.SetText(GetLocalizedText(englishText));
            }
        }
    }

    /// <summary>
    /// Caps are applied before periods are removed. For example, with both options set, "K.O.!" in
    /// English becomes "KO!".
    /// </summary>
    protected string GetLocalizedText(string englishText)
    {
        string localized = Localization.LocalizeText(englishText);
        if (allCaps)
        {
            localized = localized.ToUpper();
        }

        if (removePeriods)
        {
            localized = localized.Replace(".", string.Empty);
        }

        return localized;
    }
}
