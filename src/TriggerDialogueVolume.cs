/*
 * Starts a dialogue between the current character and otherSpeaker when the volume is entered,
 * optionally locking movement. After the interaction ends, it can unlock movement and, one second
 * later, play a sound and start a flashback of triggerFlashbackType.
 */
using System.Collections;
using UnityEngine;
using System;

public class TriggerDialogueVolume : CharacterCollisionVolume
{
    public DialogueSpeaker otherSpeaker;
    public bool lockPlayerMovement;
    public bool unlockMovementAfter;
    public bool allowCameraMovement;
    public bool triggerFlashback;
    public string triggerFlashbackSound;
    public Character.Type triggerFlashbackType;

    protected override void OnCharacterCollision(Character character)
    {
        Character curChar = CharacterSelector.instance.currentCharacter;
        // Both directions take lockPlayerMovement, so a false value also clears any existing
        // block.
        curChar.Movement.leftMovementBlocked = curChar.Movement.rightMovementBlocked = lockPlayerMovement;
        // moveDuringDialogue is swapped only around CheckForInteraction and then restored, so
        // allowCameraMovement affects only how this dialogue starts.
        bool defaultMoveDuringDialogue = DialogueHandler.instance.moveDuringDialogue;
        DialogueHandler.instance.moveDuringDialogue = allowCameraMovement;
        DialogueHandler.instance.CheckForInteraction(new System.Collections.Generic.List<DialogueSpeaker>() { curChar.GetComponent<DialogueSpeaker>(), otherSpeaker });
        DialogueHandler.instance.moveDuringDialogue = defaultMoveDuringDialogue;
        StartCoroutine(WaitForEndOfDialogue());
    }

    private IEnumerator WaitForEndOfDialogue()
    {
        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
        if (unlockMovementAfter)
        {
            Character curChar = CharacterSelector.instance.currentCharacter;
            curChar.Movement.leftMovementBlocked = curChar.Movement.rightMovementBlocked = false; ;
        }
        if (triggerFlashback)
        {
            yield return new WaitForSeconds(1);
            // A null or empty sound name skips the sound but still starts the flashback.
            if (!string.IsNullOrEmpty(triggerFlashbackSound))
                AudioController.Instance.PlaySoundWithPitch(triggerFlashbackSound, 1.0f, 0.5f);
            FlashbackManager.instance.StartFlashback(triggerFlashbackType, true);
        }
    }
}
