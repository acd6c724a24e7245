/*
 * Plays a SequentialText without a DialogueSpeaker and reacts to its events. Each shown character
 * plays a non-positional voice blip at random pitch and toggles the face's mouth. Emotion codes
 * set the face, and the end event closes the mouth and clears IsSpeaking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This is a once per scene dialogue that doesn't require a speaker to speak.
public class StaticTextDialogue : MonoBehaviour
{
    public SequentialText staticText;
    public bool IsSpeaking { get; set; }

    [SerializeField] private string voiceSound;
    [SerializeField] private CharacterFace face;
    
    private void Start()
    {
        // Subscriptions happen in Start, so a message played earlier raises events with no handler
        // here.
        staticText.DisplayCharacter += OnCharacterDisplayed;
        staticText.EndMessage += OnMessageEnded;
        
        staticText.EmotionChange += OnEmotionChanged;
    }

    public void SpeakMessage(string message)
    {
        IsSpeaking = true;
        
        StartCoroutine(PlayMessage(message));
    }

    /// <summary>
    /// Only waits for typing to finish; IsSpeaking stays true until EndMessage, which can come
    /// later after a confirm press.
    /// </summary>
    IEnumerator PlayMessage(string message)
    {
        staticText.PlayMessage(message);

        while (staticText.typing)
        {
            yield return new WaitForEndOfFrame();
        }
    }
    
    private void OnEmotionChanged(CharacterFace.Emotion emotion)
    {
        if (face != null)
        {
            face.SetEmotion(emotion);
        }
    }
    
    private void OnCharacterDisplayed(string message, int index)
    {
        // Integer Range excludes 105, so pitch falls between 0.95 and 1.04.
        float randomness = UnityEngine.Random.Range(95, 105) * 0.01f;

        AudioController.Instance.PlaySoundAtLimitedFrequency(voiceSound, 0.05f, randomness, 1f, string.Empty);

        // Voice willl not be positional.
        // Reverb zones only work on positional sounds.
        
        if (face != null)
        {
            face.mouth.ToggleMouthOpen();
        }
    }
    
    private void OnMessageEnded()
    {
        if (face != null)
        {
            face.mouth.CloseMouth();
        }

        IsSpeaking = false;
    }
}
