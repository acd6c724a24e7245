/*
 * Admits a character only when the base door rules allow it and the linked puzzle projector
 * reports Blocked.
 */
using UnityEngine;

public class HoloLockedDoor : DoorVolume {
	[SerializeField]
	private PuzzleHoloProjector projector;

	protected override bool CharacterCanEnter(){
		return 
			base.CharacterCanEnter() && projector.Blocked;
	}
}
