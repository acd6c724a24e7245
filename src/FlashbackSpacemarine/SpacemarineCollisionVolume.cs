using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    /// <summary>
    /// Tracks which humanoids are inside the trigger so subclasses can ask whether it is empty;
    /// entry and exit hooks fire for every humanoid collider, even repeats.
    /// </summary>
    public class SpacemarineCollisionVolume : BaseSceneSavedObject
    {
        protected List<Humanoid> occupants = new List<Humanoid>();

        protected bool IsVacant()
        {
            // Destroyed humanoids never raise a trigger exit, so they are pruned here before
            // counting.
            occupants.RemoveAll(x => x == null);

            return occupants.Count == 0;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var player = other.GetComponent<Humanoid>();

            if (player)
            {
                // Guards against duplicates when one humanoid has several colliders entering,
                // though the hook still runs each time.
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
                    occupants.Remove(player);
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
