/*
 * Runs the contract scene: a replacement intro plays the loading sequence and then shows the
 * document page and scroll bar that Start hid. Interacting with the sign box reveals the
 * signature, retires the box and leads through a voice line into the base outro.
 */
using UnityEngine;
using System.Collections;

namespace FlashbackFPP
{
    public class ContractPuzzleSequencer : CodePuzzleSequencer
    {
        [Header("Contract")]
        [SerializeField]
        private SpriteRenderer signature;
        [SerializeField]
        private GameObject scrollBar;
        [SerializeField]
        private GameObject documentPage;
        [SerializeField]
        private GameworksLoadingUI loadingUI;
        [SerializeField]
        private TMPro.TextMeshPro doc;

        protected override void Start()
        {
            base.Start();
            scrollBar.SetActive(false);
            documentPage.SetActive(false);
            signature.enabled = false;

            // When a cipher exists, one figure in the document text is swapped for a different
            // string before the page is shown.
            if (SimpleCryptoUtil.CipherExists())
            {
                doc.text = doc.text.Replace("2,500,000", "XXX$$ == $DVL$$ == $???$$");
            }
        }

        /// <summary>
        /// Replaces the base intro without calling it, so doingIntro never becomes true and the
        /// base panel reveal does not happen.
        /// </summary>
        protected override IEnumerator IntroSequence()
        {
            yield return StartCoroutine(loadingUI.LoadingSequence());
            yield return new WaitForSeconds(1.5f);

            scrollBar.SetActive(true);
            documentPage.SetActive(true);
        }

        public void OnInteractedSignBox(SendMessageUpInteractable interactable)
        {
            signature.enabled = true;
            // Disables the box's interactable component and hides its sprite once the signature
            // shows.
            interactable.enabled = false;
            interactable.GetComponent<SpriteRenderer>().enabled = false;

            AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");

            StartCoroutine(WaitThenEnd());
        }

        /// <summary>
        /// The voice line is queued 0.5 s after signing and the outro starts 1 s later, 1.5 s in
        /// total.
        /// </summary>
        IEnumerator WaitThenEnd() {
            yield return new WaitForSeconds(0.5f);
            VoiceLogManager.instance.QueueVO("scene1_final", false, false);
            yield return new WaitForSeconds(1f);
            OnSceneCompleted();
        }
    }
}
