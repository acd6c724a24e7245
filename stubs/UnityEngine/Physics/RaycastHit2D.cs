// Stand-in for UnityEngine.RaycastHit2D: what a 2D ray or shape cast hit; an empty hit converts to false.
namespace UnityEngine
{
    /// <summary>The result of a 2D cast; collider is null when nothing was hit.</summary>
    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;
        private float m_Fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
        }

        /// <summary>The collider hit.</summary>
        public Collider2D collider
        {
            get { return m_Collider; }
        }

        /// <summary>The hit collider's transform, or null.</summary>
        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        /// <summary>World point where the cast met the collider's surface.</summary>
        public Vector2 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        /// <summary>Surface normal at the hit point.</summary>
        public Vector2 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        /// <summary>Distance travelled along the cast before the hit.</summary>
        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        /// <summary>Distance as a fraction of the cast's length (0 for an endless cast).</summary>
        public float fraction
        {
            get { return m_Fraction; }
            set { m_Fraction = value; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }
}
