/*
 * Holds a set of obstacle colliders that can be switched on and off together. It also checks
 * whether a box overlaps any of them that carries a DeathVolume, even while they are switched off.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FlashbackSpacemarine
{
    public class JumpObstacleColliders : MonoBehaviour
    {
        public static JumpObstacleColliders instance;

        [SerializeField]
        private List<Collider2D> colliders;

        private void Awake()
        {
            instance = this;
        }

        public void SetCollidersActive(bool active)
        {
            foreach (var c in colliders)
            {
                c.enabled = active;
            }
        }

        public bool IsOverlappingDeathCollider(BoxCollider2D other)
        {
            foreach (var c in colliders)
            {
                if (c.GetComponent<DeathVolume>())
                {
                    var prev = c.enabled;
                    // A disabled collider reports empty bounds, so each death collider is enabled
                    // just for the check. Its previous state is restored before any return.
                    c.enabled = true;
                    bool overlapping = false;
                    if (c.bounds.Intersects(other.bounds))
                    {
                        overlapping = true;
                    }
                    c.enabled = prev;

                    if (overlapping)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
