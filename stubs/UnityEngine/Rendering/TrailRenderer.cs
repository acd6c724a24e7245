// Stand-in for UnityEngine.TrailRenderer: a renderer with a trail lifetime. No trail points are
// recorded, so Clear has nothing to remove.
namespace UnityEngine
{
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;

        /// <summary>Removes the trail's points; none are kept here.</summary>
        public void Clear()
        {
        }
    }
}
