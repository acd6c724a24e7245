/*
 * One-time machine gun pickup that can be collected only after the survivor flashback flag is set.
 * Picking it up hides it and sets MachineGunFound, so Start hides it on later loads. It also drops
 * whatever the character held into the nearest slot, shows grab particles for three seconds and
 * runs the pickup dialogue half a second later.
 */
using UnityEngine;
using DG.Tweening;

public class MachineGunInteractable : InteractableObject
{
	[SerializeField] private GameObject grabParticles;

	void Start()
	{
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.MachineGunFound))
		{
			gameObject.SetActive(false);
		}
	}

	public override CursorType GetInteractionType()
	{
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted))
			return CursorType.Pickup;
		return CursorType.Default;
	}

	public override int GetPriority()
	{
		return 10;
	}

	public override void OnCursorSelectEnd()
	{
		if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted))
		{
			AudioController.Instance.PlaySoundMuffled("Orb_Lofi All", 800);
			gameObject.SetActive(false);
			GameData.SetFlagValue(GameData.MainProgressFlag.MachineGunFound, true);

			ItemManager.instance.DropHeldItemInNearestSlot(CharacterSelector.instance.currentCharacter);
			grabParticles.SetActive(true);
			Destroy(grabParticles, 3f);
			CustomCoroutine.WaitThenExecute(0.5f, OnPickupDialogue);
		}
	}

	private void OnPickupDialogue()
	{
		DialogueHandler.instance.RunEventForCurrentCharacter("LazarusPickupLMG");
	}
}
