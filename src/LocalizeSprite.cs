/*
 * Meant for a sprite whose lettering is also laid out as separate TextMeshPro objects. In
 * non-English languages it swaps to noTextSprite and shows those texts instead. It leaves
 * everything as it is when every text translates to itself, which is always the case in English as
 * long as each text has a LocalizeTMPro.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Localizes a sprite that is entirely made up of text by swapping the spritesheet/
/// </summary>
public class LocalizeSprite : MonoBehaviour {
    [SerializeField]
    private Sprite noTextSprite;
    [SerializeField]
    private List<TextMeshPro> nonEnglishText;

    private void Start()
    {
        if(!TranslationIsTheSameAsEnglish())
        {
            // Hides non-english text and swaps to sprite that has no text if translation is different than english
            foreach(TextMeshPro tmp in nonEnglishText)
            {
                if (tmp != null)
                {
                    tmp.gameObject.SetActive(Localization.CurrentLanguage != Language.English);
                }
            }

            if (Localization.CurrentLanguage != Language.English)
            {
                GetComponent<SpriteRenderer>().sprite = noTextSprite;
            }
        }
    }

    // Determines whether or not all translations are the same as in English so sprite may remain unchanged
    private bool TranslationIsTheSameAsEnglish()
    {
        // An empty list counts as different, so non-English languages still get the sprite swap.
        if (nonEnglishText == null || nonEnglishText.Count == 0)
        {
            return false;
        }

        foreach(TextMeshPro tmp in nonEnglishText)
        {
            // Every text needs a LocalizeTMPro; a text without one counts as a difference.
            LocalizeTMPro localizeTMPro = tmp != null ? tmp.GetComponent<LocalizeTMPro>() : null;
            if (tmp == null || localizeTMPro == null)
            {
                return false;
            }

            if (Localization.LocalizeText(tmp.text) != tmp.text)
            {
                return false;
            }
        }

        return true;
    }
}
