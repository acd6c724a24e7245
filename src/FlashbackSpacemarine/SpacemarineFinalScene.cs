/*
 * Runs the last flashback scene. It fades in from black, sets the marine's "sneaking" animation
 * while the marine is between two x markers, and restarts the speaker's dialogue whenever none is
 * running. When the door is entered, it hides the marine, fades to white, fades out the audio,
 * loads "scene1" in the background, and completes the load 7 seconds after stopping the dialogue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSpacemarine
{
    public class SpacemarineFinalScene : MonoBehaviour
    {
        [SerializeField] DialogueSpeaker irvingDialogue;
        [SerializeField] Character spacemarine;
        [SerializeField] Transform sneakMarker1, sneakMarker2;
        [SerializeField] ScreenEffects screenEffects;

        [SerializeField] AudioSource videoSource;
        
        Animator spacemarineAnim;
        /// <summary>
        /// Once true, Update stops restarting the dialogue; nothing clears it.
        /// </summary>
        bool stopDialogue;

        void Start()
        {
            screenEffects.FadeIn(Color.black, 0.05f, true);
            spacemarineAnim = spacemarine.GetComponentInChildren<Animator>();
        }

        void Update() 
        {
            if(InGameOptions.Paused)
            {
                return;
            }

            // Requires marker1 to lie right of marker2. With marker1 at x = 10 and marker2 at x =
            // -5, a marine at x = 3 sneaks and one at x = 12 does not.
            spacemarineAnim.SetBool("sneaking", 
                spacemarineAnim.transform.position.x < sneakMarker1.position.x 
                && spacemarineAnim.transform.position.x > sneakMarker2.position.x);

            // Restarts the dialogue whenever it is idle, so it loops until stopDialogue is set.
            if (!DialogueHandler.instance.interactionOccurring && !stopDialogue)
            {
                RunIrvingDialogue();
            }
        }

        public void OnDoorEntered()
        {
            spacemarine.gameObject.SetActive(false);
            StartCoroutine(EndFlashback());
        }

        void RunIrvingDialogue()
        {
            DialogueHandler.instance.RunEventById("FlashbackSpacemarineFinal", new List<DialogueSpeaker> { irvingDialogue });
        }

        IEnumerator EndFlashback()
        {
            yield return new WaitForSeconds(2f);

            screenEffects.FadeOut(Color.white, 0.2f);
            AudioController.Instance.FadeOutLoop(0.25f);
            StartCoroutine(AudioController.Instance.FadeOutExternalSource(videoSource, 0.25f));

            yield return new WaitForSeconds(1f);
            // The load starts 3 seconds after the door and is completed 7 seconds later.
            SceneLoader.StartAsyncLoad("scene1");

            DialogueHandler.instance.Interrupt();
            // Set in the same frame as the interrupt, before the next yield, so Update cannot
            // restart the dialogue.
            stopDialogue = true;

            yield return new WaitForSeconds(7f);
            // The static flag is set before the load completes.
            FlashbackManager.returningFromFlashback = true;
            SceneLoader.CompleteAsyncLoad();
        }
    }
}
