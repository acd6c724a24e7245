// Stand-in for PolyNav2D (PolyNav 2D, global namespace): the navigation map agents path on.
using UnityEngine;

/// <summary>
/// The navigation map of a scene. Agents here move straight to their goal, so the map holds no
/// obstacles; it is the object agents are bound to.
/// </summary>
public class PolyNav2D : MonoBehaviour
{
}
