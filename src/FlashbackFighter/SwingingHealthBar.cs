using System.Collections;
using UnityEngine;

namespace FlashbackFighter
{
    /// <summary>
    /// The opponent's health bar swinging down at the player as a high strike during the champion
    /// dummy's phase. Ducking under it dodges it; otherwise the player takes the hit.
    /// </summary>
    public class SwingingHealthBar : MonoBehaviour
    {
        public static SwingingHealthBar instance;

        [SerializeField] private Animation swingAnim;
        [SerializeField] private float hitDelay = 0.6f;

        private void Awake()
        {
            instance = this;
        }

        public void Swing()
        {
            StartCoroutine(DoSwing());
        }

        /// <summary>
        /// The hit lands hitDelay after the swing starts, when the bar reaches the player's head.
        /// </summary>
        private IEnumerator DoSwing()
        {
            AudioController.Instance.PlaySound("swish");
            swingAnim.Play();
            yield return new WaitForSeconds(hitDelay);
            FighterController player = FightSequencer.instance.player;
            if (player.TakeHit(FighterController.StrikeType.FastHigh))
            {
                HitEffect.HitAt(player.highHitMarker.position, true);
            }
        }
    }
}
