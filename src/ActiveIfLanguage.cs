/*
 * Shows or hides its object once, in Awake. It is active when the current language equals
 * language, or, if activeIfNot is set, when the two differ.
 */
using UnityEngine;

public class ActiveIfLanguage : MonoBehaviour {
    [SerializeField]
    private Language language;
    [SerializeField]
    private bool activeIfNot;

    private void Awake()
    {
        if (activeIfNot)
        {
            gameObject.SetActive(Localization.CurrentLanguage != language);
        }
        else
        {
            gameObject.SetActive(Localization.CurrentLanguage == language);
        }
    }
}
