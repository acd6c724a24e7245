// Stand-in for UnityEngine.Collider2D: a 2D shape on a GameObject, read by the Physics2D queries and trigger checks.
namespace UnityEngine
{
    /// <summary>
    /// A 2D collider. A bare Collider2D (as added for a RequireComponent) is a point at its offset;
    /// the shaped subclasses give it a size. Shapes are handled as their world bounds.
    /// </summary>
    public class Collider2D : Behaviour
    {
        static Collider2D()
        {
            PhysicsWorld.EnsureStarted();
        }

        /// <summary>A trigger sends trigger messages instead of blocking.</summary>
        public bool isTrigger { get; set; }

        /// <summary>The shape's centre in the object's local space.</summary>
        public Vector2 offset { get; set; }

        /// <summary>World-space box around the shape: its local corners through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 half = LocalSize * 0.5f;
                Transform t = transform;
                Vector3 first = t.TransformPoint(new Vector3(offset.x - half.x, offset.y - half.y, 0f));
                Bounds result = new Bounds(first, Vector3.zero);
                result.Encapsulate(t.TransformPoint(new Vector3(offset.x + half.x, offset.y - half.y, 0f)));
                result.Encapsulate(t.TransformPoint(new Vector3(offset.x - half.x, offset.y + half.y, 0f)));
                result.Encapsulate(t.TransformPoint(new Vector3(offset.x + half.x, offset.y + half.y, 0f)));
                return result;
            }
        }

        /// <summary>The shape's size in local space before scaling; zero for a bare collider.</summary>
        internal virtual Vector2 LocalSize
        {
            get { return Vector2.zero; }
        }

        /// <summary>Whether the point lies in the collider; false while it is disabled or inactive.</summary>
        public bool OverlapPoint(Vector2 point)
        {
            return IsLive && PhysicsWorld.Contains2D(bounds, point);
        }

        /// <summary>Whether the collider overlaps or touches a live collider on one of the layers.</summary>
        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            if (!IsLive)
            {
                return false;
            }
            Bounds own = bounds;
            foreach (Collider2D other in PhysicsWorld.LiveColliders2D())
            {
                if (other != this && (layerMask & (1 << other.gameObject.layer)) != 0
                    && PhysicsWorld.CanInteract2D(this, other) && PhysicsWorld.Overlaps2D(own, other.bounds))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Enabled, on an active object, not destroyed.</summary>
        internal bool IsLive
        {
            get { return !destroyed && gameObject != null && enabled && gameObject.activeInHierarchy; }
        }

        /// <summary>The Rigidbody2D on this object or its nearest parent, or null.</summary>
        internal Rigidbody2D AttachedBody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }
    }
}
