/*
 * Secret slot that opens once every lamp in onLamps is lit and every lamp in offLamps is unlit,
 * checked each unpaused frame while closed.
 */
using UnityEngine;
using System.Collections.Generic;

public class LampPuzzleSecretSlot : SecretSlotInteractable
{
	[SerializeField] private List<TavernLampInteractable> onLamps;
	[SerializeField] private List<TavernLampInteractable> offLamps;

	private void Update()
	{
		if (InGameOptions.Paused)
			return;
		
		if (!open)
		{
			CheckCompleted();
		}
	}

	private void CheckCompleted ()
	{
		// With both lists empty this stays true, so the slot opens on the first frame.
		bool wasCompleted = true;

		foreach (TavernLampInteractable l in onLamps)
		{
			if (!l.on)
				wasCompleted = false;
		}
		foreach (TavernLampInteractable l in offLamps)
		{
			if (l.on)
				wasCompleted = false;
		}

		if (wasCompleted)
		{
			SetOpen(false);
		}
	}
}
