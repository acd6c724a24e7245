// Stand-in for EZCameraShake.CameraShaker (EZ Camera Shake): the game only imports the namespace, so the component is empty.
using UnityEngine;

namespace EZCameraShake
{
    /// <summary>
    /// The camera-shake component; it carries the namespace the game imports.
    /// </summary>
    public class CameraShaker : MonoBehaviour
    {
    }
}
