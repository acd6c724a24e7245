/*
 * Opening this door plays a glitch sound and moves the selected character into the door's room at
 * the paired door's x position.
 */
using UnityEngine;

public class PortalDoor : DoorVolume
{
    protected override void OpenDoor()
    {
        AudioController.Instance.PlaySound("tvglitch");
        Transport();
    }

    public void Transport()
    {
        WorldManager.instance.InstantEnterRoom(room, true);

        CharacterSelector.instance.currentCharacter.EnterRoom(room);

        Vector3 originalPos = CharacterSelector.instance.currentCharacter.transform.position;
        // Only x changes; the character keeps its height.
        CharacterSelector.instance.currentCharacter.transform.position = new Vector2(correspondingDoor.transform.position.x, originalPos.y);

        TavernCameraController.instance.SetFollowCharacterPosition();
        // Runs after the move, so the camera jumps to the new position instead of panning.
        TavernCameraController.instance.MoveDirectlyToIntendedPosition();
    }
}
