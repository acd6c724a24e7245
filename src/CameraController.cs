using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the game's orthographic cameras. Subclasses choose the intended position and zoom each
/// frame and call the Lerp methods to ease toward them; this class also keeps the bounds markers,
/// the shake and the screen effects on the same object.
/// </summary>
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Unity's default orthographic size, the zoom until SetZoom is called.
    /// </summary>
    private const float DEFAULT_SIZE = 5f;

    [SerializeField]
    protected float moveSpeed = 5f;

    [Header("Bounds")]
    [SerializeField]
    private Transform leftBoundsMarker;
    [SerializeField]
    private Transform rightBoundsMarker;
    [SerializeField]
    private Transform topBoundsMarker;
    [SerializeField]
    private Transform bottomBoundsMarker;

    /// <summary>
    /// While true the camera holds still; LerpPosition does nothing.
    /// </summary>
    [HideInInspector]
    public bool lockMovement;

    protected Vector2 intendedPosition;
    protected float intendedSize = DEFAULT_SIZE;
    protected bool shaking;

    /// <summary>
    /// The point the shake moves around; set when a shake starts.
    /// </summary>
    protected Vector2 shakeCenterPosition;

    private float zoomSpeed;
    private float intendedRotation;
    private float rotationSpeed;

    private float shakeIntensity;
    private float shakeFrequency;
    private Coroutine shakeRoutine;

    private ScreenEffects effects;
    private Camera cam;

    public ScreenEffects Effects
    {
        get
        {
            if (effects == null)
                effects = GetComponent<ScreenEffects>();
            return effects;
        }
    }

    public float MoveSpeed
    {
        get { return moveSpeed; }
        set { moveSpeed = value; }
    }

    public float ZoomSpeed
    {
        get { return zoomSpeed; }
        set { zoomSpeed = value; }
    }

    /// <summary>
    /// Where the camera is heading.
    /// </summary>
    public Vector2 Target
    {
        get { return intendedPosition; }
    }

    public Transform TopBoundsMarker
    {
        get { return topBoundsMarker; }
    }

    public Transform BottomBoundsMarker
    {
        get { return bottomBoundsMarker; }
    }

    /// <summary>
    /// The x of the left marker; without one the camera is unbounded on that side.
    /// </summary>
    public float LeftBound
    {
        get { return leftBoundsMarker != null ? leftBoundsMarker.position.x : float.NegativeInfinity; }
    }

    public float RightBound
    {
        get { return rightBoundsMarker != null ? rightBoundsMarker.position.x : float.PositiveInfinity; }
    }

    public float BottomBound
    {
        get { return bottomBoundsMarker != null ? bottomBoundsMarker.position.y : float.NegativeInfinity; }
    }

    private float TopBound
    {
        get { return topBoundsMarker != null ? topBoundsMarker.position.y : float.PositiveInfinity; }
    }

    private Camera Cam
    {
        get
        {
            if (cam == null)
                cam = GetComponent<Camera>();
            return cam;
        }
    }

    public void SetZoom(float size, float speed)
    {
        intendedSize = size;
        zoomSpeed = speed;
    }

    public void SetRotation(float angle, float speed)
    {
        intendedRotation = angle;
        rotationSpeed = speed;
    }

    public virtual void SetFocusPoint(Vector2 focusPoint, float moveSpeed = 5f)
    {
        intendedPosition = focusPoint;
        this.moveSpeed = moveSpeed;
    }

    /// <summary>
    /// The tavern rooms pass only the side markers; the top and bottom markers are kept.
    /// </summary>
    public void SetBoundsObjects(Transform left, Transform right)
    {
        leftBoundsMarker = left;
        rightBoundsMarker = right;
    }

    public void SetBoundsObjects(Transform left, Transform right, Transform top, Transform bottom)
    {
        SetBoundsObjects(left, right);
        topBoundsMarker = top;
        bottomBoundsMarker = bottom;
    }

    public void MoveDirectlyToIntendedPosition()
    {
        transform.position = new Vector3(intendedPosition.x, intendedPosition.y, transform.position.z);
    }

    public bool WithinRangeOfTarget(float range)
    {
        return Vector2.Distance(transform.position, intendedPosition) <= range;
    }

    protected void BoundIntendedPosition(bool vertical = true)
    {
        intendedPosition = BoundPosition(intendedPosition, vertical);
    }

    /// <summary>
    /// Keeps the whole frame, at the current zoom, between the markers. Vertical bounding is
    /// skipped when vertical is false.
    /// </summary>
    protected Vector2 BoundPosition(Vector2 position, bool vertical)
    {
        float halfHeight = Cam.orthographicSize;
        float halfWidth = halfHeight * Cam.aspect;

        position.x = Mathf.Clamp(position.x, LeftBound + halfWidth, RightBound - halfWidth);
        if (vertical)
            position.y = Mathf.Clamp(position.y, BottomBound + halfHeight, TopBound - halfHeight);

        return position;
    }

    /// <summary>
    /// Eases position, zoom and rotation toward their intended values.
    /// </summary>
    protected void LerpCameraParameters()
    {
        LerpPosition();
        LerpZoom();

        Vector3 euler = transform.eulerAngles;
        euler.z = Mathf.LerpAngle(euler.z, intendedRotation, Time.deltaTime * rotationSpeed);
        transform.eulerAngles = euler;
    }

    protected void LerpPosition()
    {
        LerpPosition(Time.deltaTime);
    }

    protected void LerpPosition(float deltaTime)
    {
        if (lockMovement)
            return;

        Vector2 position = Vector2.Lerp(transform.position, intendedPosition, deltaTime * moveSpeed);
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    protected void LerpZoom()
    {
        Cam.orthographicSize = Mathf.Lerp(Cam.orthographicSize, intendedSize, Time.deltaTime * zoomSpeed);
    }

    /// <summary>
    /// Cameras that draw alongside this one copy its zoom here.
    /// </summary>
    protected virtual void MatchSecondaryCamerasToMain()
    {
    }

    public bool PointIsWithinFrame(Vector3 point, float margin = 0f)
    {
        Vector3 center = transform.position;
        float halfHeight = Cam.orthographicSize - margin;
        float halfWidth = Cam.orthographicSize * Cam.aspect - margin;

        return Mathf.Abs(point.x - center.x) <= halfWidth && Mathf.Abs(point.y - center.y) <= halfHeight;
    }

    public float GetCameraEdgePosition(bool left)
    {
        return GetCameraEdgePosition(left, Cam);
    }

    /// <summary>
    /// The world x of the left or right edge of the camera's frame.
    /// </summary>
    public static float GetCameraEdgePosition(bool left, Camera camera)
    {
        float halfWidth = camera.orthographicSize * camera.aspect;
        return camera.transform.position.x + (left ? -halfWidth : halfWidth);
    }

    /// <summary>
    /// The world y of the top or bottom edge of the camera's frame.
    /// </summary>
    public static float GetCameraEdgePositionVertical(bool top, Camera camera)
    {
        float halfHeight = camera.orthographicSize;
        return camera.transform.position.y + (top ? halfHeight : -halfHeight);
    }

    /// <summary>
    /// Shakes around the current position: every frequency seconds the camera heads at speed for
    /// a new random offset of length intensity. float.MaxValue speed jumps straight there, and the
    /// default duration lasts until StopCameraShake.
    /// </summary>
    public void ShakeCamera(float intensity, float frequency, float speed, float duration = float.MaxValue)
    {
        StopCameraShake();
        shakeIntensity = intensity;
        shakeFrequency = frequency;
        shakeRoutine = StartCoroutine(DoShake(speed, duration));
    }

    public void SetShakeIntensity(float intensity)
    {
        shakeIntensity = intensity;
    }

    public void SetShakeFrequency(float frequency)
    {
        shakeFrequency = frequency;
    }

    /// <summary>
    /// Ends a shake and puts the camera back on the shake center.
    /// </summary>
    public void StopCameraShake()
    {
        if (shakeRoutine != null)
            StopCoroutine(shakeRoutine);
        shakeRoutine = null;

        if (shaking)
        {
            shaking = false;
            transform.position = new Vector3(shakeCenterPosition.x, shakeCenterPosition.y, transform.position.z);
        }
    }

    public void StopCameraCoroutines()
    {
        StopAllCoroutines();
        shakeRoutine = null;
        StopCameraShake();
    }

    private IEnumerator DoShake(float speed, float duration)
    {
        shaking = true;
        shakeCenterPosition = transform.position;

        Vector2 offset = Vector2.zero;
        Vector2 targetOffset = Vector2.zero;
        float elapsed = 0f;
        // Measured against the current frequency, so SetShakeFrequency takes effect at once.
        float sinceKick = float.MaxValue;

        while (elapsed < duration)
        {
            sinceKick += Time.deltaTime;
            if (sinceKick >= shakeFrequency)
            {
                targetOffset = Random.insideUnitCircle.normalized * shakeIntensity;
                sinceKick = 0f;
            }

            offset = Vector2.Lerp(offset, targetOffset, Time.deltaTime * speed);
            transform.position = new Vector3(shakeCenterPosition.x + offset.x, shakeCenterPosition.y + offset.y, transform.position.z);

            elapsed += Time.deltaTime;
            yield return null;
        }

        shakeRoutine = null;
        StopCameraShake();
    }
}
