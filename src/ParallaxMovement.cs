using UnityEngine;

/// <summary>
/// While enabled, moves its object by a share of the main camera's movement since it was enabled,
/// so it looks further away: 0 stays put, 1 moves with the camera.
/// </summary>
public class ParallaxMovement : MonoBehaviour
{
    [SerializeField]
    private float movementFactor = 0.5f;

    private Transform cameraTransform;
    private Vector2 cameraStart;
    private Vector2 start;

    private void OnEnable()
    {
        cameraTransform = Camera.main.transform;
        cameraStart = cameraTransform.position;
        start = transform.position;
    }

    private void LateUpdate()
    {
        Vector2 position = start + ((Vector2)cameraTransform.position - cameraStart) * movementFactor;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}
