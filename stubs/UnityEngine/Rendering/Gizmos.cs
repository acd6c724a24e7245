// Stand-in for UnityEngine.Gizmos: editor drawing aids; nothing is drawn, the colour is kept.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Gizmos
    {
        static Gizmos()
        {
            Player.Resetting += () => color = Color.white;
        }

        public static Color color { get; set; } = Color.white;

        /// <summary>Draws nothing: there is no scene view.</summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
