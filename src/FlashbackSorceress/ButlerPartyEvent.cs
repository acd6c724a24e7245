/*
 * After the butler's party dialogue, glitches the screen, hides the butler and turns off this
 * object's box collider if it has one, then waits 1.5 s before the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
	public class ButlerPartyEvent : OverworldPartyEvent
	{
		[SerializeField] private GameObject butler;

		#region Inherited Functions
		protected override IEnumerator PostDialogue()
		{
			OverworldCameraController.instance.Effects.GlitchScreen(0.3f);
			AudioController.Instance.PlaySound("glitch");
			butler.gameObject.SetActive(false);
			BoxCollider2D collider = GetComponent<BoxCollider2D>();
			if (collider != null)
			{
				collider.enabled = false;
			}
			yield return new WaitForSeconds(1.5f);
		}
		#endregion
	}
}
