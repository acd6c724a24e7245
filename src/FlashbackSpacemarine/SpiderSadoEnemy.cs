/*
 * Plays a scripted creature through calls made from outside. CrateSwipe triggers a swipe animation
 * and sound. SkitterAway runs it to exitPoint and then deactivates its object. Grow scales it up
 * over growTime, and MoveToCrate snaps it back to cratePoint at its starting scale. SkitterAway,
 * Grow and MoveToCrate first stop all of its coroutines, so each one cancels an unfinished skitter
 * or growth.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Scripted creature of the artifact room that sits at the crate, swipes it, skitters off and
    /// grows; it is not fought.
    /// </summary>
    public class SpiderSadoEnemy : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private Transform cratePoint;

        [SerializeField]
        private Transform exitPoint;

        [SerializeField]
        private float skitterSpeed = 8f;

        [SerializeField]
        private float grownScale = 3f;

        [SerializeField]
        private float growTime = 0.75f;

        private Vector3 baseScale;

        private void Awake()
        {
            // Taken once, so the growth and the reset to the crate both measure from the scene's
            // scale rather than from a grown one.
            baseScale = transform.localScale;
        }

        /// <summary>
        /// Swipes at the crate; a hard swipe knocks it over.
        /// </summary>
        public void CrateSwipe(bool hard)
        {
            animator.SetTrigger(hard ? "swipe_hard" : "swipe");
            AudioController.Instance.PlaySound("swish");
        }

        public void SkitterAway()
        {
            StopAllCoroutines();
            StartCoroutine(Skitter());
        }

        public void Grow()
        {
            StopAllCoroutines();
            animator.SetTrigger("grow");
            AudioController.Instance.PlaySound("Sado_Grow");
            StartCoroutine(GrowOverTime());
        }

        /// <summary>
        /// Back at the crate at normal size.
        /// </summary>
        public void MoveToCrate()
        {
            StopAllCoroutines();
            transform.position = cratePoint.position;
            transform.localScale = baseScale;
        }

        private IEnumerator Skitter()
        {
            animator.SetTrigger("skitter");
            // MoveTowards never overshoots, so the creature comes within 0.01 units of exitPoint
            // and the loop ends.
            while (Vector2.Distance(transform.position, exitPoint.position) > 0.01f)
            {
                transform.position = Vector2.MoveTowards(transform.position, exitPoint.position, skitterSpeed * Time.deltaTime);
                yield return null;
            }
            gameObject.SetActive(false);
        }

        private IEnumerator GrowOverTime()
        {
            float t = 0f;
            while (t < growTime)
            {
                t += Time.deltaTime;
                // With growTime 0.75 and grownScale 3, a t of 0.375 gives twice baseScale. Lerp
                // clamps, so a last step past growTime lands on exactly three times.
                transform.localScale = baseScale * Mathf.Lerp(1f, grownScale, t / growTime);
                yield return null;
            }
        }
    }
}
