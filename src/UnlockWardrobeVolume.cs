/*
 * When the Sorceress enters, waits until no dialogue interaction is running and then unlocks the
 * wardrobe; other character types do nothing.
 */
using System.Collections;
using UnityEngine;
using System;

public class UnlockWardrobeVolume : CharacterCollisionVolume
{
    [SerializeField]
    private CupboardInteractable wardrobe;

    protected override void OnCharacterCollision(Character character)
    {
        if (character.type == Character.Type.Sorceress)
            StartCoroutine(WaitForDialogueEnd());
    }

    private IEnumerator WaitForDialogueEnd()
    {
        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        wardrobe.Unlock();
    }
}
