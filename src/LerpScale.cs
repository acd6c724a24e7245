using UnityEngine;

/// <summary>
/// Eases the local x and y scale toward Scale each frame and snaps when close. It starts at rest
/// at the scale it has.
/// </summary>
public class LerpScale : MonoBehaviour
{
    private const float SNAP_DISTANCE = 0.001f;

    [SerializeField]
    private float speed = 10f;

    private Vector2 intendedScale;

    public Vector2 Scale
    {
        get { return intendedScale; }
        set { intendedScale = value; }
    }

    private void Awake()
    {
        intendedScale = transform.localScale;
    }

    private void Update()
    {
        Vector2 current = transform.localScale;
        if (current == intendedScale)
        {
            return;
        }

        Vector2 next = Vector2.Distance(current, intendedScale) < SNAP_DISTANCE ? intendedScale : Vector2.Lerp(current, intendedScale, speed * Time.deltaTime);
        transform.localScale = new Vector3(next.x, next.y, transform.localScale.z);
    }
}
