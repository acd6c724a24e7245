/*
 * Ends the scene when its close button is clicked, unless the outro is already running, and sets
 * OutroSpeed to 0 so the scaled outro waits take no time.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class NoGamePanelSequencer : CodePuzzleSequencer
    {
        protected override float OutroSpeed {
            get {
                return 0f;
            }
        }

        public void OnInteractedCloseButton(SendMessageUpInteractable button)
        {
            // Clicks during the outro are ignored, so it starts only once.
            if (doingOutro)
                return;

            OnSceneCompleted();
        }
    }
}
