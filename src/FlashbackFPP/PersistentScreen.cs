/*
 * A ComputerScreen that can be entered again and again and keeps its puzzle scene loaded, since
 * EndPuzzle only disables the 2D cursor instead of unloading. Each click resets both completion
 * flags so the session's completion wait does not pass at once. It also pauses UnitManager and
 * hides its UnitPanel until CloseScreen unpauses it. The open animation plays only in the first
 * session.
 */
using FlashbackSurvivor;
using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    public class PersistentScreen : ComputerScreen
    {
        private bool openedOnce;

        public override void OnCursorSelectStart()
        {
            completed = false;
            if (PuzzleScene.instance != null)
            {
                PuzzleScene.instance.Completed = false;
            }
            if (UnitManager.instance != null)
            {
                UnitManager.instance.Paused = true;
                var unitPanel = FindObjectOfType<UnitPanel>();
                if (unitPanel != null)
                {
                    unitPanel.Hide();
                }
            }
            base.OnCursorSelectStart();
        }

        public override void OnCursorEnter()
        {
            // Resetting completed on hover lets the base class show the outline again.
            completed = false;
            base.OnCursorEnter();
        }

        protected override void OpenScreen()
        {
            Cursor.instance.enabled = true;
            if (!openedOnce)
            {
                openedOnce = true;
                base.OpenScreen();
            }
        }

        protected override IEnumerator CloseScreen()
        {
            if (UnitManager.instance != null)
            {
                UnitManager.instance.Paused = false;
            }
            yield break;
        }

        protected override void EndPuzzle()
        {
            Cursor.instance.enabled = false;
        }
    }
}
