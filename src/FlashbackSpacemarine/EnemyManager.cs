/*
 * Keeps a registry of enemies and answers nearest-enemy queries. Dead or destroyed entries are
 * purged lazily whenever Enemies or ClosestEnemyToPoint is used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class EnemyManager : MonoBehaviour
    {
        public static EnemyManager instance;

        public List<EnemyAI> Enemies
        {
            get
            {
                // Purging on every read keeps destroyed or dead enemies out of what callers
                // receive.
                ClearDeadEnemies();

                return currentEnemies;
            }
        }

        private List<EnemyAI> currentEnemies = new List<EnemyAI>();

        public ShooterType LastEnemyKiller
        {
            get; set;
        }

        private void Awake()
        {
            instance = this;
        }

        public void ClearAllEnemies()
        {
            foreach (var enemy in Enemies)
            {
                // Destroy is deferred to the end of the frame, so the list isn't changed mid-loop;
                // the entries are purged on a later read.
                Destroy(enemy.gameObject);
            }
        }

        public void RegisterEnemy(EnemyAI enemy)
        {
            currentEnemies.Add(enemy);
        }

        public EnemyAI ClosestEnemyToPoint(Vector2 point, List<EnemyAI> enemies)
        {
            ClearDeadEnemies();

            // Only the registered list is purged, and the passed list is searched as given. Ties
            // keep the earlier enemy, and an empty list yields null.
            if (enemies.Count > 0)
            {
                EnemyAI closest = enemies[0];

                foreach (var enemy in enemies)
                {
                    if (Vector2.Distance(enemy.transform.position, point) < Vector2.Distance(point, closest.transform.position))
                    {
                        closest = enemy;
                    }
                }

                return closest;   
            }

            return null;
        }

        private void ClearDeadEnemies()
        {
            currentEnemies.RemoveAll(x => x == null || x.IsDead);
        }
    }
}
