/*
 * Toggles a radio each time it is clicked, and keeps the on or off state in radioOn. Turning it on
 * enables the blinker, plays the AudioSource and starts LinesSequence, which has the speaker read
 * the lines in a loop. Turning it off pauses the audio and stops all coroutines on this component.
 * It also interrupts the speaker and puts the off sprite on the blinker. Start always begins
 * switched off and silent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RadioInteractable : EnvironmentInteractable {
    [Header("Dialogue Lines")]
    [SerializeField] private List<string> lines;

    [Header("References")]
    [SerializeField] private DialogueSpeaker speaker;
    [SerializeField] private AnimatingSprite blinker;
    [SerializeField] private Sprite blinkerOffSprite;

    private bool radioOn = false;

    private void Start() {
        SetOn(false, false);
    }

    private void OnEnable() {
        // Skips the enable that happens at level load, where Start handles setup. A later
        // re-enable re-applies the current state without a click sound, which restarts the line
        // loop if the radio is on.
        if (Time.timeSinceLevelLoad > 1)
            SetOn(radioOn, false);
    }

    public override void OnCursorSelectStart() {
        SetOn(!radioOn, true);
        // The face change happens on every click, whether the radio is turned on or off.
        CharacterSelector.instance.currentCharacter.GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Quiet);
    }

    private void SetOn(bool on, bool sound = true) {
        radioOn = on;
        blinker.enabled = on;

        if (on) {
            if (sound) AudioController.Instance.PlaySoundAtLimitedFrequency("FPP_Cartidge_Click_Higher", 0.25f, 1, 0.25f);
            GetComponent<AudioSource>().Play();
            StartCoroutine(LinesSequence());
        }
        else {
            blinker.StopImmediate();
            blinker.GetComponent<SpriteRenderer>().sprite = blinkerOffSprite;
            GetComponent<AudioSource>().Pause();

            if (sound) AudioController.Instance.PlaySoundAtLimitedFrequency("FPP_Cartidge_Click_Lower", 0.25f, 1, 0.25f);

            // Ends LinesSequence, and any other coroutine started by this component.
            StopAllCoroutines();
            speaker.Interrupt(true);
        }

    }

    /// <summary>
    /// Never ends on its own and needs at least one line, or lines[0] throws. Example with three
    /// lines: it plays 0, 1 and 2 with 0.5 s after each, waits an extra 1.5 s, then starts again at
    /// 0.
    /// </summary>
    private IEnumerator LinesSequence() {
        int lineIndex = 0;

        while (true) {
            speaker.SpeakMessage(lines[lineIndex]);
            yield return new WaitWhile(() => speaker.isSpeaking);
            yield return new WaitForSeconds(0.5f);
            lineIndex++;
            if (lineIndex >= lines.Count) {
                lineIndex = 0;
                yield return new WaitForSeconds(1.5f);
            }

        }
    }
}
