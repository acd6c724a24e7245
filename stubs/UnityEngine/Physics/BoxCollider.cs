// Stand-in for UnityEngine.BoxCollider: a box of a given size around a local centre.
namespace UnityEngine
{
    /// <summary>A box collider; its corners go through the transform and are boxed in world space.</summary>
    public class BoxCollider : Collider
    {
        /// <summary>The box's centre in local space.</summary>
        public Vector3 center { get; set; }

        /// <summary>The box's size in local space.</summary>
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 half = size * 0.5f;
                Transform t = transform;
                Bounds result = new Bounds(t.TransformPoint(center - half), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    Vector3 local = new Vector3(
                        (corner & 1) != 0 ? half.x : -half.x,
                        (corner & 2) != 0 ? half.y : -half.y,
                        (corner & 4) != 0 ? half.z : -half.z);
                    result.Encapsulate(t.TransformPoint(center + local));
                }
                return result;
            }
        }
    }
}
