/*
 * Translates a legacy TextMesh in Awake and on UpdateLocalization, and does nothing while the
 * language is English. The text comes from the compound or multiLine lists when they are set.
 * Otherwise it is the component's text with the ignoreText pieces removed, and that path can
 * upper-case, shrink and wrap the result. originalText and localizedText keep the last pair so
 * ConfigureForCodeLine can resize later.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(TextMesh))]
public class LocalizeRegularTextMesh : MonoBehaviour {
    [SerializeField]
    private bool forceAllCaps;
    [SerializeField]
    private bool adjustCharacterSize;
    [SerializeField]
    private bool hideTextIfNotEnglish;
    [SerializeField]
    private bool wrapOverflowingText;
    [SerializeField]
    List<string> ignoreText;
    [SerializeField]
    List<string> multiLine;
    [SerializeField]
    List<string> compound;

    /// <summary>
    /// Factor passed to AdjustCharacterSize. For example, equal lengths give a size of 0.94.
    /// </summary>
    private const float CHARACTERSIZE_ADJUST_FACTOR = 0.94f;
    private string originalText;
    private string localizedText;
    private string sourceText;

    private void Awake()
    {
        Localization.Initialize();
        LocalizeTextMesh();
    }

    public void ConfigureForCodeLine()
    {
        // Will want to adjust character size for code lines for longer languages
        adjustCharacterSize = true;
        // Uses the pair saved by the last single-text localization, so that localization must
        // already have run.
        LocalizationUtils.AdjustCharacterSize(GetComponent<TextMesh>(), originalText, localizedText, CHARACTERSIZE_ADJUST_FACTOR);
    }

    public void UpdateLocalization()
    {
        LocalizeTextMesh();
    }

    private void LocalizeTextMesh()
    {
        if (Localization.CurrentLanguage != Language.English)
        {
            if (hideTextIfNotEnglish)
            {
                // If nothing below writes new text, the else branch then reads this empty text and
                // the mesh stays blank.
                GetComponent<TextMesh>().text = string.Empty;
            }

            // The pieces are joined with nothing between them.
            if (compound != null && compound.Count > 0)
            {
                string text = string.Empty;
                foreach (string s in compound)
                {
                    text += Localization.LocalizeText(s);
                }
                GetComponent<TextMesh>().text = text;
            }

            if (multiLine != null && multiLine.Count > 0)
            {
                // Send every piece of text that comprises a multiline text item through localization and re-add the usual newline characters
                string combinedText = string.Empty;
                foreach (string s in multiLine)
                {
                    combinedText += Localization.LocalizeText(s) + "\n";
                }
                GetComponent<TextMesh>().text = combinedText;
            }
            else if (compound == null || compound.Count == 0)
            {
                // Remove any excluded strings from the text component
                if (sourceText == null)
                {
                    sourceText = GetComponent<TextMesh>().text;
                }
                originalText = sourceText;
                // The text used here is what the component held the first time this branch ran. The
                // removed ignoreText pieces do not come back in the output.
                if (ignoreText != null)
                {
                    foreach (string toIgnore in ignoreText)
                    {
                        originalText = originalText.Replace(toIgnore, string.Empty);
                    }
                }

                if (!string.IsNullOrEmpty(originalText))
                {
                    localizedText = Localization.LocalizeText(originalText);
                    if (forceAllCaps)
                    {
                        localizedText = localizedText.ToUpper();
                    }

                    // The size is worked out from the unwrapped lengths, before any line break is
                    // inserted.
                    if (adjustCharacterSize)
                    {
                        LocalizationUtils.AdjustCharacterSize(GetComponent<TextMesh>(), originalText, localizedText, CHARACTERSIZE_ADJUST_FACTOR);
                    }

                    if (wrapOverflowingText)
                    {
                        localizedText = LocalizationUtils.WrapText(originalText, localizedText);
                    }
                    GetComponent<TextMesh>().text = localizedText;
                }
            }
        }
    }
}
