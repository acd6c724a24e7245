/*
 * Plays a scripted reunion cutscene, then moves on to the forest scene. Start launches DoSequence
 * and plays the camera's incoming distortion animation. DoSequence alternates dialogue events run
 * through DialogueHandler with timed waits. Midway it swaps Rocky's face for Sado's and adds smoke
 * and a reverb change. It then starts CloseInVignette so the view darkens during the second
 * dialogue. It ends by recording a progress flag, starting the async load of the forest scene and
 * completing it 0.6 seconds later, once the outgoing distortion animation has begun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace FlashbackSurvivor
{
    public class CityReturnSequence : MonoBehaviour
    {
        [SerializeField]
        private HumanDialogue rust;
        [SerializeField]
        private HumanDialogue rocky;
        [SerializeField]
        private VoiceChangingDialogue sado;
        [SerializeField]
        private GameObject rockyFace;
        [SerializeField]
        private GameObject sadoFace;
        [SerializeField]
        private GameObject smokeParticles;
        [SerializeField]
        private AudioReverbZone reverbZone1;
        [SerializeField]
        private AudioReverbZone reverbZone2;

        private void Start()
        {
            StartCoroutine(DoSequence());
            SurvivorCameraController.instance.GetComponent<Animation>().Play("distortiontransition_2");
        }

        private IEnumerator DoSequence()
        {
            yield return new WaitForEndOfFrame();
            // Rust's eyes start hidden with blinking turned on. They are shown again one second
            // after the first dialogue event starts.
            rust.face.eyes.enabled = false;
            rust.face.eyes.SetBlinking(true);
            yield return new WaitForSeconds(2f);
            DialogueHandler.instance.RunEventById("FlashbackRockyReunion", new List<DialogueSpeaker>() { rust, rocky });
            yield return new WaitForSeconds(1f);
            rust.face.eyes.enabled = true;
            // The sequence polls interactionOccurring, so it resumes on the first frame after the
            // dialogue event ends.
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            yield return new WaitForSeconds(1f);

            // The voice is switched before the line is spoken. Rust's Possessed emotion is set one
            // second in, while Rocky is still talking.
            rocky.SetVoiceId("girl_voice");
            rocky.SpeakMessage("[e:Possessed]Awwwh.[w:1] Ain't that cute.[w:0.2]");
            yield return new WaitForSeconds(1f);
            rust.face.SetEmotion(CharacterFace.Emotion.Possessed);
            yield return new WaitUntil(() => !rocky.isSpeaking);
            yield return new WaitForSeconds(1f);
            AudioController.Instance.PauseLoop();
            AudioController.Instance.PlaySound("poof");
            // The two reverb zones are toggled together, so only the second one is active after
            // the swap.
            reverbZone1.gameObject.SetActive(false);
            reverbZone2.gameObject.SetActive(true);
            rockyFace.SetActive(false);
            sadoFace.SetActive(true);
            smokeParticles.SetActive(true);
            yield return new WaitForSeconds(3f);
            // Started as a separate coroutine so the vignette keeps growing while this sequence
            // waits on the second dialogue.
            StartCoroutine(CloseInVignette());
            DialogueHandler.instance.RunEventById("FlashbackRockyReunion2", new List<DialogueSpeaker>() { rust, sado });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            SurvivorCameraController.instance.GetComponent<Animation>().Play("distortiontransition_1");
            AudioController.Instance.PlaySound("tvglitch");
            // The flag is recorded before the scene load starts.
            GameData.SurvivorData.progressFlags.Add("SadoModComplete");
            SceneLoader.StartAsyncLoad("flashback_survivor_forest_return");
            yield return new WaitForSeconds(0.6f);
            SceneLoader.CompleteAsyncLoad();
        }

        /// <summary>
        /// Raises the vignette intensity by 0.025 per second of scaled time, e.g. 0.1 after four
        /// seconds. The loop has no exit, so it runs until Unity stops the coroutine, for example
        /// when this object is destroyed.
        /// </summary>
        private IEnumerator CloseInVignette()
        {
            var vignetteEffect = SurvivorCameraController.instance.GetComponent<VignetteAndChromaticAberration>();
            while (true)
            {
                vignetteEffect.intensity += (Time.deltaTime * 0.025f);
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
