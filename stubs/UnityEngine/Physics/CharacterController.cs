// Stand-in for UnityEngine.CharacterController (an upright capsule taken as a box, moved by Move and stopped by solid colliders) and UnityEngine.CollisionFlags.
namespace UnityEngine
{
    /// <summary>
    /// Move slides the character axis by axis (x, z, then y), stopping each axis at the first
    /// non-trigger 3D collider it would enter, and reports which sides were blocked.
    /// </summary>
    public class CharacterController : Collider
    {
        private const float ContactSlack = 0.0001f;
        private float fallSpeed;

        /// <summary>The capsule's centre in local space.</summary>
        public Vector3 center { get; set; }

        /// <summary>The capsule's height.</summary>
        public float height { get; set; } = 2f;

        /// <summary>The capsule's radius.</summary>
        public float radius { get; set; } = 0.5f;

        /// <summary>Whether the last move was stopped from below.</summary>
        public bool isGrounded { get; private set; }

        /// <summary>The last move's displacement over the frame time.</summary>
        public Vector3 velocity { get; private set; }

        /// <summary>Upright box of the capsule, scaled but not turned (as Unity's capsule stays upright).</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
                float halfHeight = Mathf.Max(height * Mathf.Abs(scale.y) * 0.5f, r);
                return new Bounds(transform.position + Vector3.Scale(center, scale), new Vector3(r * 2f, halfHeight * 2f, r * 2f));
            }
        }

        /// <summary>Moves by the motion as far as solid colliders allow; returns the blocked sides.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            CollisionFlags flags = CollisionFlags.None;
            Bounds box = bounds;
            Vector3 moved = Vector3.zero;
            System.Collections.Generic.List<Bounds> solids = new System.Collections.Generic.List<Bounds>();
            foreach (Collider other in PhysicsWorld.LiveColliders3D())
            {
                if (!other.isTrigger && !ReferenceEquals(other.gameObject, gameObject))
                {
                    solids.Add(other.bounds);
                }
            }
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float wanted = motion[axis];
                if (wanted == 0f)
                {
                    continue;
                }
                float allowed = Sweep(box, solids, axis, wanted);
                if (allowed != wanted)
                {
                    flags |= axis == 1 ? (wanted < 0f ? CollisionFlags.Below : CollisionFlags.Above) : CollisionFlags.Sides;
                }
                Vector3 step = Vector3.zero;
                step[axis] = allowed;
                box.center += step;
                moved += step;
            }
            if (moved != Vector3.zero)
            {
                transform.position += moved;
            }
            float dt = Time.deltaTime;
            velocity = dt > 0f ? moved / dt : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        /// <summary>Moves at the speed across the ground, with gravity pulling down; returns isGrounded.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            fallSpeed = isGrounded ? 0f : fallSpeed;
            fallSpeed += Physics.gravity.y * dt;
            Move(new Vector3(speed.x * dt, fallSpeed * dt, speed.z * dt));
            return isGrounded;
        }

        /// <summary>How far the box may go along the axis before entering a solid it is not already in.</summary>
        private static float Sweep(Bounds box, System.Collections.Generic.List<Bounds> solids, int axis, float wanted)
        {
            float allowed = wanted;
            Vector3 min = box.min;
            Vector3 max = box.max;
            foreach (Bounds solid in solids)
            {
                Vector3 sMin = solid.min;
                Vector3 sMax = solid.max;
                bool across = true;
                for (int other = 0; other < 3; other++)
                {
                    if (other != axis && !(min[other] < sMax[other] && sMin[other] < max[other]))
                    {
                        across = false;
                    }
                }
                if (!across)
                {
                    continue;
                }
                if (wanted > 0f && sMin[axis] >= max[axis] - ContactSlack)
                {
                    allowed = Mathf.Min(allowed, Mathf.Max(0f, sMin[axis] - max[axis]));
                }
                else if (wanted < 0f && sMax[axis] <= min[axis] + ContactSlack)
                {
                    allowed = Mathf.Max(allowed, Mathf.Min(0f, sMax[axis] - min[axis]));
                }
            }
            return allowed;
        }
    }

    /// <summary>Sides of a CharacterController that a move was stopped on.</summary>
    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }
}
