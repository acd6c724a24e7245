/*
 * A text element that can be rebuilt on canvas update, exposing its shared material and instance
 * ID.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public interface ITextElement
    {
        Material sharedMaterial { get; }

        // Methods
        void Rebuild(CanvasUpdate update);

        int GetInstanceID();
    }
}
