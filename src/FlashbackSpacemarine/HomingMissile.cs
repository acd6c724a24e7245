/*
 * A missile enemy that registers with the enemy manager and locks onto the nearest squad member
 * once in Start. Each unpaused frame it turns toward that member and pushes its rigidbody toward
 * them. Within 1.25 units it kills itself through its Hittable with no corpse delay, and it stops
 * updating after that or after any other death.
 */
using UnityEngine;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
    public class HomingMissile : EnemyAI
    {
        [Header("Missile")]
        public float moveSpeed;

        /// <summary>
        /// Distance in world units at which the missile blows up on its target.
        /// </summary>
        private const float EXPLODE_DISTANCE = 1.25f;

        protected override void Awake()
        {
            EnemyManager.instance.RegisterEnemy( this );
        }

        protected override void Start()
        {
            // target the closest squad member
            Humanoid closestTarget = SquadManager.instance.Squad[0];
            foreach (Humanoid dude in SquadManager.instance.Squad)
            {
                if (Vector2.Distance(transform.position, dude.transform.position) < Vector2.Distance(transform.position, closestTarget.transform.position))
                {
                    closestTarget = dude;
                }
            }
            humanoidTarget = closestTarget;
        }

        private void Update()
        {
            if( InGameOptions.Paused )
                return;

            if (GetComponent<Hittable>().IsDead)
            {
                // Turns itself off after death so it stops steering.
                enabled = false;
                return;
            }

            transform.up = Vector3.Lerp( transform.up,
                (humanoidTarget.transform.position - transform.position).normalized, Time.deltaTime * 5.0f );
            transform.rotation = Quaternion.Euler(0.0f, 0.0f, transform.rotation.eulerAngles.z);

            Vector2 moveDir = (humanoidTarget.transform.position - transform.position).normalized;
            // The force is applied every frame in Update, toward the target's current position.
            GetComponent<Rigidbody2D>().AddForce( moveDir * moveSpeed );
            if (Vector2.Distance(transform.position, humanoidTarget.transform.position ) < EXPLODE_DISTANCE )
            {
                ExplodeOnTarget();
            }
        }

        private void ExplodeOnTarget()
        {
            Hittable hit = GetComponent<Hittable>();
            // A zero corpse delay makes the explosion show at once when the death is forced.
            hit.spawnCorpseWait = 0.0f;
            hit.ForceDeath();
            enabled = false;
        }
    }
}
