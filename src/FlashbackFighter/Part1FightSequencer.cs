/*
 * Runs a chain of fights against fighterPrefabs in order. The index is kept in saved flashback
 * state under SAVE_ID, so a reload resumes at the same fight. NextFighter advances that index,
 * resets the fight, and picks the tint and background by the same index. Winning one of the first
 * three fights plays an exit coroutine: the hook grabs the opponent and a teleporter drops,
 * leading to the patch panel, whose callback fades into the next fight. Losing one of them steps
 * the saved index back and loads the game-over scene, while fight 3 ends through FinalSequence,
 * triggered from Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFighter
{
    public class Part1FightSequencer : FightSequencer
    {
        [Header("Part 1")]
        [SerializeField] private int fighterIndex;
        [SerializeField] private FighterCameraController camController;
        [SerializeField] private List<GameObject> fighterPrefabs; 
        [SerializeField] private List<GameObject> backgroundObjects;
        /// <summary>
        /// colorTints and backgroundObjects are indexed by fighterIndex alongside fighterPrefabs.
        /// </summary>
        [SerializeField] private List<Color> colorTints;
        [SerializeField] private ExitTeleporter teleporter;
        [SerializeField] private NewsRipDisplayer newsRip1;
        [SerializeField] private NewsRipDisplayer newsRip2;
        [SerializeField] private GrabHook hook;
        [SerializeField] private Animation uiAnimation;
        [SerializeField] private PatchPanel patchPanel;
        [SerializeField] private Camera effectsCamera;

        /// <summary>
        /// Key of the saved flashback state whose intVal stores fighterIndex.
        /// </summary>
        private const string SAVE_ID = "Part1FightIndex";
        
        protected override void Awake()
        {
            base.Awake();
            
            // The flash starts white but fully transparent, ready for the transitions to fade it
            // in.
            flash.GetComponent<SpriteRenderer>().enabled = true;
            flash.GetComponent<SpriteRenderer>().color = Color.white;
            flash.intendedAlpha = 0;
        }

        protected override void Start()
        {
            SaveLoad.SaveState state = GameData.GetFlashbackState(SAVE_ID);

            // A first visit stores -1, which NextFighter increments to the first fight, index 0.
            if (state == null)
            {
                state = GameData.CreateFlashbackState(SAVE_ID);
                state.intVal = -1;
            }

            fighterIndex = state.intVal;
            
            NextFighter();
        }

        private void DoAlligatorEasterEgg()
        {
            GetComponentInChildren<DialogueSpeaker>().SpeakMessage(
                "What the [profanity:S]!%^&[profanity:E] u doin back here m8?[w:0.3]");
        }

        private void Update()
        {
            if (InGameOptions.Paused) return;
            
            // Debug skip: sets the player's round count to 3, runs OnMatchOver directly, frees the
            // player and hides the opponent.
            if (S6Debug.AltSkipKeyHeld())
            {
                AudioController.Instance.PauseLoop();
                playerRoundsWon = 3;
                OnMatchOver();
                (player as PlayerFighterController).SetMovementLocked(false);
                opponent.gameObject.SetActive(false);
            }
            
            // In fight 3, once the opponent has no mana left or either side has won two or more
            // rounds, the glitch ending starts when the opponent is one hit from knockout or the
            // player is under a quarter health; at 20% health with the score 2-1 it starts at
            // once, provided neither fighter is knocked out.
            if (fighterIndex == 3 && opponent != null)
            {
                AIChandrelle opp = opponent.GetComponent<AIChandrelle>();
                bool fightNotOver = !opp.KnockedOut && !player.KnockedOut;
                bool chandrelleReadyForGlitch =
                    opp.remainingMana <= 0f || PlayerWins > 1 ||
                    OpponentWins > 1;

                if (fightNotOver && chandrelleReadyForGlitch)
                {
                    if (opp.OneHitFromKO || player.NormalizedHealth < 0.25f)
                    {
                        // Chandrelle one hit from KO
                        enabled = false;
                    
                        // enabled was just cleared, so Update stops and FinalSequence starts only
                        // once.
                        opp.GlitchOut();
                        StartCoroutine(FinalSequence());
                    }
                }
            }
        }

        private void SetFighterColor(FighterController fighter)
        {
            HittableCharacterAnimationController fighterObj = fighter.GetComponentInChildren<HittableCharacterAnimationController>();

            // Requires each fighter to carry this component.
            fighterObj.defaultColor = colorTints[fighterIndex];
            fighterObj.SetColorDefault();
        }

        protected override void OnRoundBegin()
        {
            // Two or more opponent round wins make the player angry, whatever the player's own
            // count.
            if (OpponentWins > 1)
            {
                player.FaceEmotion = CharacterFace.Emotion.Angry;
            }
            // Otherwise the face follows which side is ahead in rounds.
            else if (OpponentWins > PlayerWins)
            {
                player.FaceEmotion = CharacterFace.Emotion.Quiet;
            }
            else
            {
                player.FaceEmotion = CharacterFace.Emotion.Calm;
            }

            // Fight 3's opponent begins each round with its standing flag off.
            switch (fighterIndex)
            {
                case 3:
                    opponent.GetComponentInChildren<Animator>().SetBool("standing", false);
                    break;
            }
        }

        protected override void OnMatchOver()
        {
            RoundBannerUI.instance.ShowKO();
            
            // Three or more round wins count as winning the match; fight 3 has no case here
            // because it ends through FinalSequence.
            if (PlayerWins > 2)
            {
                switch (fighterIndex)
                {
                    case 0:
                        StartCoroutine(EndFight1());
                        break;
                    case 1:
                        StartCoroutine(EndFight2());
                        break;
                    case 2:
                        StartCoroutine(EndFight3());
                        break;
                }
            }
            else
            {
                // A loss in fights 0 to 2 saves the index one lower, so when Start and NextFighter
                // run again they land on the same fight; losing fight 2 saves 1, which becomes 2
                // again. A loss in fight 3 does nothing here.
                if (fighterIndex < 3)
                {
                    fighterIndex--;
                    GameData.GetFlashbackState(SAVE_ID).intVal = fighterIndex;
                    StartCoroutine(GameOver());
                }
            }
        }

        private IEnumerator GameOver()
        {
            // Loading starts before the flash so it can be completed once the screen has gone
            // white 0.35 seconds later; timeScale is reset to 1 first.
            SceneLoader.StartAsyncLoad("flashback_fighter_gameover");
            
            flash.speed = 10;
            flash.intendedAlpha = 1f;
            
            yield return new WaitForSeconds(0.35f);

            Time.timeScale = 1f;
            SceneLoader.CompleteAsyncLoad();
        }

        protected override void OnFightersSpawned()
        {
            SetFighterColor(player);
            SetFighterColor(opponent);

            newsRip1.gameObject.SetActive(fighterIndex == 0);
            newsRip2.gameObject.SetActive(fighterIndex == 3);
        }

        private void ShowPatchPanel()
        {
            StartCoroutine(DoShowPatchPanel());
        }

        private IEnumerator DoShowPatchPanel()
        {
            // The flash covers the screen quickly, the player is hidden and the panel shown
            // beneath it, then the flash fades back.
            flash.GetComponent<SpriteRenderer>().enabled = true;
            flash.intendedAlpha = 1f;
            flash.speed = 30f;
            
            yield return new WaitForSeconds(0.075f);
            player.gameObject.SetActive(false);
            // The panel calls StartNextFighterTransition when done, which is how a won fight leads
            // to the next one.
            patchPanel.Show(StartNextFighterTransition, fighterIndex);
            effectsCamera.gameObject.SetActive(true);

            flash.intendedAlpha = 0f;
            flash.speed = 5f;
        }

        private void StartNextFighterTransition()
        {
            StartCoroutine(FadeToNextFighter());
        }

        private IEnumerator FadeToNextFighter()
        {
            AudioController.Instance.PlaySound("Teleporter_Use");
            
            flash.GetComponent<SpriteRenderer>().enabled = true;
            flash.intendedAlpha = 1f;
            flash.speed = 30f;
            
            // The teleporter reset, save and fight swap all happen while the screen is white.
            yield return new WaitForSeconds(0.075f);
            teleporter.Reset();
            SaveLoad.SaveManager.Save();

            NextFighter();
            
            // Loop volume drops to zero and is faded back in as the new fight starts.
            AudioController.Instance.SetLoopVolume(0f);
            AudioController.Instance.FadeInLoop(0.5f, 1f);
            
            effectsCamera.gameObject.SetActive(false);
            
            flash.intendedAlpha = 0f;
            // A slow flash speed of 2 lets the white fade out gently; speed 30 is restored after 5
            // seconds for the next quick flash.
            flash.speed = 2f;

            yield return new WaitForSeconds(5f);
            flash.speed = 30f;
        }

        private void NextFighter()
        {
            // Each fight start lifts the camera and holds it before the pan down, and plays the UI
            // animation.
            camController.InitializeFight();
            uiAnimation.Play();
            // Clamping keeps the index on the last fight: with four prefabs, 3 + 1 stays 3, and a
            // saved -1 becomes 0.
            fighterIndex = Mathf.Clamp(fighterIndex + 1, 0, fighterPrefabs.Count - 1);
            // Saved before the SXSW_DEMO override, so with that flag set the stored value stays 0
            // while fight 1 is played.
            GameData.GetFlashbackState(SAVE_ID).intVal = fighterIndex;

            if (ScriptDefines.SXSW_DEMO && fighterIndex == 0)
            {
                fighterIndex = 1;
            }

            GameObject opponentToSpawn = fighterPrefabs[fighterIndex];
            ResetFight(opponentToSpawn);

            // The music restarts for every fight after the first, except fight 1 when SXSW_DEMO is
            // set.
            if (fighterIndex > 0)
            {
                if (fighterIndex != 1 || !ScriptDefines.SXSW_DEMO)
                {
                    AudioController.Instance.RestartLoop();
                }
            }

            // Only the background at the current index stays active.
            foreach (var obj in backgroundObjects)
            {
                obj.SetActive(obj == backgroundObjects[fighterIndex]);
            }
        }

        /// <summary>
        /// Fight 0's exit: the hook takes the opponent, the first news rip appears with a glitch
        /// sound, the player is freed with no opponent, and 5 seconds later a teleporter lands at
        /// the player's x and leads to the patch panel.
        /// </summary>
        private IEnumerator EndFight1()
        {
            yield return new WaitForSeconds(1f);
            hook.GrabTransform(opponent.transform);
            
            yield return new WaitForSeconds(1.5f);
            AudioController.Instance.PlaySound("glitch");
            newsRip1.SetRipShown(true);
            
            player.enabled = true;
            player.SetOpponent(null);
            
            yield return new WaitForSeconds(5f);
            teleporter.DropTeleporter(ShowPatchPanel, player.transform.position.x);
        }

        /// <summary>
        /// Fights 1 and 2 share this shorter exit, with no news rip and a 1.5-second wait before
        /// the teleporter.
        /// </summary>
        private IEnumerator EndFight2()
        {
            yield return new WaitForSeconds(1f);
            hook.GrabTransform(opponent.transform);
            
            player.enabled = true;
            player.SetOpponent(null);
            
            yield return new WaitForSeconds(1.5f);
            teleporter.DropTeleporter(ShowPatchPanel, player.transform.position.x);
        }

        private IEnumerator EndFight3()
        {
            yield return new WaitForSeconds(1f);
            hook.GrabTransform(opponent.transform);
            
            player.enabled = true;
            player.SetOpponent(null);
            
            yield return new WaitForSeconds(1.5f);
            teleporter.DropTeleporter(ShowPatchPanel, player.transform.position.x);
        }

        /// <summary>
        /// Set just before the final teleporter drops and cleared by ContinueFinalSequence;
        /// FinalSequence checks it every frame while waiting.
        /// </summary>
        private bool waitingOnTeleporter;
        
        private IEnumerator FinalSequence()
        {
            // The next scene loads in the background for the whole sequence and is completed only
            // once the flash has covered the screen at the end.
            SceneLoader.StartAsyncLoad("flashback_fighter_3");
            
            AudioController.Instance.StopLoop();
            opponent.enabled = false;
            (player as PlayerFighterController).SetMovementLocked(false);
            player.SetOpponent(null);
            player.FaceEmotion = CharacterFace.Emotion.Quiet;
            
            yield return new WaitForSeconds(2.5f);
            
            DialogueHandler.instance.RunEventById("FlashbackFighterChandrelleGlitch",         
                new List<DialogueSpeaker>
                {
                    player.GetComponent<DialogueSpeaker>(),
                    opponent.GetComponent<DialogueSpeaker>()
                });

            // Waits until the glitch dialogue has finished before the opponent vanishes.
            while (DialogueHandler.instance.interactionOccurring)
            {
                yield return new WaitForEndOfFrame();
            }
            
            screenEffects.GlitchScreen(0.3f);
            AudioController.Instance.PlaySound("glitch");
            opponent.gameObject.SetActive(false);
            
            newsRip2.SetRipShown(true);
            
            // With SXSW_DEMO set, the sequence fades to white and moves to a different flashback
            // scene instead of the teleporter ending.
            if (ScriptDefines.SXSW_DEMO)
            {
                yield return new WaitForSeconds(4f);
            
                flash.intendedAlpha = 1f;
                flash.speed = 1.5f;
                yield return new WaitForSeconds(2f);
                FlashbackManager.instance.NewSceneFromFlashback("flashback_sorceress_1");
            }
            else
            {
                yield return new WaitForEndOfFrame();
                player.GetComponent<PlayerFighterController>().SetMovementLocked(false);
                yield return new WaitForSeconds(5f);
                waitingOnTeleporter = true;
                teleporter.DropTeleporter(ContinueFinalSequence, player.transform.position.x);
                teleporter.muteAudio = true;
                
                while (waitingOnTeleporter)
                {
                    yield return new WaitForEndOfFrame();
                }
                
                // Unpauses the InputControlledAudio loop once the teleporter callback has fired.
                InputControlledAudio.instance.SetLoopPaused(false);
                yield return new WaitForSeconds(1f);
                
                DialogueSpeaker speaker = player.GetComponent<DialogueSpeaker>();
                speaker.SpeakMessage("Hey [w:0.4]uh [w:0.5]announcer guy?");

                // Each line waits for the speaker to finish, then one second more.
                while (speaker.isSpeaking)
                {
                    yield return new WaitForEndOfFrame();
                }
                
                yield return new WaitForSeconds(1f);
                speaker.SpeakMessage("[e:Quiet]Take me back to the training room.");
                
                while (speaker.isSpeaking)
                {
                    yield return new WaitForEndOfFrame();
                }
                
                yield return new WaitForSeconds(1f);
                
                flash.GetComponent<SpriteRenderer>().enabled = true;
                flash.intendedAlpha = 1f;
                
                yield return new WaitForSeconds(0.075f);
                // Completing the load while the flash is opaque hides the cut.
                SceneLoader.CompleteAsyncLoad();
                
                flash.intendedAlpha = 0f;
            }
        }

        private void ContinueFinalSequence()
        {
            waitingOnTeleporter = false;
        }
    }
}
