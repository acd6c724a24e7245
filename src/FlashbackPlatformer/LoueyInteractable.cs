/*
 * Plays a sound each time the cursor enters the object.
 */
using UnityEngine;

namespace FlashbackPlatformer
{
	public class LoueyInteractable : InteractableObject
	{
		public override void OnCursorEnter()
		{
			AudioController.Instance.PlaySound("whee");
		}
	}
}
