/*
 * Shooting this enemy puts a wound mark at the cursor, sends Die up the hierarchy and clears its
 * checkpoint. While the checkpoint is still set, any PlatformerController that enters its trigger
 * is moved back to that checkpoint with a glitch effect and sound, and the camera is snapped
 * there.
 */
using FlashbackPlatformer;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class GoombaShootable : SWKModShootable
    {
        [SerializeField] private GameObject injuryPrefab;
        [SerializeField] private Transform checkPoint;

        public override bool OnShoot()
        {
            SpawnInjury();
            SendMessageUpwards("Die", false);
            // Clearing this turns off the send-back in OnTriggerEnter2D, so a shot enemy can no
            // longer return the player.
            checkPoint = null;
            return true;
        }

        private void SpawnInjury()
        {
            GameObject injury = Instantiate(injuryPrefab);
            injury.transform.SetParent(transform.parent);
            // Placed at the cursor, which is the point the reticle aimed at when it fired.
            injury.transform.position = Cursor.instance.transform.position;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (checkPoint != null && other.GetComponent<PlatformerController>())
            {
                // Fall
                PlatformingCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
                AudioController.Instance.PlaySound("tvglitch");
                // The two camera calls come after the move so they work from the player's new
                // position.
                PlatformerController.instance.transform.position = checkPoint.position;
                PlatformingCameraController.instance.UpdatePosition();
                PlatformingCameraController.instance.MoveDirectlyToIntendedPosition();
            }
        }
    }
}
