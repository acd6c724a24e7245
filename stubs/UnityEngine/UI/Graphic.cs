// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: a UI element with a colour and a material.
// Nothing is drawn, so marking it dirty has nothing to rebuild.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }

        /// <summary>Asks for the layout and mesh to be rebuilt; there is nothing to rebuild here.</summary>
        public virtual void SetAllDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
