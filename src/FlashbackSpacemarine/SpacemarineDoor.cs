/*
 * A door that opens once its collision volume is occupied and none of its locks is locked. Update
 * checks this each frame and chooses the opening animation by which side the first occupant is on.
 * It then hides the barrier collider, plays the open sound and optionally saves the scene state.
 * It also keeps every hinge sprite showing the lock status. The open flag is stored in and
 * restored from the scene state, and nothing here closes the door again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineDoor : SpacemarineCollisionVolume
    {
        [Header("Door")]
        [SerializeField] bool saveStateWhenOpened;
        [SerializeField] Collider2D barrierCollider;
        [SerializeField] Sprite unlockedSprite;
        [SerializeField] Sprite lockedSprite;
        [SerializeField] List<DoorLock> locks = new List<DoorLock>();
        [SerializeField] List<SpriteRenderer> hinges = new List<SpriteRenderer>();

        [Header("Sound")]
        [SerializeField] string doorOpenSoundId;

        bool open = false;

        protected override void SetStateData(SceneState.SceneObjectState state)
        {
            // Store open data.
            state.boolVal = open;
        }

        public override void ApplyStateData(SceneState.SceneObjectState state)
        {
            // Apply open data.
            open = state.boolVal;
            // Restoring jumps straight to the end-state animation without a trigger, and the
            // barrier's visibility follows the restored flag.
            GetComponent<Animator>().Play(open ? "open" : "closed", 0, 0f);
            barrierCollider.gameObject.SetActive(!open);
        }

        void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // Try to open the door.
            if (!IsVacant() && !IsLocked() && !open)
            {
                // SetOpen runs before the save, so the saved state already records the door as
                // open.
                SetOpen();
                AudioController.Instance.PlaySound(doorOpenSoundId);

                // Save the scene state.
                if (saveStateWhenOpened)
                {
                    SceneStateManager.instance.SaveSceneState();
                }
            }

            // Set hinge sprites.
            foreach (var hinge in hinges)
            {
                // Refreshed every frame, so unlocking shows on the hinges even while the door
                // stays shut.
                hinge.sprite = IsLocked() ? lockedSprite : unlockedSprite;
            }
        }

        bool IsLocked()
        {
            // True if any lock reports Locked; an empty lock list counts as unlocked.
            bool isLocked = false;
            foreach (var doorLock in locks)
            {
                if (doorLock.Locked)
                {
                    isLocked = true;
                }
            }

            return isLocked;
        }

        void SetOpen()
        {
            // The first occupant's side decides which of the two open animations plays.
            bool openOppositeDirection = OpenOppositeDirection();
            GetComponent<Animator>().SetTrigger(openOppositeDirection ? "open_opposite" : "open");

            open = true;
            barrierCollider.gameObject.SetActive(false);
        }

        bool OpenOppositeDirection()
        {
            // See if door is horizontal.
            bool horizontal = false;
            // eulerAngles.z is reported in 0 to 360, so the second range is given as 225 to 315
            // rather than as negative angles.
            if ((transform.eulerAngles.z > 45 && transform.eulerAngles.z < 135) ||
                (transform.eulerAngles.z > 225 && transform.eulerAngles.z < 315))
            {
                // Example: at z 90 the door counts as horizontal, and an occupant with smaller x
                // than the door gets the opposite animation; at z 0 it is vertical, and an
                // occupant with larger y gets it.
                horizontal = true;
            }

            if (horizontal)
            {
                // Horizontal orientation, check x positions.
                return occupants[0].transform.position.x < transform.position.x;
            }
            else
            {
                // Vertical orientation, check y positions.
                return occupants[0].transform.position.y > transform.position.y;
            }
        }
    }
}
