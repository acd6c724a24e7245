/*
 * Runs the final hardcore scene and its scripted exit. Start records the enemy count so each kill
 * reveals one more blood pool during combat, and the pre-combat part shows a dialogue at the
 * raider door before the camera returns. After the battle it clears the board, swaps the cast
 * between dialogue events, plays the news rip and the mod-unloading window, marks hardcore mode
 * complete, and completes the scene load itself, which the base sequence started before calling
 * PostCombatSequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
    public class Scene9Sequencer : SceneSequencer
    {
        [Header("Scene 9")]
        [SerializeField] private List<string> raiderDoorSpeakerIds;
        [SerializeField] private DialogueSpeaker cacheMaster;
        [SerializeField] private DialogueSpeaker butler;
        [SerializeField] private Animation environmentFadeAnim;

	    [SerializeField] private AutoScrollText modWindow;
	    [SerializeField] private List<GameObject> bloodPools;
        [SerializeField] private GameObject hardcoreEdge;

        [Header("News Rip")]
        [SerializeField] private Camera backCamera;
        [SerializeField] private GameObject newsRip;

        private List<DialogueSpeaker> raiderDoorSpeakers;
        /// <summary>
        /// Enemy count when the scene starts; OnCombatUpdate compares the live count against it to
        /// count kills.
        /// </summary>
        private int startTeamCount;

        private readonly Vector2 ORIGIN_POS = new Vector2(-4.86f, -3.04f); 
        private readonly Vector2 RAIDER_POS = new Vector2(2.72f, 3.73f); 

        protected override void Start()
        {
            base.Start();

            startTeamCount = UnitManager.instance.enemyTeam.Count;

            camera.GetComponent<Animation>().Play("distortiontransition_2");

            if (!GameData.SurvivorData.progressFlags.Contains("HardcoreModeStarted"))
                GameData.SurvivorData.progressFlags.Add("HardcoreModeStarted");
        }

	    protected override void OnCombatUpdate()
	    {
	        // Kills minus one: starting with 4 enemies and 2 left gives index 1; with no kills it
	        // is -1 and the bounds check skips it. Pools switched on earlier stay on, since
	        // nothing turns them off until the battle ends.
	        var bloodPoolIndex = startTeamCount - UnitManager.instance.enemyTeam.Count - 1;
            if(bloodPoolIndex >= 0 && bloodPoolIndex < bloodPools.Count)
			    bloodPools[bloodPoolIndex].SetActive(true);
	    }

	    protected override IEnumerator PreCombatSequence()
        {
            yield return new WaitForEndOfFrame();

            raiderDoorSpeakers = GetSpeakersFromIds(raiderDoorSpeakerIds);
            // cacheMaster is a serialized reference appended directly, bypassing the id lookup, so
            // it is always the last entry of this cast.
            raiderDoorSpeakers.Add(cacheMaster);
            speakers = GetSpeakersFromIds(speakerIds);

            camera.MoveTo(RAIDER_POS);

            DialogueHandler.instance.RunEventById("FlashbackHardcoreCache1", raiderDoorSpeakers);
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            // speakers[0] is the first id in speakerIds that matched a unit.
            speakers[0].GetComponentInChildren<CharacterFace>().SetEmotion(CharacterFace.Emotion.Possessed);
            yield return new WaitForSeconds(0.5f);
            camera.MoveTo(ORIGIN_POS);

            SurvivorCameraController.instance.swaySpeed = 0.2f;
        }

	    protected override IEnumerator PostCombatSequence()
	    {
            // Removes the hardcore edge, spikes and blood pools so the epilogue plays on a clear
            // board.
            hardcoreEdge.SetActive(false);

	        GridManager.instance.ClearSpikes();

		    foreach (GameObject blood in bloodPools)
	            blood.SetActive(false);

		    SurvivorCameraController.instance.DisableSway();
	        speakers = GetSpeakersFromIds(speakerIds);
	        // cacheMaster sits last, after the units found by id; it is swapped for butler before
	        // the later dialogue events.
	        speakers.Add(cacheMaster);

			CheatsHandler.instance.HideInterface();

            AudioController.Instance.SetLoop("wasteland");
            AudioController.Instance.FadeInLoop();

			camera.MoveTo(RAIDER_POS);
            camera.MoveSpeed = 1f;
	        // Started without waiting, so the survivor walks while the camera pans.
	        StartCoroutine(MoveThenFace("Survivor", new Vector2(3, 3), Facing.Right));

	        yield return new WaitForSeconds(6f);

	        speakers[0].SpeakMessage("'Sarsaparilla'");
	        yield return new WaitForSeconds(1f);

	        environmentFadeAnim.Play();
            // The back camera and the news rip are switched on together; the rip is hidden again
            // just after the shot below.
            backCamera.gameObject.SetActive(true);
	        newsRip.SetActive(true);

            yield return new WaitForSeconds(2.25f); //wait for character fade
            yield return new WaitForSeconds(4.5f);

            AudioController.Instance.FadeOutLoop(0.35f);
            camera.MoveTo(new Vector2(4.5f, 7));
            camera.MoveSpeed = 0.5f; 
	        yield return new WaitForSeconds(6f);

	        // Swaps the cast so the two following dialogue events get butler in place of
	        // cacheMaster.
	        speakers.Remove(cacheMaster);
	        speakers.Add(butler);

            DialogueHandler.instance.RunEventById("FlashbackHardcoreCache3", speakers);
	        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

	        butler.SpeakMessage("[c:F]Come on Rust,[w:0.3] there's a room for you at the Six Pint[-]");
	        yield return new WaitUntil(() => !butler.isSpeaking);

            var rustAnim = speakers[0].GetComponentInChildren<Animator>();

            // The shot trigger on speakers[0] and the hit trigger on butler are 0.15 seconds
            // apart, with the news rip removed in between.
            rustAnim.SetTrigger("singleshot");
	        yield return new WaitForSeconds(0.15f);
	        newsRip.SetActive(false);

	        var butlerAnim = butler.GetComponentInChildren<Animator>();

	        butlerAnim.SetTrigger("takehit");
	        yield return new WaitForSeconds(2f);

	        DialogueHandler.instance.RunEventById("FlashbackHardcoreCache4", speakers);
	        yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

	        yield return new WaitForSeconds(1f);
            camera.GetComponent<Animation>().Play("distortiontransition_1");

            AudioController.Instance.PlaySound("negate");
            AudioController.Instance.PlaySound("tvglitch");
            // Loop volume drops to zero right after the glitch sounds, leaving only one-shot
            // sounds under the mod window.
            AudioController.Instance.SetLoopVolume(0);

	        yield return new WaitForSeconds(1f);
            AudioController.Instance.PlaySound("glitch");
            AudioController.Instance.PlaySound("Load_Mod");
		    modWindow.gameObject.SetActive(true);

	        // Only these two phrases are localized; the filename and header lines in the list are
	        // passed as written.
	        var localizedUnpackingAssets = Localization.LocalizeText("Unpacking assets", false);
	        var localizedUnloading = Localization.LocalizeText("UNLOADING", false);
			modWindow.StartScroll(new List<string> {
				"unloading mode: 'hardcore_mode.mod'",
		        $"{localizedUnloading} 0%",
		        $"{localizedUnloading} 10%",
		        $"{localizedUnloading} 30%",
		        $"{localizedUnloading} 77%",
		        $"{localizedUnloading} 80%",
		        $"{localizedUnloading} 90%",
		        $"{localizedUnloading} 100%",
				"Loading mod assets for 'SWK.mod'",
		        $"{localizedUnpackingAssets} 0%",
		        $"{localizedUnpackingAssets} 2%",
		        $"{localizedUnpackingAssets} 5%",
		        $"{localizedUnpackingAssets} 6%",
				"groonda.model",
				"groonda_jacket.model",
		        $"{localizedUnpackingAssets} 12%",
				"groonda.stats",
		        $"{localizedUnpackingAssets} 28%",
		        $"{localizedUnpackingAssets} 29%",
		        $"{localizedUnpackingAssets} 31%",
		        $"{localizedUnpackingAssets} 56%",
				"mrsquarrel.npc",
		        $"{localizedUnpackingAssets} 61%",
				"superweaselkid.scene",
		        $"{localizedUnpackingAssets} 65%",
		        $"{localizedUnpackingAssets} 66.6%",
		        $"{localizedUnpackingAssets} 85%",
		        $"{localizedUnpackingAssets} 88%",
		        $"{localizedUnpackingAssets} 90%",
		        $"{localizedUnpackingAssets} 100%",
			});

			yield return new WaitForSeconds(2f);

            GameData.SurvivorData.progressFlags.Add("HardcoreModeComplete");
            // Finishes the load the base sequence started; the long wait after it holds
            // PostCombatSequence open, so the base steps that follow its return, the scene flag,
            // the fade and a second CompleteAsyncLoad, stay on hold for 200 seconds.
            SceneLoader.CompleteAsyncLoad();
            yield return new WaitForSeconds(200f);
        }
    }
}
