using UnityEngine;

/// <summary>
/// Keeps the camera's picture at a fixed aspect ratio, adding black bars above and below or at the
/// sides when the window's shape differs.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ForceAspectRatio : MonoBehaviour
{
    [SerializeField]
    private float targetAspect = 16f / 9f;

    void Start()
    {
        SetAspectRatio();
    }

    public void SetAspectRatio()
    {
        float windowAspect = (float)Screen.width / Screen.height;
        float scaleHeight = windowAspect / targetAspect;

        Camera cam = GetComponent<Camera>();
        if (scaleHeight < 1f)
        {
            // Narrower window: bars above and below.
            cam.rect = new Rect(0f, (1f - scaleHeight) / 2f, 1f, scaleHeight);
        }
        else
        {
            // Wider window: bars at the sides.
            float scaleWidth = 1f / scaleHeight;
            cam.rect = new Rect((1f - scaleWidth) / 2f, 0f, scaleWidth, 1f);
        }
    }
}
