/*
 * In Awake, builds the TextMesh Pro text from a list of English lines. Each line goes through
 * GetLocalizedText, so the caps and period options apply, and is followed by EndLineString, which
 * is empty here.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizeCompoundTMPro : LocalizeTMPro {
    [SerializeField]
    private List<string> lines;
    protected virtual string EndLineString {
        get
        {
            return string.Empty;
        }
    }

    void Awake()
    {
        TMPro.TextMeshPro tmp = GetComponent<TMPro.TextMeshPro>();
        if (tmp != null)
        {
            tmp.SetText(GetText());
        } else
        {
            // Uses the UI variant only when there is no world-space TextMeshPro.
            TMPro.TextMeshProUGUI tmpGUI = GetComponent<TMPro.TextMeshProUGUI>();
            if(tmpGUI != null)
            {
                tmpGUI.SetText(GetText());
            }
        }
    }

    private string GetText()
    {
        string text = string.Empty;
        foreach (string line in lines)
        {
            text += GetLocalizedText(line) + EndLineString;
        }
        return text;
    }
}
