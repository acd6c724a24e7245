/*
 * When it becomes visible, the butler turns toward scurryDirection, waits half a second, then
 * plays a walking or climbing animation and moves until it is scurryDistance from where it
 * started. After that it completes the event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ButlerAppearanceEvent : VisualEvent {

    [SerializeField]
    private Animator butlerAnim;
    [SerializeField]
    private Vector2 scurryDirection;
    [SerializeField]
    private float scurryDistance;

    private const float RUN_SPEED = 8f;

    protected override void OnBecomeVisible()
    {
        StartCoroutine(DoScurryAway());
    }

    private IEnumerator DoScurryAway()
    {
        AudioController.Instance.PlayRandomSound("Butler_Skitter");
        Vector2 startPos = transform.position;
        butlerAnim.enabled = true;

        // A negative x direction mirrors the sprite by negating its x scale.
        if (scurryDirection.x < 0)
            transform.localScale = new Vector2(transform.localScale.x * -1, transform.localScale.y);

        yield return new WaitForSeconds(0.5f);

        // The dominant axis picks the animation: for (1, 0.3) it is walking, for (0.2, -1)
        // climbing.
        butlerAnim.SetBool((Mathf.Abs(scurryDirection.x) > Mathf.Abs(scurryDirection.y)) ? "walking" : "climbing", true);

        while (Vector2.Distance(transform.position, startPos) < scurryDistance)
        {
            // Speed scales with the direction vector: (1, 0) moves 8 units per second. The last
            // frame can carry the butler slightly past scurryDistance.
            transform.position = new Vector2(transform.position.x + (Time.deltaTime * scurryDirection.x * RUN_SPEED), transform.position.y + (Time.deltaTime * scurryDirection.y * RUN_SPEED));
            yield return new WaitForEndOfFrame();
        }

        CompleteEvent();
    }
}
