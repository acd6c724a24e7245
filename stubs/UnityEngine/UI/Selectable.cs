// Stand-in for UnityEngine.UI.Selectable: the base of the controls; interactable, and the graphic it tints.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>The target graphic as an Image; unset, the object's own Image, as the editor sets it.</summary>
        public Image image
        {
            get { return targetGraphic != null ? targetGraphic as Image : GetComponent<Image>(); }
            set { targetGraphic = value; }
        }
    }
}
