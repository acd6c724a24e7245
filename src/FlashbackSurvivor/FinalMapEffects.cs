/*
 * Every unpaused frame, chromatic aberration, camera zoom and camera rotation are scaled by how
 * far up the player has moved between two markers.
 */
namespace FlashbackSurvivor
{
    using UnityEngine;

    public class FinalMapEffects : MonoBehaviour
    {
        [SerializeField]
        private Transform startMarker = default;

        [SerializeField]
        private Transform endMarker = default;

        [SerializeField]
        private LerpChromaticAbberation abberation = default;

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // This is 0 at the start marker's height and 1 at the end marker's; it is not clamped,
            // so positions past either marker push the effects beyond that range.
            var progressPercent = (PlayerMapMovement.instance.transform.position.y - startMarker.position.y) / (endMarker.position.y - startMarker.position.y);

            // At 0.5 this gives aberration 10, frequency 0.25 and zoom 5, and the rotation
            // multiplier on the player's offset x + 0.25 becomes 3.
            abberation.baseAberration = 5f + (10f * progressPercent);
            abberation.originalFrequency = 0.4f - (0.3f * progressPercent);

            MapCameraController.instance.SetZoom(4f + (2f * progressPercent), 5f);
            MapCameraController.instance.SetRotation((PlayerMapMovement.instance.transform.position.x + 0.25f) * (2 + (2f * progressPercent)), 5f);
        }
    }
}
