// Stand-in for TMPro.TextMeshPro: 3D text drawn by the object's MeshRenderer; its sorting layer
// and order are that renderer's.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        private MeshRenderer TextRenderer
        {
            get { return GetComponent<MeshRenderer>(); }
        }

        public int sortingOrder
        {
            get { return TextRenderer.sortingOrder; }
            set { TextRenderer.sortingOrder = value; }
        }

        public int sortingLayerID
        {
            get { return TextRenderer.sortingLayerID; }
            set { TextRenderer.sortingLayerID = value; }
        }
    }
}
