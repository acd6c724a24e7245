/*
 * When the player touches the spikes, they show a skeleton and turn off their own collider so they
 * trigger only once. They then send the player back to the checkpoint with a glitch animation and
 * sound, and recompute and snap the camera after the move.
 */
using FlashbackPlatformer;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SurvivorSpikes : PlatformerCollidable
    {
        [SerializeField] private GameObject skeleton;
        [SerializeField] private Transform checkPoint;

        public override void OnCollision()
        {
            skeleton.SetActive(true);
            // Turning the collider off after the first touch keeps the skeleton and teleport from
            // repeating.
            GetComponent<Collider2D>().enabled = false;
            // Fall
            PlatformingCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
            AudioController.Instance.PlaySound("tvglitch");
            PlatformerController.instance.transform.position = checkPoint.position;
            PlatformingCameraController.instance.UpdatePosition();
            PlatformingCameraController.instance.MoveDirectlyToIntendedPosition();
        }
    }
}
