/*
 * The base for spacemarine interactables; BlockShooting returns true unless a subclass overrides
 * it.
 */
using UnityEngine;

namespace FlashbackSpacemarine
{
	public class SpacemarineInteractable : InteractableObject
	{
        public virtual bool BlockShooting()
        {
            return true;
        }
    }
}
