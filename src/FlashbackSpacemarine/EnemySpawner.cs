/*
 * Spawns enemies on a randomized timer at a random point in a ring around the spawner. It also
 * gives an optional weapon and target both to spawned enemies and to enemies already placed under
 * it. The first spawn waits initialWaitTime. Each later gap is spawnFrequency plus or minus half
 * of frequencyVolatility, and the timer doesn't advance while paused.
 */
using System;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class EnemySpawner : MonoBehaviour
    {
        [Header("Spawn Timing")]
        public float initialWaitTime;
        public float spawnFrequency;
        public float frequencyVolatility;

        [Header("Spawn Placement")]
        public float minDistance;
        public float maxDistance;

        [Header("Enemy Types")]
        [SerializeField]
        private GameObject enemyPrefab;

        [SerializeField]
        private GameObject enemyWeaponPrefab;

        [SerializeField]
        private Humanoid target;

        private float waitTime;
        private float spawnTimer;

        private void Start()
        {
            ConfigurePreSpawnedUnits();
            waitTime = initialWaitTime;
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            spawnTimer += Time.deltaTime;

            if (spawnTimer > waitTime)
            {
                Spawn();
                SetTimer();
            }
        }

        private void SetTimer()
        {
            spawnTimer = 0.0f;
            // Example: a frequency of 4 and a volatility of 2 give a gap between 3 and 5 seconds.
            waitTime = spawnFrequency + (UnityEngine.Random.value * frequencyVolatility - frequencyVolatility / 2f);
        }

        private void ConfigurePreSpawnedUnits()
        {
            foreach (var enemy in GetComponentsInChildren<EnemyAI>())
            {
                ConfigureEnemy(enemy);
            }
        }

        private void ConfigureEnemy(EnemyAI enemy)
        {
            // Each configured enemy gets its own weapon instance. The EnemyAI and Humanoid must
            // sit on the same object.
            if (enemyWeaponPrefab != null)
            {
                var weaponObj = Instantiate(enemyWeaponPrefab);
                weaponObj.transform.position = Vector2.one * 1000f;
                enemy.GetComponent<Humanoid>().PickupWeapon(weaponObj.GetComponent<Weapon>());
            }

            if (target != null)
            {
                enemy.GetComponent<EnemyAI>().Target = target;
            }
        }

        private void Spawn()
        {
            var enemyObj = Instantiate(enemyPrefab);

            // Example: min 5, max 10 and a random value of 0.4 give a distance of 7. The cos and
            // sin pair then places the enemy exactly that far from the spawner.
            float distance = minDistance + UnityEngine.Random.value * (maxDistance - minDistance);
            float angle = 360f * UnityEngine.Random.value;
            float x = Mathf.Cos(angle) * distance;
            float y = Mathf.Sin(angle) * distance;

            enemyObj.transform.position = (Vector2)transform.position + new Vector2(x, y);

            ConfigureEnemy(enemyObj.GetComponent<EnemyAI>());
        }
    }
}
