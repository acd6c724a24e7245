/*
 * Highlights an object's outline while the cursor hovers it by setting the target colour of its
 * LerpColor components: InteractColor on enter and black on exit. Hover changes need the main
 * outline to be assigned, but SetColor also updates otherOutlines when it is not.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    public class Outlined3DInteractable : Interactable3D
    {
        [Header("Outline")]
        [SerializeField]
        private LerpColor outlineColor;
        [SerializeField]
        private List<LerpColor> otherOutlines = new List<LerpColor>();

        protected virtual Color InteractColor => TextColorUtil.GOLD_COLOR;

        public override void OnCursorEnter()
        {
            if (outlineColor != null)
            {
                SetColor(InteractColor);
            }
        }

        public override void OnCursorExit(bool wasDragOff)
        {
            if (outlineColor != null)
            {
                SetColor(Color.black);
            }
        }

        protected void SetColor(Color c)
        {
            if (outlineColor != null)
            {
                outlineColor.intendedColor = c;
            }
            foreach (var otherOutline in otherOutlines)
            {
                otherOutline.intendedColor = c;
            }
        }
    }
}
