/*
 * A VisualEvent whose figure walks away the first time the camera sees it. After 1.5 s it starts
 * its walk animation and moves by walkDelta per second until it is walkDistance from its start,
 * then completes. The optional showAfterWalk and enableAfterWalk are hidden at the start and
 * revealed on completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RockyHologramEvent : VisualEvent
{
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private Vector2 walkDelta;
    [SerializeField]
    private float walkDistance;
    [SerializeField]
    private SpriteRenderer showAfterWalk;
    [SerializeField]
    private MonoBehaviour enableAfterWalk;

    protected override void OnBecomeVisible()
    {
        StartCoroutine(WalkAway());
    }

    private IEnumerator WalkAway()
    {
        if (showAfterWalk != null)
            showAfterWalk.enabled = false;
        if (enableAfterWalk != null)
            enableAfterWalk.enabled = false;
        Vector2 startPos = transform.position;
        anim.enabled = true;
        yield return new WaitForSeconds(1.5f);
        anim.SetBool("walking", true);
        // Distance is measured in a straight line from startPos, so walkDelta (2, 0) with
        // walkDistance 3 walks for about 1.5 s; a zero walkDelta with a positive walkDistance
        // keeps looping.
        while (Vector2.Distance(transform.position, startPos) < walkDistance)
        {
            transform.position = new Vector2(transform.position.x + Time.deltaTime * walkDelta.x,
                transform.position.y + Time.deltaTime * walkDelta.y);
            yield return new WaitForEndOfFrame();
        }
        CompleteEvent();
    }

    /// <summary>
    /// The base class also calls this when the sightings are used up in Awake, or on disable
    /// mid-walk, so the reveals happen then too; base.CompleteEvent then deactivates the object.
    /// </summary>
    protected override void CompleteEvent()
    {
        if (showAfterWalk != null)
        {
            AudioController.Instance.PlaySound("Hologram_On");
            showAfterWalk.enabled = true;
        }
        if (enableAfterWalk != null)
            enableAfterWalk.enabled = true;
        base.CompleteEvent();
    }
}
