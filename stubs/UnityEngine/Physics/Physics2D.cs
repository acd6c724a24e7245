// Stand-in for UnityEngine.Physics2D: casts answered from the live 2D colliders' world bounds, gravity and ignored pairs.
namespace UnityEngine
{
    /// <summary>
    /// 2D physics queries. Colliders are taken as their world bounds (a circle or box cast as the
    /// bounds grown by its half size); a cast that starts inside a collider hits it at distance 0.
    /// Trigger colliders are hit too (Unity's default).
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Acceleration given to dynamic bodies, scaled by their gravityScale.</summary>
        public static Vector2 gravity
        {
            get { return PhysicsWorld.Gravity2D; }
            set { PhysicsWorld.Gravity2D = value; }
        }

        /// <summary>The nearest collider on the layers hit by a ray; depths are not used.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return PhysicsWorld.Cast2D(origin, Vector2.zero, direction, distance, layerMask);
        }

        /// <summary>The nearest collider on the layers hit by a circle swept along the direction.</summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            float r = Mathf.Max(0f, radius);
            return PhysicsWorld.Cast2D(origin, new Vector2(r, r), direction, distance, layerMask);
        }

        /// <summary>
        /// Every collider on the layers met by a box swept along the direction, nearest first;
        /// the box is taken unturned (angle is not used).
        /// </summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Vector2 half = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f;
            return PhysicsWorld.CastAll2D(origin, half, direction, distance, layerMask).ToArray();
        }

        /// <summary>Makes the two colliders pass through (and not trigger) each other, or undoes it.</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null))
            {
                throw new System.ArgumentNullException(ReferenceEquals(collider1, null) ? nameof(collider1) : nameof(collider2));
            }
            PhysicsWorld.SetIgnored2D(collider1, collider2, ignore);
        }
    }
}
