using UnityEngine;

/// <summary>
/// Spins its object about z at rotateSpeed degrees a second while enabled.
/// </summary>
public class AutoRotate : MonoBehaviour
{
    public float rotateSpeed = 90f;

    private void Update()
    {
        transform.Rotate(0f, 0f, rotateSpeed * Time.deltaTime);
    }
}
