// Stand-in for UnityEngine.BoxCollider2D: a box of a given size around the collider's offset.
namespace UnityEngine
{
    /// <summary>A rectangle collider; size is in local space, scaled and turned by the transform.</summary>
    public class BoxCollider2D : Collider2D
    {
        /// <summary>Width and height of the box before scaling.</summary>
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 LocalSize
        {
            get { return size; }
        }
    }
}
