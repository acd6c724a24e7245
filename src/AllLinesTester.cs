/*
 * Cycles the current language through the enum values 1 to 9. For each one, it pushes every row's
 * English text through the LocalizeTMPro on the same object, one row at a time, so each
 * translation is rendered in turn.
 */
using UnityEngine;
using System.Collections;

public class AllLinesTester : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        StartCoroutine(TestAllLines());
    }

    private IEnumerator TestAllLines()
    {
        yield return new WaitForSeconds(0.5f);
        for (int i = 1; i < 10; ++i)
        {
            Localization.CurrentLanguage = (Language) i;
            foreach (Localization.TranslatedText translation in Localization.Translations)
            {
                GetComponent<TMPro.TextMeshPro>().text = translation.translation[Language.English];
                // The frame wait lets the English text appear on the component before
                // SetEnglishText recaptures it as the lookup source.
                yield return new WaitForEndOfFrame();
                GetComponent<LocalizeTMPro>().SetEnglishText();
                GetComponent<LocalizeTMPro>().Localize();
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
