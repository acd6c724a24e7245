/*
 * Base trigger volume that tracks which humanoids are inside. It counts colliders per humanoid, so
 * a humanoid with several colliders stays an occupant until its last one leaves. Derived classes
 * hook OnCollision, which is called on every collider entry, and OnCollisionEnd, which is called
 * on every exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineCollisionVolume : BaseSceneSavedObject
    {
        protected List<Humanoid> occupants = new List<Humanoid>();

        private Dictionary<Humanoid, int> colliderCounts = new Dictionary<Humanoid, int>();

        protected bool IsVacant()
        {
            // Destroyed humanoids compare equal to null and are dropped before counting.
            occupants.RemoveAll(x => x == null);

            return occupants.Count == 0;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var player = other.GetComponent<Humanoid>();

            if (player)
            {
                int entered;
                // TryGetValue leaves zero when the humanoid is absent, so its first collider sets
                // the count to 1.
                colliderCounts.TryGetValue(player, out entered);
                colliderCounts[player] = entered + 1;
                if (!occupants.Contains(player))
                {
                    occupants.Add(player);
                } 

                OnCollision(player);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            var player = other.GetComponent<Humanoid>();

            if (player)
            {
                if (occupants.Contains(player))
                {
                    int remaining;
                    colliderCounts.TryGetValue(player, out remaining);

                    // Example: two colliders entering give a count of 2. The first exit leaves 1,
                    // and the second removes the humanoid.
                    if (remaining <= 1)
                    {
                        colliderCounts.Remove(player);
                        occupants.Remove(player);
                    }
                    else
                    {
                        colliderCounts[player] = remaining - 1;
                    }
                }

                OnCollisionEnd(player);
            }
        }

        protected virtual void OnCollision(Humanoid other)
        {
        }

        protected virtual void OnCollisionEnd(Humanoid other) 
        {
        }
    }
}
