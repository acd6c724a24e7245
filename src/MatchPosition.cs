using UnityEngine;

/// <summary>
/// Keeps its object on the target's position each frame; with destroyIfTargetNull it destroys its
/// object once the target is gone.
/// </summary>
public class MatchPosition : MonoBehaviour
{
    public Transform target;

    public bool destroyIfTargetNull;

    private void LateUpdate()
    {
        if (target == null)
        {
            if (destroyIfTargetNull)
            {
                Destroy(gameObject);
            }
            return;
        }

        transform.position = target.position;
    }
}
