/*
 * Moves a hazard in a straight line each unpaused frame and hurts the player fighter it touches,
 * with a knockback of 1.5. It is destroyed once it passes x = −20 or once a hit on the player
 * lands.
 */
using UnityEngine;

namespace FlashbackFighter
{
    public class FighterProjectile : MonoBehaviour
    {
        public FighterController.StrikeType strikeType;
        [SerializeField]
        private Vector2 moveVector;

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }
            transform.position = (Vector2)transform.position + moveVector * Time.deltaTime;

            if (transform.position.x < -20f)
            {
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            PlayerFighterController player = other.GetComponent<PlayerFighterController>();
            // Only a hit that lands removes the projectile. A blocked or dodged one keeps flying
            // until it leaves at x = −20.
            if (player != null && player.TakeHit(strikeType, 1.5f))
            {
                AudioController.Instance.PlaySound("hit");
                Destroy(gameObject);
            }
        }
    }
}
