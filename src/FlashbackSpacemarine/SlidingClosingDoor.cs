/*
 * Sets a door's open or closed pose by toggling its animated children and moving the level4_door
 * clip to its start or end.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SlidingClosingDoor : MonoBehaviour
    {
        public void SetOpen(bool open)
        {
            // Inactive children are included because SetOpen(true) deactivates them.
            var anims = GetComponentsInChildren<Animation>(true);
            foreach (var a in anims)
            {
                a.gameObject.SetActive(!open);
                a["level4_door"].normalizedTime = open ? 0.0f : 1.0f;
            }
        }

        public void Close(float speed)
        {
            var anims = GetComponentsInChildren<Animation>(true);
            foreach (var a in anims)
            {
                // Speed is set before reactivating, so the clip runs at that rate when it plays.
                a["level4_door"].speed = speed;
                a.gameObject.SetActive(true);
            }
        }
    }
}
