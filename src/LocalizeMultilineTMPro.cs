/*
 * Like LocalizeCompoundTMPro, but every line, the last one included, ends with a newline.
 */
using UnityEngine;

public class LocalizeMultilineTMPro : LocalizeCompoundTMPro {
    protected override string EndLineString
    {
        get {
            return "\n";
        }
    }
}
