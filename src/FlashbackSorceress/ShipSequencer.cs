/*
 * Plays a one-time intro when the "ShipIntro" flag is absent. It raises the fade screen, speaks a
 * line, waits for the speech and two more seconds, then lowers the fade over 0.5 seconds and sets
 * the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class ShipSequencer : MonoBehaviour
    {
        [SerializeField] private LinearLerpAlpha fadeScreen;
        private const string FLAG_1 = "ShipIntro";

        private void Start()
        {
            if(!GameData.SorceressData.HasFlag(FLAG_1))
                StartCoroutine(IntroSequence());
        }

        private IEnumerator IntroSequence()
        {
            fadeScreen.LerpTo(1f, float.MaxValue);
            yield return new WaitForSeconds(1f);
            
            DialogueSpeaker speaker = GetComponent<DialogueSpeaker>();
            speaker.SpeakMessage("[t:0.12]All aboard.[w:0.4]");
            // Polls every frame until the speaker has finished the line.
            while (speaker.isSpeaking)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(2f);
            fadeScreen.LerpTo(0f, 0.5f);
            // The flag is set only at the very end, so the intro replays if the scene is left
            // before this point.
            GameData.SorceressData.AddFlag(FLAG_1);
        }
    }
}
