/*
 * A trigger volume that advances one character type's saved progression when that character
 * touches it, and removes itself whenever that progression falls outside an inclusive range.
 */
using UnityEngine;

public class IncrementProgressVolume : CharacterCollisionVolume
{
    [SerializeField]
    private Character.Type characterToProgress;
    [SerializeField]
    private int hideIfBelow;
    [SerializeField]
    private int hideIfAbove;

    void Start()
    {
        CheckForHide();
    }

    void CheckForHide()
    {
        // This needs a progression entry for the type, since Find returns null when there is none.
        int progress = GameData.GetCharacterProgression(characterToProgress).progress;
        // Example: with both bounds at 1 and progress at 1, the volume stays; one touch raises
        // progress to 2 and destroys it, so it fires once.
        if (progress < hideIfBelow || progress > hideIfAbove)
            Destroy(gameObject);
    }

    protected override void OnCharacterCollision(Character character)
    {
        if (character.type == characterToProgress)
        {
            GameData.IncrementCharacterProgression(character.type);
            CheckForHide();
        }
    }


}
