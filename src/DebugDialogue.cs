/*
 * Plays a list of test messages in turn through a child SequentialText, starting at Start or on
 * each Enter press while the game is not paused. It plays a voice sound for each character
 * displayed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class DebugDialogue : MonoBehaviour {
    [SerializeField]
    private List<string> debugMessages;
    [SerializeField]
    private string voiceSound;
    [SerializeField]
    private float startDelay;
    [SerializeField]
    private bool startOnEnterKeyPressed;

    private void Start() {
        GetComponentInChildren<SequentialText>().DisplayCharacter += OnCharacterDisplayed;
        if (!startOnEnterKeyPressed) {
            StartCoroutine(PlayMessage());
        }
    }

    private void Update() {
        if(InGameOptions.Paused)
        {
            return;
        }



        if (startOnEnterKeyPressed && Input.GetKeyDown(KeyCode.Return)) {
            StartCoroutine(PlayMessage());
        }
    }

    private IEnumerator PlayMessage() {
        foreach (string message in debugMessages) {
            yield return new WaitForSeconds(startDelay);
            GetComponentInChildren<SequentialText>().PlayMessage(message);
            // Polls each frame until typing ends, so the next message's delay counts from when
            // this one finishes.
            while (GetComponentInChildren<SequentialText>().typing){
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private void OnCharacterDisplayed(string message, int index) {
        // Sound.
        float pitch = UnityEngine.Random.Range(95, 105) * 0.01f;
        AudioController.Instance.PlaySoundAtLimitedFrequency(voiceSound, 0.05f, pitch, 1f, string.Empty);

    }
}
