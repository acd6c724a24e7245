/*
 * Drives a Rigidbody2D toward a wanted velocity set by SetVelocity, plus bursts from AddForce,
 * easing instead of snapping. Each physics step, FixedUpdate lerps the body's velocity toward the
 * sum of the two. Update fades the external part toward zero, so an AddForce burst decays over
 * time. Both stop while the game is paused.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PhysicsActor : MonoBehaviour
{
    private Rigidbody2D _rigidBody2D;
    private Vector3 _internalForces;
    private Vector3 _externalForces;

    public float Radius = 0.25f;
    public Vector2 Velocity
    {
        get
        {
            // Reports only the requested velocity, not external forces or the body's actual
            // velocity.
            return (Vector2)_internalForces;
        }
    }

    

    // Ease from this velocity to desired velocity
    private float _velocitySmoothFactor = 10.0f;
    // Ease from this external force to zero.
    private float _externalForceFadeSmoothing = 10.0f;


    private void Awake()
    {
        _rigidBody2D = GetComponent<Rigidbody2D>();

    }


    public void SetVelocity(Vector3 velocity)
    {
        _internalForces = velocity;
    }

    public void AddForce(Vector3 force)
    {
        _externalForces += force;
    }

    public void ZeroOutForces()
    {
        _internalForces = Vector3.zero;
        _externalForces = Vector3.zero;
    }

    public void Halt()
    {
        ZeroOutForces();
        // Clearing the forces alone would only let FixedUpdate's lerp wind the old velocity down
        // over several steps; zeroing the body stops the actor at once.
        _rigidBody2D.velocity = Vector2.zero;
    }

    void FixedUpdate()
    {
        if (InGameOptions.Paused)
        {
            return;
        }
        _rigidBody2D.velocity = (Vector2)Vector3.Lerp(_rigidBody2D.velocity, _internalForces+_externalForces, _velocitySmoothFactor * Time.fixedDeltaTime);

    }

    void Update()
    {
        if (InGameOptions.Paused)
        {
            return;
        }
        _externalForces = Vector3.Lerp(_externalForces, Vector3.zero, Time.deltaTime * _externalForceFadeSmoothing);
    }



    #region Editor Helpers
    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0.7f, 0.3f);
        Gizmos.DrawWireSphere(transform.position, Radius);
    }
    #endregion
}
