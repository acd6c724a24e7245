/*
 * Plays the object's Animation once when it is selected, then disables its collider and this
 * component and plays the configured sound. The cursor type shown defaults to Action but can be
 * set per object.
 */
using UnityEngine;

namespace FlashbackSorceress
{
    public class OverworldAnimationInteractable : InteractableObject
    {
        [SerializeField] private string soundId;

        [SerializeField] private CursorType cursorType = CursorType.Action;

        public override CursorType GetInteractionType()
        {
            return cursorType;
        }

        public override void OnCursorSelectStart()
        {
            GetComponent<Animation>().Play();
            GetComponent<Collider2D>().enabled = false;
            this.enabled = false;

            AudioController.Instance.PlaySound(soundId);
        }
    }
}
