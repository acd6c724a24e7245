// Stand-in for UnityEngine.Collider: a 3D shape on a GameObject, read by Physics.Raycast and the 3D trigger checks.
namespace UnityEngine
{
    /// <summary>
    /// A 3D collider, handled as its world bounds. A bare Collider is a point at the object's
    /// position; BoxCollider and CharacterController give it a size.
    /// </summary>
    public class Collider : Behaviour
    {
        static Collider()
        {
            PhysicsWorld.EnsureStarted();
        }

        /// <summary>A trigger sends trigger messages instead of blocking.</summary>
        public bool isTrigger { get; set; }

        /// <summary>World-space box around the shape.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        /// <summary>Enabled, on an active object, not destroyed.</summary>
        internal bool IsLive
        {
            get { return !destroyed && gameObject != null && enabled && gameObject.activeInHierarchy; }
        }
    }
}
