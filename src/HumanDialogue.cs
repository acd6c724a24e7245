using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Speaker with a face and mouth whose bubble events drive voice blips, mouth flaps, emotions and
/// animation triggers.
/// </summary>
public class HumanDialogue : DialogueSpeaker
{
    
    #region Unity Methods

    public Vector2 BubbleOffset { set { bubbleOffset = value; } }
    [SerializeField] protected Vector2 bubbleOffset = default;

    [Header("Character References")]
    public CharacterFace face;
    public CharacterMouth mouth;

    [SerializeField] private Transform dialogueBubbleParent = default;
    [SerializeField] private bool matchParentRotation = default;
    
    [SerializeField] protected bool lookAtOtherSpeaker = true;
    
    /// <summary>
    /// Get the world space that dialogue bubbles focus on.
    /// </summary>
    /// <returns>The face's world position.</returns>
    public override Vector2 GetFocalPoint()
    {
        return face.transform.position;
    }
    
    /// <summary>
    /// Only the first actor is tracked; any further actors in the list are ignored.
    /// </summary>
    public override void StartDialogueWithActors(List<DialogueSpeaker> otherActors)
    {
        // At this time there are always one or zero speakers.

        if (otherActors.Count > 0)
        {
            var headRotator = GetComponentInChildren<HeadRotator>();

            if (headRotator != null && lookAtOtherSpeaker)
            {
                headRotator.TrackSpecificTarget(otherActors[0].transform);
            }
        }
    }

    public override void Interrupt(bool immediate = false)
    {
        // Runs the normal end-of-message path first, so the mouth closes and bubble events are
        // unhooked before the bubble is destroyed.
        OnMessageEnded();

        if (immediate && currentBubble != null)
        {
            Destroy(currentBubble.gameObject);
        }
    }

    #endregion

    #region Member Methods

    /// <summary>
    /// Use when the character is instantiated, or scene loaded.
    /// </summary>
    public void ReFindFaceAndMouth()
    {
        face = transform.GetComponentInChildren<CharacterFace>();
        mouth = transform.GetComponentInChildren<CharacterMouth>();
    }
    
    public void SetVoiceId(string newId)
    {
        voiceSoundId = newId;
    }

    #endregion

    #region Events

    /// <summary>
    /// Creates a dialogue bubble at a certain offset.
    /// </summary>
    /// <returns>The reference for the dialogue bubble.</returns>
    protected override DialogueBubble InstantiateBubble()
    {
        // The offset is added to whatever local position the base placed the bubble at, e.g. (0,2)
        // plus offset (1,0.5) gives (1,2.5).
        var bubble = base.InstantiateBubble();

        if (bubbleOffset != Vector2.zero)
        {
            bubble.SetPosition(bubble.transform.localPosition + (Vector3)bubbleOffset);
        }

        AssignBubbleEvents(bubble);
        
        if (fontOverride != null)
        {
            bubble.SetFontAsset(fontOverride);
        }

        if (dialogueBubbleParent != null)
        {
            // Reparenting changes the local frame, so the position is applied again below in the
            // new parent's space.
            bubble.transform.SetParent(dialogueBubbleParent);
            
            //Because the bubble messes with it each time it fades.
            bubble.SetPosition(bubble.transform.localPosition);

            if (matchParentRotation)
            {
                bubble.transform.localRotation = Quaternion.identity;
            }
            else
            {
                // Without matching the parent's rotation, the bubble keeps a fixed rotation
                // instead of turning with the parent.
                bubble.fixedRotation = true;
            }
        }

        return bubble;
    }

    // Important. The following section controls all the events in which dialogue speakers speak.
    
    protected void AssignBubbleEvents(DialogueBubble bubble)
    {
        // Every handler added here must be removed in ClearBubbleEvents, or a reused text would
        // fire into this speaker after the message ends.
        bubble.text.DisplayCharacter += OnCharacterDisplayed;
        bubble.text.EndMessage += OnMessageEnded;

        bubble.text.EmotionChange += OnEmotionChanged;
        bubble.text.NewAnimationEvent += OnAnimationEvent;
        bubble.text.ImageDisplayed += OnImageDisplayed;

        bubble.text.VoiceChange += OnVoiceChanged;
    }

    private void ClearBubbleEvents(DialogueBubble bubble)
    {
        bubble.text.DisplayCharacter -= OnCharacterDisplayed;
        bubble.text.EndMessage -= OnMessageEnded;

        bubble.text.EmotionChange -= OnEmotionChanged;
        bubble.text.NewAnimationEvent -= OnAnimationEvent;
        bubble.text.ImageDisplayed -= OnImageDisplayed;

        bubble.text.VoiceChange -= OnVoiceChanged;
    }

    /// <summary>
    /// Create a single voice sound effect.
    /// </summary>
    /// <returns>The reference to the audio source.</returns>
    private AudioSource CreateVoiceAudio()
    {
        // 1 is really low.
        // 99 is also really low.
        // 100 is normal.
        // 130 is super high.
        // 170 is super duper high.
        // 200 max.
        float randomness = Random.Range(95, 105) * 0.01f;

        // With cracking on, roughly one letter in ten gets a 0.2 pitch jump.
        float randomCrackAmount = (voiceCracking && Random.value > 0.9f) ? 0.2f : 0f;

        // Pitch is about 1 (0.95 to 1.04 from the integer range) plus the fixed shift, the crack
        // and the rising question lilt.
        float randomVoicePitch =
            randomness +
            voicePitchShift +
            randomCrackAmount +
            voiceLiltPitch;
        
        AudioSource audio = null;
        
        // Speaking through a bubble.
        if (currentBubble != null)
        {
            // Bubble speech is non-positional and uses the bubble's per-message volume set by the
            // [v] code.
            audio = AudioController.Instance.PlaySoundAtLimitedFrequency(voiceSoundId, 0.065f, randomVoicePitch, currentBubble.text.voiceVolume + volumeShift,
                string.Empty);
        }
        else // Speaking without a bubble, so the voice is positional.
        {
            // Without a bubble the blip rate limit matches the mouth toggle interval, so sound and
            // mouth stay in step.
            audio = AudioController.Instance.PlaySoundAtLimitedFrequency(voiceSoundId, MIN_MOUTH_SPEED, randomVoicePitch, 0.15f + volumeShift, string.Empty);

            if (audio != null)
            {
                // Set up the positional audio.
                audio.transform.position = this.transform.position + Vector3.forward * -10f; // Sound range is in 3D, so the source is moved along the depth axis.
                audio.spatialBlend = 1f; // Full positional audio.
                audio.maxDistance = 7.5f; // About 16.5ft max audio distance.
                audio.rolloffMode = AudioRolloffMode.Linear;
            }
            // Reverb zone for the room is applied from this, so this is how the scene reverp is created.
        }

        if (audio != null)
        {
            // Reverb mix is set on both paths; only the positional path gets room reverb from
            // reverb zones.
            audio.reverbZoneMix = reverbMix;

            if (currentBubble != null && currentBubble.voiceMixerGroup != null)
            {
                audio.outputAudioMixerGroup = currentBubble.voiceMixerGroup;
            }
        }

        return audio;
    }

    /// <summary>
    /// Raises pitch on each letter near a question mark and resets it otherwise, so a question
    /// rises toward its end.
    /// </summary>
    private void HandleVoiceLilt(string message, int index)
    {
        if (!string.IsNullOrEmpty(message))
        {
            // Condition 1) The next character is a question mark and this one is not currently a question mark.
            // Condition 2) The next character is a space, and the one after that is a question mark.
            bool nextCharacterIsQuestionMark = false;
        
            // Checks the current character and the one after it; indexes past the end of the
            // message are skipped.
            for (int i = index; i < index + 2; i++)
            {
                if (message.Length > i)
                {
                    if (message[i] == '?')
                    {
                        nextCharacterIsQuestionMark = true;
                    }
                }
            }

            if (nextCharacterIsQuestionMark) // Condition 1.
            {
                voiceLiltPitch += 0.035f;
            }
            else
            {
                // Any letter not near a question mark drops the lilt straight back to zero rather
                // than easing down.
                voiceLiltPitch = 0;
            }
        }
    }
    
    [Header("Text Parameters")]
    [SerializeField] private TMP_FontAsset fontOverride = default;
    [SerializeField] private float reverbMix = 1f;

    /// <summary>
    /// Anytime a character is displayed run one of these.
    /// </summary>
    /// <param name="message">What the character's whole message is.</param>
    /// <param name="index">What index in the string that the character was on.</param>
    public void OnCharacterDisplayed(string message, int index)
    {
        // Lilt must update before the audio is created, since CreateVoiceAudio reads
        // voiceLiltPitch.
        HandleVoiceLilt(message, index);
        
        AudioSource audio = CreateVoiceAudio();

        if (muffledVoice && audio != null)
        {
            // A new filter is added to each returned audio source when the voice is muffled,
            // cutting highs above 400 Hz.
            var filter = audio.gameObject.AddComponent<AudioLowPassFilter>();

            filter.cutoffFrequency = 400f;
        }
        
        // Mouth flaps are throttled to at most one toggle per 0.05 s of level time, however fast
        // letters arrive.
        if (mouth != null && Time.timeSinceLevelLoad - lastMouthTime > MIN_MOUTH_SPEED)
        {
            mouth.ToggleMouthOpen();

            lastMouthTime = Time.timeSinceLevelLoad;
        }
    }

    private float lastMouthTime = 0f;
    private const float MIN_MOUTH_SPEED = 0.05f;
    
    public virtual void OnMessageEnded()
    {
        if (face != null && mouth != null)
        {
            mouth.CloseMouth();
        }
        
        // Events are cleared after DestroyBubble, so the bubble's own teardown can still reach
        // these handlers.
        if (currentBubble != null && !ReferenceEquals(currentBubble, null))
        {
            currentBubble.DestroyBubble(false);

            ClearBubbleEvents(currentBubble);
        }

        // Callers such as looping dialogue poll this flag to start the next line.
        isSpeaking = false;
    }

    [Header("Voice Parameters")]
    [SerializeField] private float voicePitchShift = 0f; // Used for characters with regularly different voices.
    [SerializeField] private float volumeShift = 0f;
    [SerializeField] private bool voiceCracking = false; // Grunton gets this true.
    [SerializeField] private bool muffledVoice;
    [SerializeField] protected string voiceSoundId;

    private float voiceLiltPitch;

    private void OnVoiceChanged(string voiceSoundId)
    {
        SetVoiceId(voiceSoundId);
    }

    private void OnImageDisplayed(string image)
    {
        // Like the other handlers, this one checks for a mouth first.
        if (mouth != null)
        {
            mouth.OpenMouth();
        }
    }

    private void OnEmotionChanged(CharacterFace.Emotion emotion)
    {
        if (face != null)
        {
            face.SetEmotion(emotion);
        }
    }

    private void OnAnimationEvent(string eventId)
    {
        // Both a named method on the controller and an Animator trigger of the same name are
        // fired, so one code can drive either.
        CharacterAnimationController controller = GetComponentInChildren<CharacterAnimationController>();

        if (controller != null)
        {
            controller.SendMessage(eventId);
        }

        Animator animatorController = GetComponentInChildren<Animator>();

        if (animatorController != null)
        {
            animatorController.SetTrigger(eventId);
        }
    }

    #endregion
}
