/*
 * Slides one boss arm along its local X axis between moveStart and moveEnd. Both ends map to a
 * progress value kept in [0,1]. The ClosingIn flag, set from outside, decides whether progress
 * rises slowly or falls quickly, and hits while closing push it back. The other methods switch the
 * arm's visuals and its death collider.
 */
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
    public class GiantArmEnemy : MonoBehaviour
    {
        [SerializeField]
        private float moveStart;

        [SerializeField]
        private float moveEnd;

        [SerializeField]
        private GameObject defaultArm;

        [SerializeField]
        private GameObject deathArm;

        [SerializeField]
        private GameObject deathCollider;

        public bool ClosingIn { get; set; }

        private float moveProgress;
        private float moveSpeed = 0.4f;

        /// <summary>
        /// While the arm closes, each hit takes away 0.025 of progress. Sixteen hits per second
        /// (16*0.025 = 0.4) cancel the 0.4 per second advance.
        /// </summary>
        public void HittableHit( SendMessageHittable hittable )
        {
            if (ClosingIn)
            {
                moveProgress -= 0.025f;
            }
        }

        public void OnPlayerArmCollision()
        {
            defaultArm.SetActive( false );
            deathArm.SetActive( true );
        }

        public void SetDeathColliderActive( bool active )
        {
            deathCollider.SetActive( active );
        }

        private void Update()
        {
            if( InGameOptions.Paused )
                return;

            if (ClosingIn)
            {
                // Closing at 0.4 per second takes 2.5 seconds from start to end.
                moveProgress = Mathf.Clamp(moveProgress + Time.deltaTime * moveSpeed, 0.0f, 1.0f);
            }
            else
            {
                // Opening runs at 1.0 per second, faster than closing.
                moveProgress = Mathf.Clamp(moveProgress - Time.deltaTime, 0.0f, 1.0f);
            }
            float newPosX = Mathf.Lerp( moveStart, moveEnd, moveProgress );
            // Only X changes; the local Y is kept.
            transform.localPosition = new Vector2( newPosX, transform.localPosition.y );
        }
    }
}
