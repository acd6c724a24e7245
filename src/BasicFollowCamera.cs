using UnityEngine;

/// <summary>
/// Follows a target within the bounds markers, easing position and zoom each frame; the shake
/// owns the position while one runs.
/// </summary>
public class BasicFollowCamera : CameraController
{
    [Header("Follow")]
    [SerializeField]
    private Transform target;

    [SerializeField]
    private Vector2 offset;

    void Start()
    {
        intendedSize = GetComponent<Camera>().orthographicSize;
        intendedPosition = transform.position;
        if (target != null)
        {
            intendedPosition = (Vector2)target.position + offset;
            BoundIntendedPosition();
            MoveDirectlyToIntendedPosition();
        }
    }

    void LateUpdate()
    {
        if (InGameOptions.Paused) return;

        if (!shaking)
        {
            if (target != null)
                intendedPosition = (Vector2)target.position + offset;

            BoundIntendedPosition();
            LerpCameraParameters();
        }
    }
}
