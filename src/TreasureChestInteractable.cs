/*
 * A locked chest. Clicking it while holding an object named CellarChestKey runs a dialogue, waits
 * for it to finish, and then starts the Platformer flashback and plays the open animation. Any
 * other click plays the locked animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TreasureChestInteractable : EnvironmentInteractable {
    [SerializeField] private Animation anim;

    public override void OnCursorSelectEnd() {
        var item = CharacterSelector.instance.currentCharacter.heldObject;

        // The key is recognised by its GameObject name, not by a reference.
        if (item != null && item.name == "CellarChestKey") {
            StartCoroutine(PlatformerFlashbackSequence());
        }
        else
            anim.Play("treasurechest_locked");
    }

    private IEnumerator PlatformerFlashbackSequence() {
        CharacterSelector.instance.currentCharacter.Movement.enabled = false;
        List<DialogueSpeaker> speaker = new List<DialogueSpeaker> { CharacterSelector.instance.currentCharacter.Dialogue };
        DialogueHandler.instance.RunEventById("PlatformerOpenChest", speaker);
        DialogueHandler.instance.doNotZoomOut = true;
        // Polls once per end of frame until the dialogue interaction is over.
        while (DialogueHandler.instance.interactionOccurring)
            yield return new WaitForEndOfFrame();

        // Disabled again after the dialogue, so movement is off for the wait and the flashback
        // whatever the dialogue changed.
        CharacterSelector.instance.currentCharacter.Movement.enabled = false;
        yield return new WaitForSeconds(1);
        FlashbackManager.instance.StartFlashback(Character.Type.Platformer, false);
        anim.Play("treasurechest_open");

        yield break;
    }
}
