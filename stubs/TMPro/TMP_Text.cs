// Stand-in for TMPro.TMP_Text: the base of the TextMesh Pro components; keeps its text, font,
// size, style and rich-text switch (colour and enabled come from Graphic and Behaviour).
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public bool richText { get; set; } = true;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>Takes up a new font; nothing is cached here, so there is nothing to refresh.</summary>
        public void UpdateFontAsset()
        {
        }
    }
}
