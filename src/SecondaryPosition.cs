using UnityEngine;

/// <summary>
/// Moves its object between the local position it woke at and that position plus
/// secondaryOffset: at once, or eased by its LerpPosition.
/// </summary>
[RequireComponent(typeof(LerpPosition))]
public class SecondaryPosition : MonoBehaviour
{
    [SerializeField]
    private Vector2 secondaryOffset;

    private Vector2 originalPosition;

    private void Awake()
    {
        originalPosition = transform.localPosition;
    }

    public void GoToSecondaryPosition(bool immediate = false)
    {
        GoTo(originalPosition + secondaryOffset, immediate);
    }

    public void GoToOriginalPosition(bool immediate = false)
    {
        GoTo(originalPosition, immediate);
    }

    private void GoTo(Vector2 position, bool immediate)
    {
        if (immediate)
        {
            transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
        }
        GetComponent<LerpPosition>().LocalPosition = position;
    }
}
