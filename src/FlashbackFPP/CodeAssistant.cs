/*
 * Shows and hides an animated assistant panel and reports when it is ready for dialogue, a set
 * delay after opening. Open and Close share the closeRequest counter, so a delayed deactivation
 * queued by Close is dropped whenever a later Open or Close has run in the meantime.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    public class CodeAssistant : MonoBehaviour
    {
        public static CodeAssistant instance;

        [SerializeField]
        private Animator anim;
        [SerializeField]
        private Animator irvingAnim;
        [SerializeField]
        private DialogueSpeaker speaker;
        public DialogueSpeaker Speaker => speaker;

        private bool dialogueReady;
        public bool ReadyToSpeakDialogue => dialogueReady;

        /// <summary>
        /// Bumped by every Open and Close. A Close callback compares its captured value with this
        /// to tell whether it has been superseded.
        /// </summary>
        private int closeRequest;

        private void Awake()
        {
            instance = this;
        }

        public void Open(bool quickly = false)
        {
            closeRequest++;
            gameObject.SetActive(true);
            // Turning the animator object off and on again restarts it from its default state.
            anim.gameObject.SetActive(false);
            anim.gameObject.SetActive(true);
            if (quickly)
            {
                anim.Play("Appear Quick", 0);
                irvingAnim.SetBool("appear quickly", true);
            }
            // Cancels any earlier readiness wait, so only the newest delay sets dialogueReady: 2 s
            // when opened quickly, 4 s otherwise.
            StopAllCoroutines();
            StartCoroutine(WaitUntilReadyForDialogue(quickly ? 2f : 4f));
        }

        private IEnumerator WaitUntilReadyForDialogue(float wait)
        {
            yield return new WaitForSeconds(wait);
            dialogueReady = true;
        }

        public void Close()
        {
            anim.SetTrigger("hide");
            irvingAnim.SetTrigger("hide");
            StopAllCoroutines();
            dialogueReady = false;
            // Example: Close captures 5; if Open runs before 1.5 s the counter becomes 6, so the
            // callback sees 5 != 6 and leaves the animators active.
            int request = ++closeRequest;
            CustomCoroutine.WaitThenExecute(1.5f, () =>
            {
                if (request == closeRequest)
                {
                    SetInactive();
                }
            });
        }

        private void SetInactive()
        {
            if (anim != null && anim.gameObject.activeInHierarchy)
            {
                anim.gameObject.SetActive(false);
            }

            if (irvingAnim != null && irvingAnim.gameObject.activeInHierarchy)
            {
                irvingAnim.gameObject.SetActive(false);
            }
        }
    }
}
