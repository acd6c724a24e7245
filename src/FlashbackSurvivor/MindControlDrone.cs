/*
 * Places a drone above a unit's head sprite and lowers it onto the head. It mirrors itself to the
 * target's facing, takes the head's sorting layer and stacks its renderers above the head's order,
 * then descends at 3 units per second. Once its attach animation reaches the hit keyframe, it
 * parents itself to the head and switches the target into mind-controlled animations. SpawnDrone
 * creates the instance, and callers then place it on the head at once, hover it, or hover and
 * attach. An optional callback fires at the keyframe.
 */
namespace FlashbackSurvivor
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class MindControlDrone : MonoBehaviour
    {
        /// <summary>
        /// Set only by OnHitHeadKeyframe; DoAttachToHead waits on it before parenting.
        /// </summary>
        private bool hitHeadKeyframe;
        /// <summary>
        /// Offset from the head pivot; x is negated for flipped targets.
        /// </summary>
        private readonly Vector2 HEAD_OFFSET = new Vector2(0.25f, 1.5f);

        private System.Action onAttachCallback;

        public static MindControlDrone SpawnDrone()
        {
            // Loads the prefab from Resources on every call.
            GameObject droneObj = Object.Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/Units/MindControlDrone"));
            MindControlDrone drone = droneObj.GetComponent<MindControlDrone>();
            return drone;
        }

        public void SpawnDirectlyOnHead(SpriteRenderer head)
        {
            // If the target is flipped, add 0.25f instead as well as flip the scale
            bool targetFlipped = this.TargetIsFlipped(head);
            this.transform.localScale = new Vector2(targetFlipped ? -1.0f : 1.0f, 1.0f);
            // Uses its own 0.25 and 0.5 offsets rather than HEAD_OFFSET, and stops the child
            // animator so the drone holds its pose immediately.
            this.transform.position = (Vector2)head.transform.position + new Vector2(targetFlipped ? 0.25f : -0.25f, 0.5f);
            this.GetComponentInChildren<Animator>().enabled = false;
            this.SetSortOrders(head);

            this.transform.SetParent(head.transform);
        }

        public void HoverOverHead(SpriteRenderer head)
        {
            this.SetScaleAndStartPosition(head);
            // Parented to the Unit, not the head, so it moves with the unit but ignores head
            // animation while hovering.
            this.transform.SetParent(head.GetComponentInParent<Unit>().transform);
            this.StartCoroutine(this.DoHoverOverHead(head));
        }

        public void AttachToHead(SpriteRenderer head)
        {
            bool targetFlipped = this.TargetIsFlipped(head);

            // Flip scale and add horizontal offset if flipped
            this.SetScale(targetFlipped);
            // Only x is set; the descent starts from the drone's current height.
            this.transform.position = new Vector2(head.transform.position.x + (targetFlipped ? -this.HEAD_OFFSET.x : this.HEAD_OFFSET.x), this.transform.position.y);

            this.StartCoroutine(this.DoAttachToHead(head));
        }

        public void HoverThenAttachToHead(SpriteRenderer head)
        {
            this.SetScaleAndStartPosition(head); // set start position

            // Descends straight to attach height rather than stopping at hover height, and parents
            // only after the keyframe.
            this.StartCoroutine(this.DoAttachToHead(head));
        }

        /// <summary>
        /// Replaces any earlier callback.
        /// </summary>
        public void SetCallback(System.Action callback) { this.onAttachCallback = callback; }

        private IEnumerator DoHoverOverHead(SpriteRenderer head)
        {
            // Stops 0.5 above attach height and tracks the head each step; e.g. a head at y 1
            // gives 3, reached from 6 in one second.
            float hoverHeight = head.transform.position.y + this.HEAD_OFFSET.y + 0.5f;
            // move down until reach height
            while (this.transform.position.y > hoverHeight)
            {
                hoverHeight = head.transform.position.y + this.HEAD_OFFSET.y + 0.5f; // account for dynamic camera height
                this.transform.position = (Vector2)this.transform.position + Vector2.down * Time.deltaTime * 3.0f;
                yield return new WaitForEndOfFrame();
            }

        }

        private IEnumerator DoAttachToHead(SpriteRenderer head)
        {
            yield return new WaitForEndOfFrame(); // wait a frame for scale and other data to settle

            this.GetComponent<AudioSource>().Play();
            SurvivorAnimationController anim = head.GetComponentInParent<SurvivorAnimationController>();
            // Captured once; e.g. a head at y 1 stops the descent at 2.5.
            float headHeight = head.transform.position.y + this.HEAD_OFFSET.y;

            this.SetSortOrders(head);

            // move down to head and punch but don't parent yet because the character may be animating
            while (this.transform.position.y > headHeight)
            {
                this.transform.position = (Vector2)this.transform.position + Vector2.down * Time.deltaTime * 3.0f;
                yield return new WaitForEndOfFrame();
            }
            this.GetComponentInChildren<Animator>().SetTrigger("attach");
            // If the keyframe never sets the flag, parenting and OnMindControlled never happen.
            yield return new WaitUntil(() => this.hitHeadKeyframe);

            this.transform.SetParent(head.transform);

            // Turn on mind-control animations
            anim.OnMindControlled();
        }

        private void SetScaleAndStartPosition(SpriteRenderer head)
        {
            // Render above camera if target is above camera, else render above target head
            float startPosition = Mathf.Max(SurvivorCameraController.instance.transform.position.y + 6.0f, head.transform.position.y + this.HEAD_OFFSET.y + 1.0f);

            // If the target is flipped, add 0.25f instead as well as flip the scale
            bool targetFlipped = TargetIsFlipped(head);

            this.SetScale(targetFlipped);
            // E.g. camera y 0 and head y 1 give max(6, 3.5) = 6; flipped targets put the drone
            // 0.25 left of the head instead of right.
            this.transform.position = new Vector2(head.transform.position.x + (targetFlipped ? -this.HEAD_OFFSET.x : this.HEAD_OFFSET.x), startPosition);
        }

        private bool TargetIsFlipped(SpriteRenderer head)
        {
            SurvivorAnimationController anim = head.GetComponentInParent<SurvivorAnimationController>();
            // Facing comes from the SurvivorAnimationController's own x scale, not the head's.
            bool targetFlipped = anim.transform.localScale.x < 0.0f;
            return targetFlipped;
        }

        private void SetScale(bool flipped)
        {
            this.transform.localScale = new Vector2(flipped ? -1.0f : 1.0f, 1.0f);
        }

        private void SetSortOrders(SpriteRenderer head)
        {
            // Add sort orders to be above the target
            foreach (SpriteRenderer renderer in this.GetComponentsInChildren<SpriteRenderer>())
            {
                // Added to the current order, so a second call stacks again; e.g. a child at 1
                // over a head at 10 becomes 11.
                renderer.sortingOrder += head.sortingOrder;
                renderer.sortingLayerID = head.sortingLayerID;
            }
        }

        private void OnHitHeadKeyframe()
        {
            this.GetComponent<AudioSource>().Pause(); // stop playingt the mind control hum
            AudioController.Instance.PlaySound("Alien_MindControlDevice2_Attach");
            // The flag and callback are set together, so the callback runs before DoAttachToHead
            // parents the drone on its next check.
            this.hitHeadKeyframe = true;
            if (this.onAttachCallback != null)
            {
                this.onAttachCallback();
            }
        }
    }
}
