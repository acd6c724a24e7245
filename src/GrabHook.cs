/*
 * Grabs a fighter with an animated hook. The hook is placed beside the target and its animation
 * plays, then a keyframe handler stops the target's position lerp, parents it to the animated hook
 * so it is carried off, and destroys it two seconds later.
 */
using UnityEngine;

public class GrabHook : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    private Transform grabbedTransform;

    public void GrabTransform(Transform grabbed)
    {
        // Sets the hook 3 units right of the target, keeping the hook's own height.
        transform.position = new Vector2(grabbed.position.x + 3f, transform.position.y);
        anim.Play();
        grabbedTransform = grabbed;
    }

    /// <summary>
    /// Needs GrabTransform to have set grabbedTransform first.
    /// </summary>
    private void OnHookKeyframe()
    {
        var posLerp = grabbedTransform.GetComponent<LerpPosition>();
        if (posLerp != null)
        {
            // Switched off so LerpPosition no longer moves the grabbed object away from the hook.
            posLerp.enabled = false;
        }
        grabbedTransform.parent = anim.transform;
        Destroy(grabbedTransform.gameObject, 2f);
    }
}
