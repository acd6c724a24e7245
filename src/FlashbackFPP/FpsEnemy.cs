using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// A shooter enemy on the "Enemy" layer. It flies at the player until in range, then hits the
    /// player every attack interval; each shot that strikes it takes one health, and at none it is
    /// destroyed.
    /// </summary>
    public class FpsEnemy : MonoBehaviour
    {
        [SerializeField]
        private int health = 3;
        [SerializeField]
        private float moveSpeed = 3f;
        [SerializeField]
        private float attackRange = 6f;
        [SerializeField]
        private float attackInterval = 1f;
        [SerializeField]
        private GameObject hitEffectPrefab;

        private float attackTimer;

        private void Update()
        {
            if (InGameOptions.Paused || FpsController.instance == null)
            {
                return;
            }

            Vector3 toPlayer = FpsController.instance.transform.position - transform.position;
            if (toPlayer.magnitude > attackRange)
            {
                transform.position = Vector3.MoveTowards(transform.position, FpsController.instance.transform.position, moveSpeed * Time.deltaTime);
                attackTimer = 0f;
            }
            else
            {
                attackTimer += Time.deltaTime;
                if (attackTimer >= attackInterval)
                {
                    attackTimer = 0f;
                    FpsController.instance.OnHit();
                }
            }
        }

        /// <summary>
        /// Shows a hit effect where a pellet struck.
        /// </summary>
        public void OnProjectileHit(Vector3 point)
        {
            if (hitEffectPrefab != null)
            {
                GameObject effect = Instantiate(hitEffectPrefab);
                effect.transform.position = point;
                Destroy(effect, 1f);
            }
        }

        /// <summary>
        /// Takes one health; the last one destroys the enemy.
        /// </summary>
        public void OnHit()
        {
            health--;
            if (health <= 0)
            {
                Destroy(gameObject);
            }
        }
    }
}
