// Stand-in for UnityEngine.RaycastHit: what a 3D ray hit.
namespace UnityEngine
{
    /// <summary>The result of Physics.Raycast.</summary>
    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        /// <summary>The collider hit.</summary>
        public Collider collider
        {
            get { return m_Collider; }
        }

        /// <summary>The hit collider's transform, or null.</summary>
        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        /// <summary>World point where the ray met the collider's surface.</summary>
        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        /// <summary>Surface normal at the hit point.</summary>
        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        /// <summary>Distance from the ray's origin to the hit point.</summary>
        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }
    }
}
