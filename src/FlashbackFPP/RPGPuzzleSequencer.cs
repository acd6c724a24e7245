/*
 * Stages the turn-based battle scene. Start turns off pausing and lowers the mechanic's crit
 * chance buff. The public coroutines run dialogue, reveal code blocks, and move from the first
 * encounter to the second with a new backdrop and a looping calamity sound. They also play the win
 * or lose ending. Most dialogue steps lock pausing and puzzles, wait until the dialogue handler
 * reports no interaction, and then unlock them. The win and lose paths both hand off to
 * EndSceneSequence, which shows tentacles and completes the puzzle, and Update keeps the calamity
 * sound paused while the game panel is paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FlashbackSorceress;

namespace FlashbackFPP
{
    public class RPGPuzzleSequencer : CodePuzzleSequencer
    {
        [Header("FPP Battle")]
        [SerializeField]
        private PlayerBattleUnit mechanic;

        [SerializeField]
        private DialogueSpeaker mechanicSpeaker;
        [SerializeField]
        private CodeBlock block1;
        [SerializeField]
        private CodeBlock block2;
        [SerializeField]
        private CodeBlock block3;
        [SerializeField]
        private GameObject vallamirEdges;
        [SerializeField]
        private GameObject clouds;
        [SerializeField]
        private GameObject vallamirSky;
        [SerializeField]
        private GameObject windParticles;
        [SerializeField]
        private List< GameObject> endSceneTentacles;
        [SerializeField]
        private List< GameObject> winTentacles;
        [Header("Encounters")]
        [SerializeField]
        private EncounterData encounter1;
        [SerializeField]
        private EncounterData encounter2;

        private AudioSource calamitySound;

        protected override void Start()
        {
            base.Start();

            GamePanel.instance.CanPause = false;
            // The value is subtracted, not assigned, so it combines with any buff the mechanic
            // already has.
            mechanic.critChanceBuff -= 0.15f;
        }

        protected override void Update()
        {
            if (InGameOptions.Paused) { return; }
            base.Update();

            // calamitySound stays null until StartSecondEncounter creates it, so this does nothing
            // before then. Afterwards it pauses the sound when the panel pauses and plays it again
            // when the panel is unpaused.
            if (calamitySound != null)
            {
                if (GamePanel.instance.Paused && calamitySound.isPlaying)
                {
                    calamitySound.Pause();
                }
                else if (!GamePanel.instance.Paused && !calamitySound.isPlaying)
                {
                    calamitySound.Play();
                }
            }
        }

        public IEnumerator StartBattle()
        {
            BattleManager.instance.Initialize(encounter1);
            yield break;
        }

        public IEnumerator FirstTurnDialogue()
        {
            GamePanel.instance.CanPause = false;
            DialogueHandler.instance.RunEventById("FlashbackFPPBattle2", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            // block1 appears only after the dialogue has closed.
            block1.gameObject.SetActive(true);
            AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
            NodesPanel.instance.PuzzlesAllowed = true;
            GamePanel.instance.CanPause = true;
        }

        public IEnumerator NeedManaDialogue()
        {
            GamePanel.instance.CanPause = false;
            NodesPanel.instance.PuzzlesAllowed = false;
            DialogueHandler.instance.RunEventById("FlashbackFPPBattle3", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            block2.gameObject.SetActive(true);
            AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
            NodesPanel.instance.PuzzlesAllowed = true;
            GamePanel.instance.CanPause = true;
        }

        public IEnumerator StartSecondEncounter()
        {
            // Pausing and puzzles stay locked when this coroutine ends, and RevealFinalBlock turns
            // both back on.
            GamePanel.instance.CanPause = false;
            NodesPanel.instance.PuzzlesAllowed = false;

            VoiceLogManager.instance.QueueVO("scene3_itwaschaos", false, false);
            yield return new WaitForSeconds(5f);

            AudioController.Instance.PlaySound("rock_thump");
            FPPCodeCameraController.instance.Effects.FadeIn(Color.white, 3f, true);
            FPPGameCameraController.instance.ShakeCamera(0.03f, 0.04f, 5f, float.MaxValue);
            block2.gameObject.SetActive(true);

            // Adds a looping calamity source to this object at low volume, and Update then matches
            // its playback to the panel's pause state.
            calamitySound = gameObject.AddComponent<AudioSource>();
            calamitySound.clip = AudioController.Instance.GetLoop("calamity");
            calamitySound.volume = 0.025f;
            calamitySound.loop = true;
            calamitySound.Play();
            calamitySound.transform.position = transform.position;

            // Swaps the backdrop: the vallamir edges and sky appear while the clouds and wind
            // particles are hidden.
            vallamirEdges.SetActive(true);
            vallamirSky.SetActive(true);
            clouds.SetActive(false);
            windParticles.SetActive(false);

            // The mechanic is reactivated before the second encounter is initialized.
            mechanic.Reactivate();
            BattleManager.instance.Initialize(encounter2);
        }

        public IEnumerator RevealFinalBlock()
        {
            yield return new WaitForSeconds(1f);
            block3.gameObject.SetActive(true);
            AudioController.Instance.PlaySound("FPP_CodeBlock_Appear");
            yield return new WaitForSeconds(1f);
            DialogueHandler.instance.RunEventById("FlashbackFPPBattle5", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            GamePanel.instance.CanPause = true;
            NodesPanel.instance.PuzzlesAllowed = true;
        }

        public IEnumerator WinSecondEncounter()
        {
            GamePanel.instance.CanPause = false;
            NodesPanel.instance.PuzzlesAllowed = false;
            AudioController.Instance.PauseLoop();

            // The achievement is unlocked before any waiting, so it is granted even if the rest of
            // this coroutine never runs.
            AchievementManager.Unlock(Achievement.ACH_FPP_SKILL);

            yield return new WaitForSeconds(1.5f);

            DialogueHandler.instance.RunEventById("FlashbackFPPBattleWin", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            // Each win tentacle flashes the screen and appears 0.8 s after the one before, so
            // three tentacles take 2.4 s.
            for (int i = 0; i < winTentacles.Count; i++)
            {
                AudioController.Instance.PlaySound("battle_start");
                FPPCodeCameraController.instance.Effects.FadeIn(Color.white, 1f, true);
                winTentacles[i].SetActive(true);
                yield return new WaitForSeconds(0.8f);
            }

            DialogueHandler.instance.RunEventById("FlashbackFPPBattleWin2", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            // EndSceneSequence is started but not awaited, so this coroutine ends while the end
            // sequence runs separately.
            StartCoroutine(EndSceneSequence());
            yield break;
        }

        public IEnumerator LoseEncounter()
        {
            GamePanel.instance.CanPause = false;
            NodesPanel.instance.PuzzlesAllowed = false;
            AudioController.Instance.PauseLoop();

            DialogueHandler.instance.RunEventById("FlashbackFPPBattleLose", new List<DialogueSpeaker>() { mechanicSpeaker });
            yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);

            // Sets the mechanic's move off trigger and waits 2 s before the end sequence starts.
            mechanic.anim.SetTrigger("move off");
            yield return new WaitForSeconds(2f);

            StartCoroutine(EndSceneSequence());
        }

        private IEnumerator EndSceneSequence()
        {
            VoiceLogManager.instance.QueueVO("scene3_end", false, false);

            // The gaps get shorter: 1 s after tentacles 0 and 1, 0.4 s after 2 to 4, and 0.2 s
            // after the rest. Seven tentacles take 1+1+0.4×3+0.2×2 = 3.6 s before the puzzle
            // completes.
            for (int i = 0; i < endSceneTentacles.Count; i++)
            {

                AudioController.Instance.PlaySound("battle_start");
                FPPCodeCameraController.instance.Effects.FadeIn(Color.white, 1f, true);
                endSceneTentacles[i].SetActive(true);
                if (i < 2)
                {
                    yield return new WaitForSeconds(1f);
                }
                else if (i < 5)
                {
                    yield return new WaitForSeconds(0.4f);
                }
                else
                {
                    yield return new WaitForSeconds(0.2f);
                }
            }

            // Audio mixing is reset before the puzzle is marked completed.
            ResetAudioMixing();
            PuzzleScene.instance.SetPuzzleCompleted();
        }
    }
}
