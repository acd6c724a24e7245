/*
 * Blocks one horizontal direction of a character's movement while the character is inside the
 * volume, and clears the block on exit; the serialized Direction picks left or right.
 */
using UnityEngine;

public class StopMovementVolume : CharacterCollisionVolume
{
    private enum Direction
    {
        Left,
        Right
    }

    [SerializeField]
    private Direction stopMovement;

    protected override void OnCharacterCollision(Character character)
    {
        SetCharacterMovementBlocked(character.Movement, true);
    }

    protected override void OnCharacterExit(Character character)
    {
        SetCharacterMovementBlocked(character.Movement, false);
    }

    private void SetCharacterMovementBlocked(CharacterMovement movement, bool blocked)
    {
        // Any value other than Left blocks rightward movement.
        if (stopMovement == Direction.Left)
        {
            movement.leftMovementBlocked = blocked;
        }
        else
        {
            movement.rightMovementBlocked = blocked;
        }
    }
}
