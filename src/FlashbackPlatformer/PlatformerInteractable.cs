/*
 * Subclass of InteractableObject that adds no members of its own.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class PlatformerInteractable : InteractableObject
	{
		
	}
}
