// Stand-in for UnityEngine.Rigidbody2D: a body moved by its velocity each fixed step (no collision solver).
namespace UnityEngine
{
    /// <summary>
    /// Each fixed step a dynamic body gains gravity (Physics2D.gravity * gravityScale, only when
    /// gravityScale is not 0) and its queued forces, is damped by drag, then moves its transform by velocity and turns
    /// it by angularVelocity. A kinematic body only moves by its velocity. A sleeping body stays put.
    /// </summary>
    public class Rigidbody2D : Component
    {
        static Rigidbody2D()
        {
            PhysicsWorld.EnsureStarted();
        }

        private Vector2 linearVelocity;
        private Vector2 pendingForce;
        private bool sleeping;

        /// <summary>Linear velocity in world units a second; setting it wakes the body.</summary>
        public Vector2 velocity
        {
            get { return linearVelocity; }
            set
            {
                linearVelocity = value;
                sleeping = false;
            }
        }

        /// <summary>Turning speed in degrees a second (positive is counter-clockwise).</summary>
        public float angularVelocity { get; set; }

        /// <summary>A kinematic body ignores gravity and forces but still moves by its velocity.</summary>
        public bool isKinematic { get; set; }

        /// <summary>Linear drag: each step velocity is scaled by 1 / (1 + dt * drag), as Box2D damps it.</summary>
        public float drag { get; set; }

        /// <summary>Multiplier of Physics2D.gravity; Unity's default is 1.</summary>
        public float gravityScale { get; set; } = 1f;

        /// <summary>Mass that forces are divided by.</summary>
        public float mass { get; set; } = 1f;

        /// <summary>Frozen axes; a frozen axis keeps no velocity.</summary>
        public RigidbodyConstraints2D constraints { get; set; }

        /// <summary>Kept only; there is no rendering between steps.</summary>
        public RigidbodyInterpolation2D interpolation { get; set; }

        /// <summary>Whether rotation is frozen (the FreezeRotation bit of constraints).</summary>
        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set
            {
                constraints = value
                    ? constraints | RigidbodyConstraints2D.FreezeRotation
                    : constraints & ~RigidbodyConstraints2D.FreezeRotation;
            }
        }

        /// <summary>Stops simulating the body until WakeUp, a new velocity or a force.</summary>
        public void Sleep()
        {
            sleeping = true;
        }

        /// <summary>Simulates the body again.</summary>
        public void WakeUp()
        {
            sleeping = false;
        }

        /// <summary>
        /// Pushes a dynamic body: an impulse changes velocity at once by force / mass; a force is
        /// applied over the next fixed step (force / mass * fixedDeltaTime).
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic)
            {
                return;
            }
            sleeping = false;
            if (mode == ForceMode2D.Impulse)
            {
                linearVelocity += force / SafeMass;
            }
            else
            {
                pendingForce += force;
            }
        }

        private float SafeMass
        {
            get { return mass > 0f ? mass : 1f; }
        }

        /// <summary>Advances the body by one fixed step of dt seconds.</summary>
        internal void Step(float dt)
        {
            if (sleeping)
            {
                pendingForce = Vector2.zero;
                return;
            }
            if (!isKinematic)
            {
                if (gravityScale != 0f)
                {
                    linearVelocity += Physics2D.gravity * (gravityScale * dt);
                }
                linearVelocity += pendingForce / SafeMass * dt;
                linearVelocity *= 1f / (1f + dt * drag);
            }
            pendingForce = Vector2.zero;

            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            {
                linearVelocity.x = 0f;
            }
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
            {
                linearVelocity.y = 0f;
            }
            if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0)
            {
                angularVelocity = 0f;
            }

            Vector2 move = linearVelocity * dt;
            if (move.x != 0f || move.y != 0f)
            {
                transform.position += new Vector3(move.x, move.y, 0f);
            }
            float turn = angularVelocity * dt;
            if (turn != 0f)
            {
                transform.rotation = Quaternion.AngleAxis(turn, Vector3.forward) * transform.rotation;
            }
        }
    }
}
