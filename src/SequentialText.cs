/*
 * Types a message into a TextMeshPro one character at a time while interpreting bracketed codes
 * that change speed, colour, voice, emotion, camera, music and sound, or pause or cut the line.
 * PlayMessage resets state, localizes the text and starts Type. Type first fills the box with
 * transparent copies of the plain text so the bubble already has its final size, then swaps each
 * placeholder for a coloured visible character. Speakers learn of each character, emotion, voice,
 * image and animation through events. EndMessage fires last, after a fresh confirm press when the
 * bubble responds to clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// [t:0.1] = standard time between letters
// [j] = jitter
// [v] = volume
// [p] = punch

[RequireComponent(typeof(TextMeshPro))]
public class SequentialText : MonoBehaviour
{
    /// <summary>
    /// Restored by SetToDefaults before every message.
    /// </summary>
    private const float DEFAULT_BUBBLE_JITTER = 0.015f;
    private const float DEFAULT_FREQUENCY = 0.075f;
    private const float DEFAULT_VOICE_VOLUME = 0.85f;

    /// <summary>
    /// Seconds an [i] code holds typing unless skipped.
    /// </summary>
    private const float IMAGE_WAIT_TIME = 2f;

    [SerializeField] private Color defaultColor = Color.black;
    [SerializeField] private SpriteRenderer continueTriangle = default;

    [HideInInspector] public bool punchBubble = false;
    /// <summary>
    /// True while Type runs its character loop; cleared before the confirm wait and by Clear.
    /// </summary>
    [HideInInspector] public bool typing;
    /// <summary>
    /// Seconds per character before the speed option scales it; set by [t] codes.
    /// </summary>
    [HideInInspector] public float characterFrequency = 0f;
    /// <summary>
    /// Read by speakers as their voice blip volume; [v] and [profanity] codes change it.
    /// </summary>
    [HideInInspector] public float voiceVolume = 0f;
    
    private TextMeshPro textMesh;
    private string message;

    private Color currentColor = Color.black;
    /// <summary>
    /// Ratio of unlocalized to localized non-space length; used only when [t:fixed] makes the speed
    /// option ignored.
    /// </summary>
    private float localizedLengthModifier = 1.0f;
    
    private CameraController camController;

    /// <summary>
    /// Once set, ends every remaining character and [w] wait, so the rest of the line appears at
    /// once.
    /// </summary>
    private bool skipToEnd = false;
    private bool ignoreSpeedOption = false;
    private bool ignoreTimescale = false;

    private static Dictionary<string, int> aff;
    

    public event Action<CharacterFace.Emotion> EmotionChange;

    public event Action<string> VoiceChange;

    public event Action<string> NewAnimationEvent;

    public event Action<string> ImageDisplayed;

    public event Action<string, int> DisplayCharacter;

    public event Action EndMessage;

    public event Action MessageInterrupted;

    /// <summary>
    /// When false, DoEndMessage raises EndMessage straight away without waiting for a confirm
    /// press.
    /// </summary>
    public bool BubbleRespondsToClicks { get; set; } = false;

    #region Unity Methods

    private void Awake()
    {
        textMesh = GetComponent<TextMeshPro>();
        currentColor = defaultColor;
    }

    public void PlayMessage(string message)
    {
        // Resetting also raises EmotionChange with Calm, so a listening face returns to calm at
        // the start of each message.
        SetToDefaults();

        this.message = Localization.LocalizeText(message);

        // Reformatting message if English => other language
        
        if (Localization.CurrentLanguage == Language.English)
        {
            localizedLengthModifier = 1f;
        }
        else
        {
            // Compares the unlocalized parameter with the localized field, spaces removed. For
            // example, 20 letters localized to 25 gives 0.8, shortening each fixed-speed delay so
            // the longer text takes about as long.
            localizedLengthModifier = (float) message.Replace(" ", string.Empty).Length / 
                                      (float) this.message.Replace(" ", string.Empty).Length;
        }

        // On an inactive object no coroutine starts, so nothing is typed and no EndMessage follows
        // for this message.
        if (textMesh.gameObject.activeInHierarchy)
        {
            StartCoroutine(Type());
        }
    }

    /// <summary>
    /// Stop the currently playing message.
    /// </summary>
    public void Clear()
    {
        // Stops Type and any pending DoEndMessage without raising EndMessage.
        StopAllCoroutines();

        typing = false;
        textMesh.text = string.Empty;
        message = string.Empty;
    }

    public void SkipToEnd()
    {
        // Reset to false by the next PlayMessage.
        skipToEnd = true;
    }
    
    #endregion
    #region Delegates

    private void ShowInterruptEffect()
    {
        // Stops the typing coroutines first so nothing is written after the dash.
        StopAllCoroutines();

        // Drops one transparent placeholder to make room for the dash, then strips angle-bracket
        // markup and recolours the whole text faded.
        RemoveFirstHiddenChar();
        textMesh.text += "-";
        textMesh.text = DialogueParser.GetUnformattedMessage(textMesh.text, "<", ">");
        textMesh.text = TextColorUtil.ColorString(textMesh.text, TextColorUtil.FADED_COLOR);
    }

    private void InterruptMessage()
    {
        ShowInterruptEffect();

        // Fires both events immediately, MessageInterrupted first, with no confirm wait.
        MessageInterrupted?.Invoke();

        EndMessage?.Invoke();
    }

    #endregion
    #region Methods

    private void SetToDefaults()
    {
        skipToEnd = false;
        ignoreSpeedOption = false;
        ignoreTimescale = false;
        currentColor = defaultColor;

        characterFrequency = DEFAULT_FREQUENCY;
        SetDialogueBubbleJitter(DEFAULT_BUBBLE_JITTER);
        voiceVolume = DEFAULT_VOICE_VOLUME;

        punchBubble = false;

        EmotionChange?.Invoke(CharacterFace.Emotion.Calm);
    }
    
    private IEnumerator ConsumeCode(string code)
    {
        // Branch order matters because codes match by prefix: [camzoom must be tested before [c,
        // [voice before [v, and [profanity before [p.
        if (code.StartsWith("[a"))
        {
            NewAnimationEvent?.Invoke(DialogueParser.GetStringValue(code, "a"));
        }
        else if (code.StartsWith("[camzoom"))
        {
            if (camController == null)
            {
                camController = FindObjectOfType<CameraController>();
            }

            if (camController != null)
            {
                // The x and y values become SetZoom's two arguments.
                var zoomValue = DialogueParser.GetVector2Value(code, "camzoom");

                camController.SetZoom(zoomValue.x, zoomValue.y);
            }
        }
        else if (code.StartsWith("[voice"))
        {
            // Set the voice.
            VoiceChange?.Invoke(DialogueParser.GetStringValue(code, "voice"));
        }
        else if (code.StartsWith("[i"))
        {
            string image = DialogueParser.GetStringValue(code, "i");

            // For other languages the bubble text is replaced by the image's localized string, and
            // one DisplayCharacter with "i" gives a single blip. A frequency of 0 then gives later
            // characters the 0.01 s minimum delay.
            if (Localization.CurrentLanguage == Language.English)
            {
                // Display an image in a text box as a message.
                ImageDisplayed?.Invoke(image);
            }
            else
            {
                // Do this if language is not English. 
                characterFrequency = 0f;
                textMesh.text = Localization.GetLocalizedStringForImage(image);
                DisplayCharacter?.Invoke("i", 0);
            }
            
            // The 2 s hold applies in every language; the skip key or skipToEnd removes it.
            if (!S6Debug.SkipKeyHeld() && !skipToEnd)
            {
                yield return new WaitForSeconds(IMAGE_WAIT_TIME);
            }
        }
        // Change emotion to the specified one.
        else if (code.StartsWith("[e"))
        {
            string emotionAsString = DialogueParser.GetStringValue(code, "e");
            // The name must match an Emotion member exactly; Enum.Parse throws otherwise.
            var newEmotion = (CharacterFace.Emotion) Enum.Parse(typeof(CharacterFace.Emotion), emotionAsString);
            
            EmotionChange?.Invoke(newEmotion);
        }
        else if (code.StartsWith("[w"))
        {
            float waitTime = DialogueParser.GetFloatValue(code, "w");

            if (!S6Debug.SkipKeyHeld())
            {
                float waitTimer = 0;
                // The wait shrinks only when the speed option is below tier 3. If the speed were
                // half of tier 3, [w:1] would wait 0.5 s; at or above tier 3 it waits the full
                // time.
                float waitAmount = waitTime * (Mathf.Min(GameOptions.DIALOGUE_TIERS[3], DialogueOptionSpeed()) / GameOptions.DIALOGUE_TIERS[3]);
                while (!skipToEnd && waitTimer < waitAmount)
                {
                    // Polling each frame instead of WaitForSeconds lets skipToEnd cut the wait
                    // short and [t:realtime] count unscaled time.
                    waitTimer += ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        else if (code.StartsWith("[j"))
        {
            float intensity = DialogueParser.GetFloatValue(code, "j");

            SetDialogueBubbleJitter(intensity);
        }
        else if (code.StartsWith("[t"))
        {
            // [t:fixed] and [t:realtime] are flags that leave the frequency unchanged. Any other
            // [t] sets it, and 0 means the default.
            if (code.Contains("fixed"))
            {
                ignoreSpeedOption = true;
            }
            else if (code.Contains("realtime"))
            {
                ignoreTimescale = true;
            }
            else
            {
                characterFrequency = DialogueParser.GetFloatValue(code, "t");

                if (characterFrequency == 0)
                {
                    characterFrequency = DEFAULT_FREQUENCY;
                }
            }
        }
        else if (code.StartsWith("[v"))
        {
            voiceVolume = DialogueParser.GetFloatValue(code, "v");
        }
        else if (code.StartsWith("[c"))
        {
            string colorCode = DialogueParser.GetStringValue(code, "c");

            // Unknown letters leave the colour unchanged.
            switch (colorCode)
            {
                case "F":
                    currentColor = TextColorUtil.FADED_COLOR;
                    break;
                
                case "R":
                    currentColor = TextColorUtil.RED_COLOR;
                    break;
                
                case "G":
                    currentColor = TextColorUtil.GREEN_COLOR;
                    break;
                
                case "P":
                    currentColor = TextColorUtil.PURPLE_COLOR;
                    break;
                
                case "U":
                    currentColor = TextColorUtil.BLUE_COLOR;
                    break;

                case "Y":
                    currentColor = TextColorUtil.GOLD_COLOR;
                    break;
                
                case "B":
                    currentColor = Color.black;
                    break;

                case "W":
                    currentColor = Color.white;
                    break;
            }
        }
        else if (code.StartsWith("[-"))
        {
            // The cut line stays shown until confirmed. The interrupt effect stops the running
            // coroutines, so DoEndMessage is started afresh to raise EndMessage.
            if (GameOptions.options.skippableDialogue)
            {
                ShowInterruptEffect();

                StartCoroutine(DoEndMessage());
            }
            else
            {
                // The message ends at once, and DialogueHandler is flagged as interrupted.
                InterruptMessage();
                
                DialogueHandler.instance.messageInterrupted = true;
            }
        }
        else if (code.StartsWith("[music"))
        {
            if (AudioController.Instance != null)
            {
                switch (DialogueParser.GetStringValue(code, "music"))
                {
                    case "P":
                        AudioController.Instance.PauseLoop();
                        break;
                    case "R":
                        // R and RF differ only in the argument passed to ResumeLoop.
                        AudioController.Instance.ResumeLoop(float.MaxValue);
                        break;
                    case "RF":
                        AudioController.Instance.ResumeLoop(1f);
                        break;
                }
            }
        }
        else if (code.StartsWith("[sound"))
        {
            if (AudioController.Instance != null)
            {
                AudioController.Instance.PlaySound(DialogueParser.GetStringValue(code, "sound"));
            }
        }
        else if (code.StartsWith("[profanity"))
        {
            if (AudioController.Instance != null)
            {
                switch (DialogueParser.GetStringValue(code, "profanity"))
                {
                    // S starts a bleeped section with a sound, a punch, a muted voice and red
                    // text. E ends it with voice volume 1 and black text. Both need an
                    // AudioController.
                    case "S":
                        AudioController.Instance.PlaySound("profanity");
                        punchBubble = true;
                        voiceVolume = 0f;
                        currentColor = TextColorUtil.RED_COLOR;
                        break;
                    
                    case "E":
                        voiceVolume = 1f;
                        currentColor = Color.black;
                        break;
                }
            }
        }
        else if (code.StartsWith("[p"))
        {
            // Stays on for the rest of the message; only SetToDefaults clears it.
            punchBubble = true;
        }
    }

    private void SetDialogueBubbleJitter(float intensity)
    {
        // The bubble is looked for two levels up; in any other hierarchy, jitter codes do nothing.
        if (transform.parent != null && transform.parent.parent != null)
        {
            DialogueBubble parentBubble = transform.parent.parent.GetComponent<DialogueBubble>();

            if (parentBubble != null)
            {
                parentBubble.jitterIntensity = intensity;
            }
        }
    }

    private void FillTextBoxWithHiddenChars(string message)
    {
        for (int i = 0; i < message.Length; i++)
        {
            // Each placeholder keeps the real glyph, so layout and bubble size match the finished
            // text while staying invisible.
            textMesh.text += TextColorUtil.ColorCharacter(message[i], new Color(0f, 0f, 0f, 0f));
        }
    }

    private int RemoveFirstHiddenChar()
    {
        // Finds the first transparent span; the 26 removed characters are treated as one span. The
        // returned index is where Type inserts the visible character, or -1 when none remain.
        int index = textMesh.text.IndexOf("<color=#00000000>");

        if (index >= 0)
        {
            textMesh.text = textMesh.text.Remove(index, 26);
        }

        return index;
    }

    private float DialogueOptionSpeed()
    {
        // Normally the player's speed option; under [t:fixed], the tier 3 speed scaled by
        // localizedLengthModifier.
        return ignoreSpeedOption ? GameOptions.DIALOGUE_TIERS[3] * localizedLengthModifier : 
            GameOptions.DialogueTextSpeed;
    }

    private IEnumerator Type()
    {
        typing = true;
        textMesh.text = string.Empty;

        // Get plain text by removing all code.
        string plainText = DialogueParser.GetUnformattedMessage(message, "[", "]");

        // Both message and plainText take the decrypted text, so placeholders and typed characters
        // match.
        if (message.Contains("[decrypt]"))
        {
            var decryption = SimpleCryptoUtil.Decrypt(plainText);
            message = message.Replace(plainText, decryption);
            plainText = decryption;
        }

        string shownText = string.Empty;

        // Some characters are specifically invisible for keeping the bubble the same size during subsequent messages.
        FillTextBoxWithHiddenChars(plainText);

        // Main loop.
        int index = 0;
        // Index walks the raw message. A code is consumed as a whole section and awaited, so [w]
        // and [i] pause typing exactly where they appear.
        while (message.Length > index)
        {
            // Get a section of code.
            string section = DialogueParser.GetDialogueCode(message, index);

            // Check if section is code.
            if (!string.IsNullOrEmpty(section))
            {
                index += section.Length;

                // Handle color etc.
                yield return StartCoroutine(ConsumeCode(section));
            }
            // Otherwise consume a character.
            else
            {
                // Spaces are shown without DisplayCharacter, so they make no blip or mouth
                // movement.
                if (message[index] != ' ')
                {
                    DisplayCharacter?.Invoke(message, index);
                }

                // Uses the colour in effect at this point, so a [c] code affects only the
                // characters after it.
                string newText = TextColorUtil.ColorCharacter(message[index], currentColor);
                shownText += newText;
                var insert = RemoveFirstHiddenChar();

                textMesh.text = textMesh.text.Insert(insert, newText);
                index += 1;

                if (!S6Debug.SkipKeyHeld())
                {
                    // For example, the default 0.075 s at a speed of 2 gives 0.15 s; a speed of 4
                    // gives 0.3, clamped to 0.2.
                    float adjustedFrequency = Mathf.Clamp(characterFrequency * DialogueOptionSpeed(), 0.01f, 0.2f);
                    
                    float waitTimer = 0;

                    while (!skipToEnd && waitTimer < adjustedFrequency)
                    {
                        waitTimer += ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }

        // Cleared before the confirm wait, so code polling typing moves on even though EndMessage
        // may come later.
        typing = false;

        // Wait for a user to hit the next button before finishing.
        yield return StartCoroutine(DoEndMessage());
    }

    private IEnumerator DoEndMessage()
    {
        // Show continue arrow if the player has the option checked.
        if (GameOptions.options.skippableDialogue && BubbleRespondsToClicks)
        {
            if (continueTriangle != null)
            {
                continueTriangle.enabled = true;
            }

            // Waiting for release and then a press means a button already held, such as from
            // clicking through the line, cannot end the message at once.
            yield return new WaitWhile(() => Input.GetButton("Confirm"));
            yield return new WaitUntil(() => Input.GetButton("Confirm"));

            if (continueTriangle != null)
            {
                continueTriangle.enabled = false;
            }
        }

        // Sent end message event.
        EndMessage?.Invoke();
    }

    #endregion
}
