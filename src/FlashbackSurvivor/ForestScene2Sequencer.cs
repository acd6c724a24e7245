/*
 * Runs a forest scene. After the base sequencer starts, it plays the incoming distortion
 * animation. The pre-combat step runs one dialogue event and waits for it to end. OnSurvivorHit
 * then triggers a slow-motion zoom on Rust while the final map scene loads.
 */
using System.Collections;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class ForestScene2Sequencer : SceneSequencer
    {
        [Header("ForestScene")]
        [SerializeField]
        private Transform rust;

        protected override void Start()
        {
            base.Start();
            camera.GetComponent<Animation>().Play("distortiontransition_2");
        }

        protected override IEnumerator PreCombatSequence()
        {
            speakers = GetSpeakersFromIds(speakerIds);
            DialogueHandler.instance.RunEventById("FlashbackForestReturn", speakers);
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
            yield return new WaitForSeconds(1f);
        }

        public void OnSurvivorHit()
        {
            StartCoroutine(Transition());
        }

        private IEnumerator Transition()
        {
            SurvivorCameraController.instance.SetZoom(4f, 100f);
            // The camera focuses 2.25 units above Rust's position.
            SurvivorCameraController.instance.FocusTarget((Vector2)rust.transform.position + Vector2.up * 2.25f);
            // Time is slowed to 0.025, so the wait below must use real time: a scaled
            // WaitForSeconds(0.75f) would last 0.75 / 0.025 = 30 real seconds. The time scale is
            // restored before the load completes.
            Time.timeScale = 0.025f;
            SceneLoader.StartAsyncLoad("flashback_survivor_map_final");
            yield return new WaitForSecondsRealtime(0.75f);
            Time.timeScale = 1f;
            SceneLoader.CompleteAsyncLoad();
            AudioController.Instance.PauseLoop();
        }
    }
}
