/*
 * Replaces the base intro. It runs the code assistant event and waits for it to finish, then
 * brings in the goomba entity with a sound and a voice line and closes the assistant. After that
 * it runs the base intro, and only then moves the goomba's sprites to the Character layer.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackFPP
{
    public class Puzzle2Sequencer : CodePuzzleSequencer
    {
        [Header("Puzzle 2")]
        [SerializeField]
        private GameObject goombaEntity;

        protected override IEnumerator IntroSequence()
        {
            doingIntro = true;
            yield return new WaitForSeconds(1f);
            TriggerSequence("CodeAssistant1");

            // Two frames pass before eventRunning is checked, so the check does not run in the
            // same frame the sequence was triggered.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitUntil(() => !eventRunning);

            yield return new WaitForSeconds(0.5f);
            AudioController.Instance.PlaySound("Bubble_Pop");
            goombaEntity.transform.SetParent(transform);
            goombaEntity.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            VoiceLogManager.instance.QueueVO("VO_scene1_irvingintro", false, false);
            yield return new WaitForSeconds(1f);

            CodeAssistant.instance.Close();
            yield return new WaitForSeconds(1f);

            yield return StartCoroutine(base.IntroSequence());

            // This runs only after the base intro completes, and each renderer's sorting order
            // drops by 100.
            foreach (var item in goombaEntity.GetComponentsInChildren<SpriteRenderer>())
            {
                item.sortingLayerName = "Character";
                item.sortingOrder -= 100;
            }
        }
    }
}
