using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Speaker whose voice keeps changing while it talks: after each letter the next voice blip is
/// taken at random from its list of voices, so a possessed character wavers between voices.
/// </summary>
public class VoiceChangingDialogue : HumanDialogue
{
    [Header("Changing Voice")]
    [SerializeField] private List<string> voiceIds = new List<string>();

    protected override DialogueBubble InstantiateBubble()
    {
        // Hooked after the base handlers, so the letter just shown keeps its voice and the change
        // applies from the next letter.
        var bubble = base.InstantiateBubble();

        bubble.text.DisplayCharacter += OnVoiceCharacterDisplayed;

        return bubble;
    }

    public override void OnMessageEnded()
    {
        if (currentBubble != null)
        {
            currentBubble.text.DisplayCharacter -= OnVoiceCharacterDisplayed;
        }

        base.OnMessageEnded();
    }

    /// <summary>
    /// Picks the voice for the next letter; with no voices listed the speaker keeps its own.
    /// </summary>
    private void OnVoiceCharacterDisplayed(string message, int index)
    {
        if (voiceIds.Count > 0)
        {
            SetVoiceId(voiceIds[Random.Range(0, voiceIds.Count)]);
        }
    }
}
