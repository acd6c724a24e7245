using UnityEngine;

/// <summary>
/// A camera that stays where it is told: it eases to the focus point and zoom set on it, and
/// leaves the position to the shake while one runs.
/// </summary>
public class BasicCameraController : CameraController
{
    void Start()
    {
        intendedPosition = transform.position;
        intendedSize = GetComponent<Camera>().orthographicSize;
    }

    void LateUpdate()
    {
        if (InGameOptions.Paused) return;

        if (!shaking)
            LerpCameraParameters();
    }
}
