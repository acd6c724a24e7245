using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// The last scene of the chapter: the shear glitch of the barkeep flashback and the finale
    /// that folds the room away, leaves the chapter and returns to the tavern.
    /// </summary>
    public class FPPScene7 : FPPScene
    {
        private const float SHEAR_ANGLE = 8f;
        private const float SHEAR_TIME = 0.1f;

        private bool finaleStarted;

        /// <summary>
        /// Tilts the 3D view sideways for a moment and glitches the screen.
        /// </summary>
        public void ShearEffect()
        {
            StartCoroutine(DoShear());
        }

        private IEnumerator DoShear()
        {
            Transform cam = FPPCameraController.instance.transform;
            Quaternion rotation = cam.rotation;
            cam.rotation = rotation * Quaternion.Euler(0f, 0f, Random.Range(0, 2) == 0 ? -SHEAR_ANGLE : SHEAR_ANGLE);
            FPPCameraController.instance.Effects.GlitchScreen(SHEAR_TIME);
            yield return new WaitForSeconds(SHEAR_TIME);
            cam.rotation = rotation;
        }

        /// <summary>
        /// Fades to white, folds the room down, ends the voice-overs of the chapter and loads the
        /// tavern, which plays its return from the flashback.
        /// </summary>
        public IEnumerator FinaleTransition()
        {
            if (finaleStarted)
            {
                yield break;
            }
            finaleStarted = true;

            FirstPersonController.instance.SetMoveMode(FirstPersonController.MovementMode.Locked);
            Cursor3D.instance.SetEnabled(false);
            if (room != null)
            {
                room.FoldDown();
            }

            yield return new WaitForSeconds(3f);

            FPPCameraController.instance.Effects.FadeOut(Color.white, 0.2f);
            AudioController.Instance.FadeOutLoop(0.25f);
            VoiceLogManager.instance.OnLeaveFPPFlashback();

            yield return new WaitForSeconds(1f);
            SceneLoader.StartAsyncLoad("scene1");

            yield return new WaitForSeconds(4f);
            FlashbackManager.returningFromFlashback = true;
            SceneLoader.CompleteAsyncLoad();
        }
    }
}
