/*
 * Base class for AI-driven humanoids that wraps an optional PolyNav agent and the Humanoid
 * component. Subclasses set moveTarget and lookTarget, then call UpdateMoveAndLook to steer the
 * agent and aim the humanoid. Arrival is tracked by destinationReached, which is set by the
 * agent's callback or by coming within 0.1 units in UpdateMove. The class also offers a shooting
 * response timer, a raycast line-of-sight test against barriers, and a timed pause of movement and
 * animation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class HumanoidAI : MonoBehaviour
    {
        [Header("AI General")]
        [SerializeField]
        private float shootResponseTime = 0.25f;

        protected bool holdingFire;

        protected PolyNavAgent navAgent;

        protected Humanoid humanoid;

        protected Vector2 lookTarget;
        protected Vector2 moveTarget;

        /// <summary>
        /// True until MoveToPoint sets a new target.
        /// </summary>
        private bool destinationReached = true;

        private float waitBeforeShootingTimer;

        /// <summary>
        /// Falls back to the object's own position when the agent has no path.
        /// </summary>
        public Vector2 Destination { get { return navAgent.hasPath ? navAgent.primeGoal : (Vector2)transform.position; } }

        public Vector2 NextPathPoint { get { return navAgent.hasPath ? navAgent.activePath[0] : (Vector2)transform.position; } }

        public bool DestinationReached { get { return destinationReached; } }

        public Humanoid Humanoid { get { return humanoid; } }

        /// <summary>
        /// A point one unit ahead along the current velocity direction, used as a look target that
        /// follows movement.
        /// </summary>
        protected Vector2 VelocityTarget { get { return (Vector2)transform.position + GetComponent<PhysicsActor>().Velocity.normalized; } }

        protected virtual void Awake()
        {
            humanoid = GetComponent<Humanoid>();
            navAgent = GetComponent<PolyNavAgent>();
            if (navAgent != null)
            {
                navAgent.map = FindObjectOfType<PolyNav2D>();
                // Arrival from the nav agent also sets destinationReached.
                navAgent.OnDestinationReached += OnDestinationReached;
            }
            waitBeforeShootingTimer = shootResponseTime;
        }

        public void PauseMovement( float pauseTime )
        {
            // Stops earlier pause coroutines so a new pause restarts its full time instead of
            // being cut short by an old resume.
            StopAllCoroutines();
            StartCoroutine( DoPauseMovement( pauseTime ) );
        }

        private System.Collections.IEnumerator DoPauseMovement( float pauseTime )
        {
            humanoid.SetAnimationSpeed(0.0f);
            SetMovementEnabled(false);
            yield return new WaitForSeconds( pauseTime );
            humanoid.SetAnimationSpeed(1.0f);
            SetMovementEnabled(true);
        }

        // manage navigation style AI behavior, like moving to and looking at a given destination
        public void MoveToPoint( Vector2 point, bool updateImmediate = false )
        {
            moveTarget = point;
            destinationReached = false;
            UpdateMove();
        }

        public virtual void HoldFire(bool hold)
        {
            holdingFire = hold;
        }

        protected void UpdateMoveAndLook()
        {
            UpdateMove();
            UpdateLook();
        }

        protected void UpdateMove()
        {
            if (navAgent != null)
            {
                if (Vector2.Distance(transform.position, moveTarget) > 0.1f)
                {
                    // Sends the destination to the agent again on every call while more than 0.1
                    // units away, so a moving target is followed.
                    navAgent.SetDestination(moveTarget);
                }
                else
                {
                    // Within 0.1 units the agent is stopped and arrival is marked, without waiting
                    // for the agent's callback.
                    navAgent.Stop();
                    destinationReached = true;
                }
            }
        }

        protected void UpdateLook()
        {
            humanoid.UpdateLookPosition( lookTarget, true );
        }

        protected bool WaitedResponseTime()
        {
            // Counts down across calls; it returns true once the total time passed exceeds
            // shootResponseTime, e.g. 0.25 s, until ResetResponseTime starts it again.
            waitBeforeShootingTimer -= Time.deltaTime;
            return waitBeforeShootingTimer < 0.0f;
        }

        protected void ResetResponseTime()
        {
            waitBeforeShootingTimer = shootResponseTime;
        }

        protected bool HasLineOfSightTo( Vector2 point, float range = float.MaxValue, params string[] additionalLayers )
        {
            // The ray is cut at range: for a point 10 units away with range 6, only the first 6
            // units are checked, so a barrier at 8 is not found.
            float distance = Mathf.Min( range, Vector2.Distance( transform.position, point ) );
            Vector2 direction = point - (Vector2)transform.position;
            // "Barrier" is always tested; callers can add more layers by name.
            List<string> layers = new List<string> { "Barrier" };
            layers.AddRange(additionalLayers);
            RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, distance, LayerMask.GetMask(layers.ToArray() ) );
            if (hit.transform != null)
            {
                return false; // something in our way
            }
            return true;
        }

        protected void SetMovementEnabled( bool movementEnabled )
        {
            GetComponent<Humanoid>().MovementLocked = !movementEnabled;
        }

        private void OnDestinationReached()
        {
            destinationReached = true;
        }
    }
}
