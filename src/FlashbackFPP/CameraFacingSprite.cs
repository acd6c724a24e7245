/*
 * Each unpaused frame, turns the object toward the main camera.
 */
using UnityEngine;

namespace FlashbackFPP
{
    public class CameraFacingSprite : MonoBehaviour
    {
        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            Camera cam = Camera.main;

            // The X angle is saved before LookAt and restored after it, so only yaw and roll
            // follow the camera.
            float rotation = transform.eulerAngles.x;
            transform.LookAt(cam.transform);
            transform.eulerAngles = new Vector3(rotation, transform.eulerAngles.y, transform.eulerAngles.z);
        }
    }
}
