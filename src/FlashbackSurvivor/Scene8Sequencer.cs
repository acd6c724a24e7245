/*
 * Runs the hardcore-mode scene. Start turns cheats off and listens for cheat presses, the
 * pre-combat part plays an intro dialogue and shows the hardcore edges, and combat start opens the
 * window for a no-cheats reply. A cheat press glitches the screen, hides the cheat interface and
 * queues a reply that waits until combat has begun; the shared cheatsDisabled flag then drops the
 * second combat-start line. After the battle the scene leaves through a camera transition instead
 * of the base fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class Scene8Sequencer : SceneSequencer
    {
        [Header("Scene 8")]
        [SerializeField] private GameObject hardcoreModeEdges;

        /// <summary>
        /// Set at the start of CombatBeginsSequence; a cheat press before then waits for it, so the
        /// reply never plays during the intro dialogue.
        /// </summary>
        private bool cheatMessageAllowed;
        private bool cheatsDisabled;

        protected override void Start()
        {
            base.Start();

            ReplaceGoreCheat();

            CheatsHandler.instance.CheatButtonPressed += OnCheatsDisabled;
            CheatsHandler.instance.SetCheatsDisabled(true);

            camera.GetComponent<Animation>().Play("distortiontransition_2");

            // The Contains checks keep each flag from being added a second time when it already
            // exists.
            if (!GameData.SurvivorData.progressFlags.Contains("flashback_survivor_7"))
                GameData.SurvivorData.progressFlags.Add("flashback_survivor_7");

            if (!GameData.SurvivorData.progressFlags.Contains("HardcoreModeStarted"))
                GameData.SurvivorData.progressFlags.Add("HardcoreModeStarted");
        }

        protected override IEnumerator PreCombatSequence()
        {
            yield return new WaitForSeconds(1.25f);

            speakers = GetSpeakersFromIds(speakerIds);

            DialogueHandler.instance.RunEventById("FlashbackHardcoreMode1", speakers);
            while (DialogueHandler.instance.interactionOccurring)
                yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(1);

            SurvivorCameraController.instance.swaySpeed = .2f;
            hardcoreModeEdges.SetActive(true);
        }

        protected override IEnumerator CombatBeginsSequence()
        {
            cheatMessageAllowed = true;

            yield return new WaitForSeconds(1);

            speakers = GetSpeakersFromIds(speakerIds);

            speakers[0].SpeakMessage("[e:Possessed]We can take 'em,[w:0.6] Rocky.");
            yield return new WaitUntil(() => !speakers[0].isSpeaking);
            yield return new WaitForSeconds(.5f);
            // Skipped once the cheat reply has set cheatsDisabled, so the scripted exchange does
            // not carry on over the warning.
            if (!cheatsDisabled)
            {
                speakers[0].SpeakMessage("[e:Possessed]Sure thing,[w:0.5] pops.");
                yield return new WaitUntil(() => !speakers[0].isSpeaking);
                yield return new WaitForSeconds(.5f);
            }
        }

        private void OnCheatsDisabled(CheatType type)
        {
            SurvivorCameraController.instance.Effects.GlitchScreen(0.4f);
            CheatsHandler.instance.HideInterface();
            StartCoroutine(CheatsDisabledSequence());
        }

        protected IEnumerator CheatsDisabledSequence()
        {
            while (!cheatMessageAllowed)
                yield return new WaitForEndOfFrame();

            speakers = GetSpeakersFromIds(speakerIds);

            cheatsDisabled = true;
            // Cuts off speakers[0] so the warning from speakers[1] is heard on its own; both
            // speakers must have resolved.
            speakers[0].Interrupt(false);
            speakers[1].SpeakMessage("[c:G][t:0.05]NO CHEATS IN HARDCORE MODE.[w:0.9]");
            yield return new WaitUntil(() => !speakers[1].isSpeaking);
        }

        protected override IEnumerator PostCombatSequence()
        {
            yield return new WaitForSeconds(1);

            // Makes the base sequence skip its black fade and 2-second wait, so the load completes
            // right after this transition starts.
            endTransitionImmediate = true;
            camera.GetComponent<Animation>().Play("distortiontransition_1");
            yield return new WaitForSeconds(.25f);
        }
    }
}
