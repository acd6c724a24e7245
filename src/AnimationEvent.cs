/*
 * Plays an Animation when the VisualEvent becomes visible, optionally starts a dialogue event for
 * the current character, and on completion disables the animation and can hide its object.
 */
using UnityEngine;

public class AnimationEvent : VisualEvent {

    [SerializeField]
    private Animation anim;
    [SerializeField]
    private string dialogueId;
    [SerializeField]
    private bool deactivateAnimOnComplete;

    protected override void OnBecomeVisible()
    {
        anim.Play();

        // An empty or unset dialogueId plays the animation with no dialogue.
        if (!string.IsNullOrEmpty(dialogueId))
            DialogueHandler.instance.RunEventForCurrentCharacter(dialogueId);
    }

    protected override void CompleteEvent()
    {
        anim.enabled = false;
        eventStarted = true;
        if (deactivateAnimOnComplete) { anim.gameObject.SetActive(false); }
    }

}
