/*
 * Shows and hides tutorial hint bubbles through public coroutines. In Update, it hides the second
 * hint's sprite and text while Confirm is held and brings them back shortly after release.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace FlashbackFPP
{
    public class Puzzle1Sequencer : CodePuzzleSequencer
    {
        [Header("Puzzle 1")]
        [SerializeField]
        private GameObject hint1;

        [SerializeField]
        private GameObject hint2;

        [SerializeField]
        private GameObject hint3;

        private float hideHint2Timer = 0f;

        protected override void Update()
        {
            // The timer runs every frame but goes back to 0 on each frame Confirm is held over an
            // active hint2. The hint therefore reappears once more than 0.05 s has passed since
            // release, around the fourth frame at 60 fps.
            hideHint2Timer += Time.deltaTime;
            var hint2Text = hint2.GetComponentInChildren<TextMeshPro>();

            if (hideHint2Timer > 0.05f)
            {
                if (hint2Text != null)
                {
                    hint2Text.enabled = true;
                }
                hint2.GetComponent<SpriteRenderer>().enabled = true;
            }

            // Only the renderers are turned off, so hint2 stays active and keeps matching this
            // check while Confirm is held.
            if (hint2.activeSelf && Input.GetButton("Confirm"))
            {
                if (hint2Text != null)
                {
                    hint2Text.enabled = false;
                }
                hint2.GetComponent<SpriteRenderer>().enabled = false;
                hideHint2Timer = 0f;
            }

            base.Update();
        }

        public IEnumerator ShowHint1()
        {
            yield return new WaitForSeconds(1f);
            AudioController.Instance.PlaySound("Bubble_Pop");
            hint1.SetActive(true);
        }

        public IEnumerator HideHint1()
        {
            hint1.SetActive(false);
            yield break;
        }

        public IEnumerator ShowHint2()
        {
            // hint3 is shown and hidden together with hint2.
            yield return new WaitForSeconds(1.5f);
            AudioController.Instance.PlaySound("Bubble_Pop");
            hint2.SetActive(true);
            hint3.SetActive(true);
        }

        public IEnumerator HideHint2()
        {
            hint2.SetActive(false);
            hint3.SetActive(false);
            yield break;
        }
    }
}
