// Stand-in for UnityEngine.Physics: 3D raycasts answered from the live 3D colliders' world bounds, and gravity.
namespace UnityEngine
{
    /// <summary>3D physics queries; colliders are taken as their world bounds.</summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Acceleration used by CharacterController.SimpleMove.</summary>
        public static Vector3 gravity
        {
            get { return PhysicsWorld.Gravity3D; }
            set { PhysicsWorld.Gravity3D = value; }
        }

        /// <summary>Casts a ray and gives the nearest collider on the layers that it enters.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return PhysicsWorld.Cast3D(origin, direction, maxDistance, layerMask, out hitInfo);
        }
    }
}
