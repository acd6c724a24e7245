using UnityEngine;

/// <summary>
/// Eases the local z rotation toward LocalRotation (degrees) each frame by the shortest way round,
/// and snaps when close. It starts at rest at the rotation it has.
/// </summary>
public class LerpRotation : MonoBehaviour
{
    private const float SNAP_ANGLE = 0.05f;
    // Reading the rotation back after a snap can differ from the target by a rounding error.
    private const float REST_ANGLE = 0.001f;

    [SerializeField]
    private float speed = 10f;

    public float LocalRotation { get; set; }

    private void Awake()
    {
        LocalRotation = transform.localEulerAngles.z;
    }

    private void Update()
    {
        Vector3 euler = transform.localEulerAngles;
        float delta = Mathf.DeltaAngle(euler.z, LocalRotation);
        if (Mathf.Abs(delta) < REST_ANGLE)
        {
            return;
        }

        euler.z = Mathf.Abs(delta) < SNAP_ANGLE ? LocalRotation : euler.z + delta * Mathf.Clamp01(speed * Time.deltaTime);
        transform.localEulerAngles = euler;
    }
}
