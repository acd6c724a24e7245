/*
 * Opens a side mission by panning the camera across three points one second apart, then running
 * its intro dialogue; combat and post-combat use the base defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SideMission2Sequencer : SceneSequencer
    {
        protected override IEnumerator PreCombatSequence()
        {
            yield return new WaitForSeconds(1);

            camera.MoveTo(new Vector2(-5.5f, -3.5f));
            yield return new WaitForSeconds(1);
            camera.MoveTo(new Vector2(2.4f, 3.8f));
            yield return new WaitForSeconds(1);
            camera.MoveTo(new Vector2(0, 0));
            yield return new WaitForSeconds(1);

            speakers = GetSpeakersFromIds(speakerIds);

            DialogueHandler.instance.RunEventById("FlashbackSidequest2-1", speakers);
            // Waits out the dialogue, then pauses half a second before combat.
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            yield return new WaitForSeconds(.5f);
        }
    }
}
