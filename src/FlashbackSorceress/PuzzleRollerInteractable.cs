/*
 * A clickable roller with positions 0 to 6 that wrap around. Clicking plays its animation and a
 * sound, rate-limited to one spin every 0.3 seconds. OnRollerSwitch advances the position, bumps a
 * static spin counter shared by all rollers, and redraws both sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class PuzzleRollerInteractable : InteractableObject
    {
        /// <summary>
        /// Read by the puzzle door for its answer check; it indexes both sprite lists, so it must
        /// stay within their bounds.
        /// </summary>
        public int rollerPosition;
        [SerializeField] private List<Sprite> iconSprites;
        [SerializeField] private List<Sprite> backSprites;
        [SerializeField] private SpriteRenderer icon;
        [SerializeField] private SpriteRenderer back;

        /// <summary>
        /// Static, so it counts spins across all rollers in total; nothing in this class resets it.
        /// </summary>
        public static int rollCount = 0;
        
        private void Start()
        {
            ShowRollerPosition();
        }

        public override CursorType GetInteractionType()
        {
            return CursorType.Action;
        }

        private float lastSpinTime;
        public override void OnCursorSelectStart()
        {
            // lastSpinTime starts at 0, so clicks in the first 0.3 seconds after a level load are
            // ignored. Example: a click at 1.0 seconds spins, and another at 1.2 seconds does not.
            if (Time.timeSinceLevelLoad - lastSpinTime > 0.3f)
            {
                GetComponent<Animation>().Play();
                AudioController.Instance.PlaySound("rock_thump");
                lastSpinTime = Time.timeSinceLevelLoad;
            }
        }

        private void IncrementRoller()
        {
            rollCount++;
            rollerPosition++;
            // Wraps 6 to 0 (6 becomes 7, then resets to 0), so both sprite lists need seven
            // entries.
            if (rollerPosition > 6)
            {
                rollerPosition = 0;
            }
        }

        private void ShowRollerPosition()
        {
            icon.sprite = iconSprites[rollerPosition];
            back.sprite = backSprites[rollerPosition];
        }

        /// <summary>
        /// The position is advanced before the redraw, so the sprites always show the new value.
        /// </summary>
        private void OnRollerSwitch()
        {
            IncrementRoller();
            ShowRollerPosition();
        }

    }
}
