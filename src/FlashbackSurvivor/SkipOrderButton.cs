/*
 * A button that, when pressed, calls SkipOrder on components of its own object and its parents;
 * hovering does nothing.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SkipOrderButton : InteractableObject
    {
        public override int GetPriority()
        {
            return 2;
        }

        public override void OnCursorSelectStart()
        {
            SendMessageUpwards("SkipOrder");
        }

        public override void OnCursorEnter() { }

        public override void OnCursorExit(bool wasDragOff) { }
    }
}
