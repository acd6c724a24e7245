/*
 * NPC that runs its dialogue, then switches itself off with a sound once that dialogue has
 * finished.
 */
using UnityEngine;

public class HologramNPCInteractable : NPCInteractable
{
	public override void OnCursorSelectEnd()
	{
		base.OnCursorSelectEnd();
		// The check is polled until no dialogue interaction is running, then the object
		// deactivates.
		CustomCoroutine.WaitOnConditionThenExecute(() => !DialogueHandler.instance.interactionOccurring, delegate
		{
			base.gameObject.SetActive(value: false);
			AudioController.Instance.PlaySound("Hologram_On");
		});
	}
}
