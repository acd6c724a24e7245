/*
 * Shows one grid square's state. Both icons are hidden for an empty slot. An incomplete block
 * shows the disconnected icon with its DisconnectedSprite, and a completed one shows the connected
 * icon with its IconSprite.
 */
using UnityEngine;

namespace FlashbackFPP
{
	public class SlotGridSquare : MonoBehaviour
	{
		[SerializeField] SpriteRenderer disconnectedIcon;
		[SerializeField] SpriteRenderer connectedIcon;

		public void MatchBlock(CodeBlock block)
		{
			disconnectedIcon.gameObject.SetActive(block != null && !block.Completed);
			connectedIcon.gameObject.SetActive(block != null && block.Completed);
			if (block != null)
			{
				if (block.Completed)
				{
					connectedIcon.sprite = block.IconSprite;
				}
				else
				{
					disconnectedIcon.sprite = block.DisconnectedSprite;
				}
			}
		}
	}
}
