// Stand-in for Prime31.CharacterController2D (Prime31's 2D character controller, in the game's copy with an onPlatformLand event).
using System;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// Moves its transform by the asked delta, first sideways then up or down, stopping against
    /// the solid (enabled, non-trigger) 2D colliders of other objects on platformMask, found by
    /// box casts of its BoxCollider2D (shrunk by skinWidth on each side). Reports what it touched
    /// in collisionState, raises onControllerCollidedEvent per blocking hit, onPlatformLand when
    /// it lands, and forwards trigger messages to the trigger events.
    /// </summary>
    public class CharacterController2D : MonoBehaviour
    {
        /// <summary>
        /// What the last move touched.
        /// </summary>
        public class CharacterCollisionState2D
        {
            public bool right;
            public bool left;
            public bool above;
            public bool below;
            public bool becameGroundedThisFrame;
            public bool wasGroundedLastFrame;

            public bool hasCollision()
            {
                return below || right || left || above;
            }

            public void reset()
            {
                right = left = above = below = becameGroundedThisFrame = false;
            }

            public override string ToString()
            {
                return string.Format("[CharacterCollisionState2D] r: {0}, l: {1}, a: {2}, b: {3}, wasGroundedLastFrame: {4}, becameGroundedThisFrame: {5}",
                    right, left, above, below, wasGroundedLastFrame, becameGroundedThisFrame);
            }
        }

        public event Action<RaycastHit2D> onControllerCollidedEvent;
        public event Action<Collider2D> onTriggerEnterEvent;
        public event Action<Collider2D> onTriggerStayEvent;
        public event Action<Collider2D> onTriggerExitEvent;

        /// <summary>
        /// Raised by the move that lands the controller on something below it.
        /// </summary>
        public event Action onPlatformLand;

        [SerializeField] private float _skinWidth = 0.02f;

        /// <summary>
        /// Layers whose colliders stop the controller.
        /// </summary>
        public LayerMask platformMask = 0;

        [NonSerialized] public BoxCollider2D boxCollider;
        [NonSerialized] public CharacterCollisionState2D collisionState = new CharacterCollisionState2D();
        [NonSerialized] public Vector3 velocity;

        /// <summary>
        /// The gap kept between the collider and what it stands against.
        /// </summary>
        public float skinWidth
        {
            get { return _skinWidth; }
            set { _skinWidth = value; }
        }

        /// <summary>
        /// True when the last move was stopped from below.
        /// </summary>
        public bool isGrounded
        {
            get { return collisionState.below; }
        }

        private void Awake()
        {
            boxCollider = GetComponent<BoxCollider2D>();
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            if (onTriggerEnterEvent != null)
            {
                onTriggerEnterEvent(col);
            }
        }

        private void OnTriggerStay2D(Collider2D col)
        {
            if (onTriggerStayEvent != null)
            {
                onTriggerStayEvent(col);
            }
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (onTriggerExitEvent != null)
            {
                onTriggerExitEvent(col);
            }
        }

        /// <summary>
        /// Moves by deltaMovement as far as the colliders on platformMask allow, updates
        /// collisionState and sets velocity to the movement made over the frame time.
        /// </summary>
        public void move(Vector3 deltaMovement)
        {
            collisionState.wasGroundedLastFrame = collisionState.below;
            collisionState.reset();

            if (boxCollider == null)
            {
                boxCollider = GetComponent<BoxCollider2D>();
            }

            if (boxCollider != null && boxCollider.enabled)
            {
                Bounds bounds = boxCollider.bounds;
                Vector2 center = bounds.center;
                Vector2 size = new Vector2(
                    Mathf.Max(0f, bounds.size.x - 2f * _skinWidth),
                    Mathf.Max(0f, bounds.size.y - 2f * _skinWidth));

                if (deltaMovement.x != 0f)
                {
                    bool right = deltaMovement.x > 0f;
                    float allowed;
                    if (CastAlong(center, size, right ? Vector2.right : Vector2.left, Mathf.Abs(deltaMovement.x), out allowed))
                    {
                        deltaMovement.x = right ? allowed : -allowed;
                        if (right)
                        {
                            collisionState.right = true;
                        }
                        else
                        {
                            collisionState.left = true;
                        }
                    }
                    center.x += deltaMovement.x;
                }

                if (deltaMovement.y != 0f)
                {
                    bool up = deltaMovement.y > 0f;
                    float allowed;
                    if (CastAlong(center, size, up ? Vector2.up : Vector2.down, Mathf.Abs(deltaMovement.y), out allowed))
                    {
                        deltaMovement.y = up ? allowed : -allowed;
                        if (up)
                        {
                            collisionState.above = true;
                        }
                        else
                        {
                            collisionState.below = true;
                        }
                    }
                }
            }

            transform.position = transform.position + deltaMovement;

            if (Time.deltaTime > 0f)
            {
                velocity = deltaMovement / Time.deltaTime;
            }

            if (!collisionState.wasGroundedLastFrame && collisionState.below)
            {
                collisionState.becameGroundedThisFrame = true;
                if (onPlatformLand != null)
                {
                    onPlatformLand();
                }
            }
        }

        /// <summary>
        /// Casts the shrunk box along direction for distance plus the skin. On a blocking hit,
        /// gives the distance the box may still move (the hit distance less the skin, never
        /// below zero), raises onControllerCollidedEvent and returns true.
        /// </summary>
        private bool CastAlong(Vector2 origin, Vector2 size, Vector2 direction, float distance, out float allowed)
        {
            allowed = distance;
            RaycastHit2D[] hits = Physics2D.BoxCastAll(origin, size, 0f, direction, distance + _skinWidth, platformMask.value);

            bool blocked = false;
            RaycastHit2D nearest = default(RaycastHit2D);
            foreach (RaycastHit2D hit in hits)
            {
                Collider2D other = hit.collider;
                // Colliders already overlapped at the start (distance 0) do not block, so the
                // controller can leave them.
                if (other == null || !other.enabled || other.isTrigger || other.gameObject == gameObject || hit.distance <= 0f)
                {
                    continue;
                }
                if (!blocked || hit.distance < nearest.distance)
                {
                    nearest = hit;
                    blocked = true;
                }
            }

            if (!blocked)
            {
                return false;
            }

            allowed = Mathf.Max(0f, nearest.distance - _skinWidth);
            if (onControllerCollidedEvent != null)
            {
                onControllerCollidedEvent(nearest);
            }
            return true;
        }
    }
}
