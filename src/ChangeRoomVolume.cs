/*
 * Moves a character into the configured room when it enters the volume, and does nothing if the
 * character is already there.
 */
using UnityEngine;

public class ChangeRoomVolume : CharacterCollisionVolume
{
	[SerializeField]
	private Room room;

	[SerializeField]
	private bool nonFloorTransition;

	[SerializeField]
	private Vector2 positionBump;

    protected override void OnCharacterCollision(Character character)
	{
		ChangeRoom (character);
    }

	public void ChangeRoom(Character character) {
		if (character.currentRoom != room)
		{
			// Door-like path: moves the selected character, not necessarily the colliding one,
			// then shifts it by positionBump; a bump of (0, -1) puts it one unit lower.
			if (nonFloorTransition) {
				CharacterSelector.instance.currentCharacter.EnterRoom (room);
				WorldManager.instance.GoToRoomThroughDoor (room);
				CharacterMovement movement = CharacterSelector.instance.currentCharacter.Movement;
				movement.SetPosition((Vector2)movement.transform.position + positionBump);
			} else {
				// Floor path: leaves the old room, if there is one, before entering the new one.
				if (character.currentRoom) {
					WorldManager.instance.ExitRoom (character.currentRoom);
				}
				character.currentRoom = room;
				WorldManager.instance.EnterRoom (room, true);
			}
		}
	}
}
