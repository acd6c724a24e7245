/*
 * Lets the selected character move between inside and outside through a door volume. It shows the
 * enter-door hint while the character is in the volume. On the EnterDoor button it flips the
 * character's outside flag, its footstep set and the camera zoom.
 */
using UnityEngine;

public class MoveOutsideVolume : CharacterCollisionVolume
{
    [SerializeField]
    private FootstepSounds insideFootsteps;
    [SerializeField]
    private FootstepSounds outsideFootsteps;

    protected override void OnCharacterCollision(Character character)
    {
        ControlsHintManager.instance.ShowEnterDoorEnabled(true);
        ControlsHintManager.instance.ShowEnterDoor(true);
    }

    protected override void OnCharacterExit(Character character)
    {
        ControlsHintManager.instance.ShowEnterDoor(false);
    }

    private void Transition()
    {
        Character character = CharacterSelector.instance.currentCharacter;
        bool goingOutside = !character.Outside;

        if (character.animationController != null)
            character.animationController.footstepSound = goingOutside ? outsideFootsteps : insideFootsteps;

        character.SetOutside(goingOutside);

        // Outside uses zoom 4, inside 4.5.
        TavernCameraController.instance.SetZoom(goingOutside ? 4 : 4.5f, 2);
    }

    private void Update()
    {
        if (InGameOptions.Paused)
            return;

        // The inherited outsideVolume flag is matched to the current character each frame, before
        // the volume check runs.
        outsideVolume = CharacterSelector.instance.currentCharacter.Outside;

        if (SelectedCharacterInVolume() && !DialogueHandler.instance.interactionOccurring)
        {
            if (Input.GetButtonDown("EnterDoor"))
            {
                Transition();
            }
        }
    }
}
