/*
 * Trigger region that holds camera settings and reports to OverworldCameraController when the
 * player enters or leaves; the controller's EnterVolume reads the public fields.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldCameraVolume : MonoBehaviour
    {
        public bool freeFollowMode = false;
        [Range(0, 1)] public float mistEffect = 0;

        public bool audioCutoff = false;

        public float zoom = 5;

        [Range(0, 2)]
        public float vignetting = 1;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.GetComponent<OverworldPlayerController>())
            {
                OverworldCameraController.instance.OnEnterCameraVolume(this);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            // Exits that arrive while the player's collider is disabled are ignored, so switching
            // that collider off does not change the camera volume.
            if (other.GetComponent<OverworldPlayerController>() && other.GetComponent<Collider2D>().enabled)
            {
                OverworldCameraController.instance.OnExitCameraVolume(this);
            }
        }
    }
}
