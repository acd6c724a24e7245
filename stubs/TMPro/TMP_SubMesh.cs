// Stand-ins for TMPro.TMP_SubMesh and TMP_SubMeshUI: the extra meshes TextMesh Pro makes for
// fallback fonts and sprites (3D and UI).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SubMesh : MonoBehaviour
    {
    }

    public class TMP_SubMeshUI : MaskableGraphic
    {
    }
}
