using UnityEngine;

/// <summary>
/// Eases the transform toward intendedPos each frame and snaps when close. Setting LocalPosition
/// makes intendedPos a local position; setting Position makes it a world position. It starts at
/// rest where it is, in local space.
/// </summary>
public class LerpPosition : MonoBehaviour
{
    private const float SNAP_DISTANCE = 0.001f;

    public Vector2 intendedPos;

    public Vector2 originalPos;

    public float speed = 5f;

    private bool useLocalPosition = true;

    public Vector2 LocalPosition
    {
        get
        {
            return useLocalPosition || transform.parent == null ? intendedPos : (Vector2)transform.parent.InverseTransformPoint(intendedPos);
        }
        set
        {
            useLocalPosition = true;
            intendedPos = value;
        }
    }

    public Vector2 Position
    {
        get
        {
            return !useLocalPosition || transform.parent == null ? intendedPos : (Vector2)transform.parent.TransformPoint(intendedPos);
        }
        set
        {
            useLocalPosition = false;
            intendedPos = value;
        }
    }

    private void Awake()
    {
        intendedPos = originalPos = transform.localPosition;
    }

    private void Update()
    {
        Vector2 current = useLocalPosition ? transform.localPosition : transform.position;
        if (current == intendedPos)
        {
            return;
        }

        Vector2 next = Vector2.Distance(current, intendedPos) < SNAP_DISTANCE ? intendedPos : Vector2.Lerp(current, intendedPos, speed * Time.deltaTime);
        if (useLocalPosition)
        {
            transform.localPosition = new Vector3(next.x, next.y, transform.localPosition.z);
        }
        else
        {
            transform.position = new Vector3(next.x, next.y, transform.position.z);
        }
    }
}
