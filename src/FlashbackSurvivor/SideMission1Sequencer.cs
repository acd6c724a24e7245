/*
 * Runs a side mission built around one summoning character, wizarro. The pre-combat and
 * post-combat dialogues keep the camera on whoever is speaking, and combat opens with a single
 * wizarro line. After the battle wizarro is taken from the resolved cast, plays a summon animation
 * and drops a scrap reward, which DropScrap both adds to ScrapPanel's counter and shows as a
 * particle burst.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class SideMission1Sequencer : SceneSequencer
    {
        [SerializeField] private DialogueSpeaker wizarro;

        protected override void Start()
        {
            base.Start();

            CheatsHandler.instance.SetCheatButtonShown(CheatType.ChainShot, false);
        }

        protected override IEnumerator PreCombatSequence()
        {
            speakers = GetSpeakersFromIds(speakerIds);

            DialogueHandler.instance.RunEventById("FlashbackSidequest1-1", speakers);
            while (DialogueHandler.instance.interactionOccurring)
            {
                foreach (DialogueSpeaker speaker in speakers)
                    if (speaker.isSpeaking)
                        SurvivorCameraController.instance.FocusTarget((Vector2)speaker.transform.position + Vector2.up * 2);
                
                yield return new WaitForEndOfFrame();
            }

            // Releases the camera from the last speaker once the dialogue ends.
            SurvivorCameraController.instance.ClearTarget();
        }

        protected override IEnumerator CombatBeginsSequence()
        {
            SurvivorCameraController.instance.FocusTarget((Vector2)wizarro.transform.position + Vector2.up * 2);
            wizarro.SpeakMessage("Please[w:0.5] direct my course.[w:0.2]");
            yield return new WaitWhile(() => wizarro.isSpeaking);
            SurvivorCameraController.instance.ClearTarget();
        }

        protected override IEnumerator PostCombatSequence()
        {
            AudioController.Instance.SetLoop("wasteland");
            AudioController.Instance.FadeInLoop();

            speakers = GetSpeakersFromIds(speakerIds);

            yield return new WaitForSeconds(1);

            DialogueHandler.instance.RunEventById("FlashbackSidequest1-2", speakers);

            while (DialogueHandler.instance.interactionOccurring)
            {
                foreach (DialogueSpeaker speaker in speakers)
                    if (speaker.isSpeaking)
                        SurvivorCameraController.instance.FocusTarget((Vector2)speaker.transform.position + Vector2.up * 2);
                
                yield return new WaitForEndOfFrame();
            }

            // Overwrites the serialized wizarro with the third resolved speaker, so at least three
            // of the ids must match units.
            wizarro = speakers[2];
            var wizarroUnit = wizarro.GetComponent<Unit>();
            wizarroUnit.anim.GetComponent<Animator>().SetTrigger("summonscrap");

            yield return new WaitForSeconds(0.6f);

            var pos = (Vector2) wizarro.transform.position + Vector2.down;

            // 20 above the summoner's last sorting order, so the burst draws in front of him.
            int scrapOrder = wizarro.GetComponentInChildren<RecursiveSortingOrder>().LastOrderChange+20;
            DropScrap(50, pos, scrapOrder);
            yield return new WaitForSeconds(3.5f);
        }

        private void DropScrap(int amount, Vector2 pos, int sortOrder)
        {
            // The reward is added through ScrapPanel before any effect is made, so the count
            // changes even if no burst appears.
            ScrapPanel.instance.GainScrap(amount);
            if (this != null)
            {
                var burstObj = Instantiate(Resources.Load<GameObject>("Prefabs/FlashbackSurvivor/ScrapBurst"));
                burstObj.transform.position = pos;
                // The burst object removes itself after 5 seconds.
                Destroy(burstObj, 5);
                var emitter = burstObj.GetComponentInChildren<ParticleSystem>();
                emitter.GetComponent<Renderer>().sortingOrder = sortOrder;
                // The particle count is capped at 100: 50 scrap emits 50 particles, 250 emits 100.
                emitter.Emit(Mathf.Min(100, amount));
            }
        }
    }
}
