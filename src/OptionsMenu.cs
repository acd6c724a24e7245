/*
 * Runs the settings screen. Opening it fills every control from the saved options and the current
 * screen and quality state. Most control callbacks write to GameOptions or the engine at once.
 * Resolution and quality only show a pending value and the apply notice until closing applies them
 * and saves. Each frame, the option under the cursor is found by collider overlap and turned white
 * while the rest stay gray. A resolution change also starts a coroutine that keeps WaitToClose
 * true until the screen size actually changes, then reapplies the aspect ratio.
 */
using SaveLoad;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject applyChangesText;

    [SerializeField]
    private DialogueSpeaker speedTestSpeaker;
    
    // Graphics 
    [Header("Graphics Options")]
    [SerializeField]
    private TextMeshProUGUI resolutionText;

    [SerializeField]
    private Toggle fullscreenToggle;

    [SerializeField]
    private Slider qualitySlider;

    [SerializeField]
    private TextMeshProUGUI qualityText;

    [SerializeField]
    private Slider gammaSlider;
    
    [SerializeField]
    private Toggle noiseEffectToggle;
    
    // Audio
    [Header("Audio Options")]
    [SerializeField]
    private Slider volumeSlider;

    // Game
    [Header("Game Options")]
    [SerializeField]
    private Slider dialogueSpeedSlider;

    [SerializeField]
    private GameObject resetButton;

    [SerializeField]
    private GameObject resetConfirmYes;

    [SerializeField]
    private GameObject resetConfirmNo;

    /// <summary>
    /// Every entry needs a BoxCollider2D, because the highlight pass reads it with no null check.
    /// </summary>
    [SerializeField]
    private List<GameObject> allOptions = new List<GameObject>();

    /// <summary>
    /// Filled from Screen.resolutions only on the first opening and reused afterwards.
    /// currentResolutionIndex into it is the pending choice that ApplyGraphicsSettings uses on
    /// close.
    /// </summary>
    private List<Resolution> availableResolutions = new List<Resolution>();
    private int currentResolutionIndex;
    private bool resolutionPicked;
    /// <summary>
    /// The first TestDialogueSpeed call only clears this flag, so that call plays no test line.
    /// </summary>
    private bool dialogueTestLocked = true;
    private GameObject currentSelectedOption;

    /// <summary>
    /// True while WaitThenForceAspectRatio waits for the new screen size to take effect.
    /// </summary>
    public bool WaitToClose { get; set; }

    // Use this for initialization
    void OnEnable()
    {
        OnOpenMenu();
    }

    void Update()
    {
        UpdateCurrentButtonHighlight();
    }

    /// <summary>
    /// The position comes from the custom cursor's visible sprite, but inside InGameOptions the
    /// mouse position converted through menuCam replaces it. Exit and enter handlers run only when
    /// the hovered option changes, so the tap sound is not replayed every frame.
    /// </summary>
    private void UpdateCurrentButtonHighlight()
    {
        Vector2 cursorPosition = Vector2.zero;
        if (Cursor.instance != null)
        {
            cursorPosition = Cursor.instance.visibleCursor.transform.position;
        }

        InGameOptions inGameOptions = transform.GetComponentInParent<InGameOptions>();
        if(inGameOptions != null)
        {
            cursorPosition = inGameOptions.menuCam.ScreenToWorldPoint(Input.mousePosition);
        }

        GameObject nextSelectedOption = null;
        // When colliders overlap, the later entry in allOptions wins, because the loop does not
        // stop at the first hit.
        foreach (GameObject option in allOptions)
        {
            if (option.GetComponent<BoxCollider2D>().OverlapPoint(cursorPosition))
            {
                nextSelectedOption = option;
            }
        }

        if (nextSelectedOption != currentSelectedOption)
        {
            if (currentSelectedOption != null)
            {
                OnCursorExited(currentSelectedOption);
            }

            if (nextSelectedOption != null)
            {
                OnCursorEntered(nextSelectedOption);
            }

            currentSelectedOption = nextSelectedOption;
        }
    }

    public void OnOpenMenu()
    {
        DisplaySavedOptions();
        
        //Release reset confirmation
        SetResetConfirmShown(false);

        //Reset colors
        foreach (GameObject option in allOptions)
        {
            // Every option goes back to gray before the highlight pass runs again.
            SetOptionColor(option, Color.gray);
        }
        
        UpdateCurrentButtonHighlight();
    }

    public void OnCloseMenu()
    {
        // Graphics are applied before saving, so the saved state includes the pending resolution
        // and quality.
        ApplyGraphicsSettings();
        SaveManager.SaveGameOptions();
        
        // Stops any speed-test line still playing, so it does not carry on after the menu closes.
        if(speedTestSpeaker != null && speedTestSpeaker.isSpeaking)
        {
            speedTestSpeaker.Interrupt(false);
        }
    }

    private void DisplaySavedOptions()
    {
        GetAvailableResolutions();
        ShowResolution();

        fullscreenToggle.isOn = Screen.fullScreen;
        noiseEffectToggle.isOn = GameOptions.options.noiseEffectEnabled;

        qualitySlider.value = QualitySettings.GetQualityLevel();
        ShowGraphicsQuality((int)qualitySlider.value);

        gammaSlider.value = GameOptions.options.gamma;
        volumeSlider.value = AudioListener.volume;

        // The slider runs opposite to the stored tier index. If DIALOGUE_TIERS had 4 entries,
        // dialogueSpeed 0 shows as slider 3 and dialogueSpeed 3 as slider 0.
        // OnDialogueSpeedSliderUpdate reverses this.
        dialogueSpeedSlider.value = GameOptions.DIALOGUE_TIERS.Length - 1 - GameOptions.options.dialogueSpeed;

        // Hidden because every control now matches the live settings, so nothing is pending.
        applyChangesText.SetActive(false);
    }

    /// <summary>
    /// Applies the pending resolution and quality chosen with the arrows and the slider, keeping
    /// the current fullscreen state.
    /// </summary>
    private void ApplyGraphicsSettings()
    {
        int width = resolutionPicked ? availableResolutions[currentResolutionIndex].width : Screen.width;
        int height = resolutionPicked ? availableResolutions[currentResolutionIndex].height : Screen.height;

        // Worked out before SetResolution, because Screen.width and Screen.height reflect the new
        // size afterwards.
        bool increasedResolution = width > Screen.width || height > Screen.height;
        if(width != Screen.width || height != Screen.height)
        {
            //Fight unity forcing us back to a wrong resolution for a short time
            StopAllCoroutines();
            // StopAllCoroutines ends an earlier waiter first, so only one coroutine ever watches
            // for the size change.
            StartCoroutine(WaitThenForceAspectRatio());
        }
        
        //Apply quality level
        int qualityLevel = (int)qualitySlider.value;
        QualitySettings.SetQualityLevel(qualityLevel);

        Screen.SetResolution(width, height, Screen.fullScreen);

        //Do fixes on cursor system if resolution was increased
        if(increasedResolution)
        {
            FixCursorBounds();
        }
    }

    /// <summary>
    /// StartCoroutine runs this up to the first yield at once, so the snapshot holds the size from
    /// before SetResolution. The wait then ends on the first frame the size differs.
    /// </summary>
    private IEnumerator WaitThenForceAspectRatio()
    {
        WaitToClose = true;
        int width = Screen.width;
        int height = Screen.height;

        yield return new WaitUntil(() => width != Screen.width || height != Screen.height);

        SetAspectRatio();
        WaitToClose = false;
    }

    /// <summary>
    /// Does nothing when no ForceAspectRatio exists in the scene.
    /// </summary>
    public void SetAspectRatio()
    {
        ForceAspectRatio ar = FindObjectOfType<ForceAspectRatio>();
        if (ar != null)
        {
            ar.SetAspectRatio();
        }
    }

    /// <summary>
    /// List.Find returns a default Resolution with width 0 when nothing matches. For example, a
    /// 1366x768 window missing from the list falls back to index 0.
    /// </summary>
    private void GetAvailableResolutions()
    {
        if (availableResolutions.Count == 0)
        {
            availableResolutions.AddRange(Screen.resolutions);
        }

        //Set resolution text to current resolution
        Resolution currentResolution = availableResolutions.Find(x => Screen.width == x.width && Screen.height == x.height);
        resolutionPicked = false;
        if (currentResolution.width == 0 || currentResolution.height == 0)
        {
            currentResolutionIndex = 0;
        }
        else
        {
            currentResolutionIndex = availableResolutions.IndexOf(currentResolution);
        }
    }

    private void ShowResolution()
    {
        // Guards against an empty resolution list, where index 0 would be out of range.
        if (availableResolutions.Count > currentResolutionIndex)
        {
            resolutionText.text = availableResolutions[currentResolutionIndex].width.ToString() + "x" + availableResolutions[currentResolutionIndex].height.ToString();
        }
    }

    private void ShowGraphicsQuality(int quality)
    {
        // Level 0 shows Low and level 1 shows Medium. Every other level, including anything above
        // 2, shows High.
        switch (quality)
        {
            case 0:
                qualityText.text = Localization.LocalizeText("(Low)", false);
                break;
            case 1:
                qualityText.text = Localization.LocalizeText("(Medium)", false);
                break;
            default:
                qualityText.text = Localization.LocalizeText("(High)", false);
                break;
        }
    }

    /// <summary>
    /// Plays the speed test event only once unlocked, only when the speaker is set, and only when
    /// no other dialogue interaction is running.
    /// </summary>
    private void TestDialogueSpeed()
    {
        if (!dialogueTestLocked)
        {
            if(speedTestSpeaker != null && !DialogueHandler.instance.interactionOccurring)
            {
                DialogueHandler.instance.RunEventById("OptionsDialogueSpeed", new List<DialogueSpeaker> { speedTestSpeaker });
            }
        }

        dialogueTestLocked = false;
    }

    /// <summary>
    /// Tints all child texts and images. Images on objects named "Background" keep their color.
    /// </summary>
    private void SetOptionColor(GameObject option, Color color)
    {
        foreach (TextMeshProUGUI text in option.GetComponentsInChildren<TextMeshProUGUI>())
        {
            text.color = color;
        }

        foreach (Image image in option.GetComponentsInChildren<Image>())
        {
            if (image.gameObject.name != "Background")
            {
                image.color = color;
            }
        }
    }

    /// <summary>
    /// Swaps the reset button for the Yes and No pair. Showing the pair also starts the
    /// reset-warning dialogue if nothing else is speaking.
    /// </summary>
    private void SetResetConfirmShown(bool shown)
    {
        resetButton.SetActive(!shown);
        resetConfirmYes.SetActive(shown);
        resetConfirmNo.SetActive(shown);

        if(shown && speedTestSpeaker != null && !DialogueHandler.instance.interactionOccurring)
        {
            DialogueHandler.instance.RunEventById("OptionsResetSaveData", new List<DialogueSpeaker> { speedTestSpeaker });
        }
    }

    private void OnCursorEntered(GameObject button)
    {
        AudioController.Instance.PlaySoundAtLimitedFrequency("tap", 0.05f, CustomRandom.RandomBetween(0.9f, 1.1f), 0.1f, string.Empty);
        SetOptionColor(button.gameObject, Color.white);
    }

    private void OnCursorExited(GameObject button)
    {
        SetOptionColor(button.gameObject, Color.gray);
    }

    /// <summary>
    /// Only Confined is cleared. A Locked cursor is left as it is.
    /// </summary>
    private void FixCursorBounds()
    {
        //Unity glitches out and thinks the cursor is bounded, which should only happen during locked or confined
        // lock states. This is a workaround for that problem.
        if (UnityEngine.Cursor.lockState == CursorLockMode.Confined)
        {
            UnityEngine.Cursor.lockState = CursorLockMode.None;
        }
    }

    //Option Toggles
    public void OnDialogueSpeedSliderUpdate(float sliderVal)
    {
        // Inverse of the mapping in DisplaySavedOptions: stored tier = tier count - 1 - slider
        // value.
        GameOptions.options.dialogueSpeed = GameOptions.DIALOGUE_TIERS.Length - 1 - (int)sliderVal;
        TestDialogueSpeed();
        // The click pitch rises with the slider. For example, slider 2 gives 0.9 + 2 × 0.05 = 1.0.
        AudioController.Instance.PlaySoundWithPitch("FPP_Programming_UI_ClickALT", .9f + sliderVal * 0.05f, 1f);
    }

    public void OnVolumeSliderUpdate(float sliderVal)
    {
        // Sets the live listener volume and the saved value together.
        AudioListener.volume = GameOptions.options.audioVolume = sliderVal;
        AudioController.Instance.PlaySoundAtLimitedFrequency("FPP_Programming_UI_ClickALT", .1f, .9f + sliderVal * 0.2f, 1f, string.Empty);
    }

    //Left arrow is pressed
    public void OnResolutionLeftClicked()
    {
        // The arrows stop at the list ends instead of wrapping around. The change only takes
        // effect on close.
        applyChangesText.SetActive(true);
        resolutionPicked = true;
        if (currentResolutionIndex > 0)
        {
            currentResolutionIndex--;
        }
        ShowResolution();

        AudioController.Instance.PlaySound("FPP_Programming_UI_ClickALT");
    }

    //Right arrow is pressed
    public void OnResolutionRightClicked()
    {
        applyChangesText.SetActive(true);
        resolutionPicked = true;
        if (currentResolutionIndex < availableResolutions.Count - 1)
        {
            currentResolutionIndex++;
        }
        ShowResolution();

        AudioController.Instance.PlaySound("FPP_Programming_UI_ClickALT");
    }

    public void OnFullscreenToggleChanged(bool toggleVal)
    {
        // Fullscreen applies at once, unlike resolution. ApplyGraphicsSettings then reuses
        // Screen.fullScreen.
        Screen.fullScreen = toggleVal;
        if (!Screen.fullScreen)
        {
            FixCursorBounds();
        }

        AudioController.Instance.PlaySound("FPP_Programming_UI_ClickALT");
    }

    public void OnNoiseEffectToggleChanged(bool toggleVal)
    {
        // Saved first, then pushed to the effect when a controller exists in the scene.
        GameOptions.options.noiseEffectEnabled = toggleVal;
        if (NoiseEffectController.instance != null)
        {
            NoiseEffectController.instance.SetEffectEnabled(toggleVal);
        }
    }

    public void OnQualitySliderUpdate(float sliderVal)
    {
        // Only previews the level name. QualitySettings changes when ApplyGraphicsSettings runs on
        // close.
        applyChangesText.SetActive(true);
        ShowGraphicsQuality((int)sliderVal);
        AudioController.Instance.PlaySoundWithPitch("FPP_Programming_UI_ClickALT", .9f + sliderVal * 0.1f, 1f);
    }

    public void OnGammaSliderUpdate(float sliderVal)
    {
        // Stored before the refresh call so the adjuster is refreshed after the new value is in
        // GameOptions.
        GameOptions.options.gamma = sliderVal;

        GammaAdjuster adjuster = FindObjectOfType<GammaAdjuster>();
        if (adjuster != null)
        {
            adjuster.RefreshGammaLevel();
        }

        AudioController.Instance.PlaySoundAtLimitedFrequency("FPP_Programming_UI_ClickALT", .1f, 1f + sliderVal * 0.1f, 1f, string.Empty);
    }

    public void OnResetButtonClicked()
    {
        AudioController.Instance.PlaySound("select");
        SetResetConfirmShown(true);
    }

    public void OnConfirmYesClicked()
    {
        // After the save is wiped, the game restarts from the splash screen.
        SaveManager.ResetSaveFile(true);
        SceneLoader.Load("splash_screen");
    }

    public void OnConfirmNoClicked()
    {
        AudioController.Instance.PlaySound("negate");
        SetResetConfirmShown(false);
    }

    public void OnLanguageButtonPressed( int language )
    {
        // The button's int is cast straight to Language. The options are saved before the game
        // reloads from the splash screen, so the choice outlives a restart.
        GameOptions.options.language = (Language) language;
        InGameOptions.instance.ReLocalize();

        SaveManager.SaveGameOptions();
        SceneLoader.Load("splash_screen");
    }
}
