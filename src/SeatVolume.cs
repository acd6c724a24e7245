/*
 * Lets the selected character sit on this seat with the EnterDoor button while in the volume. The
 * character's type must not be Other, and no character may already hold the seat. The seat can
 * optionally force which way the character faces.
 */
using UnityEngine;

public class SeatVolume : CharacterCollisionVolume
{
    [SerializeField]
    private bool forceFacing;
    [SerializeField]
    private Facing facing;

    private void Update()
    {
        if (InGameOptions.Paused)
            return;

        if (SelectedCharacterInVolume())
        {
            if (CharacterSelector.instance.currentCharacter.type != Character.Type.Other && CanSit() && Input.GetButtonDown("EnterDoor"))
            {
                CharacterSelector.instance.currentCharacter.animationController.Sit(this, false);
                AudioController.Instance.PlaySound("Barstool_Sit");
                if (forceFacing)
                {
                    Facing sitFacing = facing;
                    if (CharacterSelector.instance.currentCharacter.animationController.flipSittingAnimation)
                    {
                        // Characters with a flipped sitting animation get the opposite facing, so
                        // a seat set to Left turns them Right.
                        sitFacing = (facing == Facing.Left) ? Facing.Right : Facing.Left;
                    }
                    CharacterSelector.instance.currentCharacter.animationController.SetFacing(sitFacing);
                }
            }
        }
    }

    /// <summary>
    /// True only when no character's animation controller has this seat as its Seat; with no
    /// characters it is true.
    /// </summary>
    public bool CanSit()
    {
        bool canSeat = true;
        foreach (Character character in CharacterSelector.instance.Characters)
        {
            if (character.animationController.Seat == this)
            {
                canSeat = false;
            }
        }

        return canSeat;
    }
}
