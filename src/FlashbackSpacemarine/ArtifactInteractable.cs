/*
 * A pickup interactable: when the cursor selection ends, the player's right hand switches to the
 * artifact-holding sprite and the artifact object is deactivated.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class ArtifactInteractable : SpacemarineInteractable
    {
        [SerializeField] Sprite holdingArtifactHand;

        public override CursorType GetInteractionType()
        {
            return CursorType.Pickup;
        }

        public override void OnCursorSelectEnd()
        {
            Player.instance.Humanoid.SetRightHandSprite(holdingArtifactHand);
            gameObject.SetActive(false);
		}
    }
}
