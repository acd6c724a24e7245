/*
 * Shows a camera-controls hint window after the camera controls have gone unused for a while, then
 * dismisses it once they are used. Unused time counts only while the game is unpaused, the camera
 * controls are active and the cheat UI is closed. If the controls are used before the hint
 * appears, the component just disables itself; if used afterwards, HideHint records
 * cameraHintShown so later Starts disable the reminder at once.
 */
using UnityEngine;

namespace FlashbackSurvivor
{
    public class CameraControlsReminder : MonoBehaviour
    {
        /// <summary>
        /// Seconds of unused controls before the hint opens.
        /// </summary>
        private const float HINT_TIME = 14;

        [SerializeField]
        private GameObject modWindow;

        private float controlsUnusedTime = 0;


        private void Start()
        {
            if (GameData.SurvivorData.cameraHintShown)
            {
                enabled = false;
            }
        }

        private void Update()
        {
            if (InGameOptions.Paused) { return; }
            if (SurvivorCameraController.instance.controlsActive)
            {
                if (SurvivorCameraController.instance.UsedMoveControls)
                {
                    enabled = false;
                }
                else if (!CheatsHandler.instance.NewCheatUIActive)
                {
                    controlsUnusedTime += Time.deltaTime;
                }
                // This block also runs in the frame the controls are first used, which is how
                // HideHint is reached even though enabled was just cleared.
                if (controlsUnusedTime > HINT_TIME) 
                { 
                    if (!modWindow.activeSelf)
                    {
                        ShowHint();
                    }
                    if (SurvivorCameraController.instance.UsedMoveControls)
                    {
                        HideHint();
                    }
                }
            }
        }

        private void ShowHint()
        {
            AudioController.Instance.PlaySound("Load_Mod");
            modWindow.SetActive(true);
        }

        private void HideHint()
        {
            GameData.SurvivorData.cameraHintShown = true;
            enabled = false;
            System.Action goAway = delegate ()
            {
                AudioController.Instance.PlaySoundWithPitch("glitch", 1f, 0.5f);
                if (modWindow != null)
                {
                    modWindow.SetActive(false);
                }
            };
            // The window closes after a 1 s delay, with a null check because it may be destroyed
            // by then.
            CustomCoroutine.WaitThenExecute(1f, goAway, false);
        }
    }
}
