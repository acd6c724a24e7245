using UnityEngine;

/// <summary>
/// While enabled, shakes its object each frame to a random point within amount of the local
/// position it had when enabled, and puts it back there when disabled.
/// </summary>
public class JitterPosition : MonoBehaviour
{
    [SerializeField]
    private float amount = 0.05f;

    private Vector3 restPosition;

    private void OnEnable()
    {
        restPosition = transform.localPosition;
    }

    private void Update()
    {
        transform.localPosition = restPosition + (Vector3)(Random.insideUnitCircle * amount);
    }

    private void OnDisable()
    {
        transform.localPosition = restPosition;
    }

    /// <summary>
    /// Stops the shaking and puts the object back at rest.
    /// </summary>
    public void Stop()
    {
        enabled = false;
    }
}
