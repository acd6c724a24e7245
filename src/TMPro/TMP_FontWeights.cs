/*
 * Pairs a regular font asset with an italic one; being Serializable lets Unity store the pair in
 * serialized data.
 */
using System;


namespace TMPro
{
    /// <summary>
    /// Structure containing the font weights used for Normal and Italic styles.
    /// </summary>
    [Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }
}
