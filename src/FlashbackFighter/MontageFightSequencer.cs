/*
 * Plays a fight montage as a list of sections, each swapping in a new opponent prefab with its own
 * tint, background, camera height, letterbox and player tweaks. A section ends after a set number
 * of hits on the opponent, unless waitForLoopEnd holds it. In slow-motion sections it instead ends
 * when the music's half-loop repeats after the player's super punch. Both paths flash white and
 * call NextFighter, the only place fighterIndex, the shared cursor into sections, is advanced.
 * Start must spawn the player before NextFighter runs, since NextFighter and OnFightersSpawned
 * both use it. Stepping past the last section freezes the fighters and shows the patch panel,
 * whose callback loads the next scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace FlashbackFighter
{
    public class MontageFightSequencer : FightSequencer
    {
        /// <summary>
        /// Per-section settings read by NextFighter when the section starts; waitingForLoop is set
        /// at run time by the super punch rather than in the Inspector.
        /// </summary>
        [Serializable]
        public class MontageSection
        {
            public GameObject fighterPrefab;
            public GameObject background;
            public Color colorTint;
            public float cameraPositionY = -0.5f;
            /// <summary>
            /// Compared with &gt;= in OnOpponentHit, so a value of 0 or 1 advances on the first
            /// hit.
            /// </summary>
            public int hitsToNextSection;
            public bool showLetterbox;
            public bool hideLetterbox;
            public bool waitForLoopEnd;
            public bool slowMotionPunch;
            public bool switchBodySprites;
            public bool noKnockback;
            public float windFactor;
            public bool resetPosition;
            [HideInInspector] public bool waitingForLoop;
            public bool resetOpponent;
        }
        
        [Header("Montage")]
        [SerializeField] private int fighterIndex;
        [SerializeField] private List<MontageSection> sections;

        [Header("Body Sprites")]
        public Sprite torso;
        public Sprite upperArm;
        public Sprite lowerArm;
        public Sprite lowerArmInner;

        [Header("Scene References")]
        [SerializeField] private Animation frameBoxes;
        [SerializeField] private GameObject cameraRig;
        [SerializeField] private Animation wipeTransition;
        [SerializeField] private SpriteRenderer fadeOutBox;
        [SerializeField] private PatchPanel patchPanel;
        [SerializeField] private Animator irvingAnim;

        /// <summary>
        /// Counts hits in the current section; reset to zero only when a hit reaches the section's
        /// threshold.
        /// </summary>
        private int hitsThisSection;
        /// <summary>
        /// Level time of the last accepted NextFighter call, used to drop a second switch within
        /// half a second.
        /// </summary>
        private float lastSectionSwitch;
        /// <summary>
        /// Kept so the next opponent can play the hit reaction matching the strike that ended the
        /// previous section.
        /// </summary>
        private FighterController.StrikeType lastStrikeType;
        /// <summary>
        /// Latches once the final fade has begun, so the box stays opaque after TimeUntilRepeat
        /// wraps back above 1.5.
        /// </summary>
        private bool fadingStarted;

        protected override void Start()
        {
            flash.SetColor(Color.white);
            flash.intendedAlpha = 0;
            irvingAnim.SetBool("standing", false);
            SpawnPlayer();
            NextFighter();
            
            // Half-loop repeats drive both the super-punch section change and the end of the final
            // section.
            InputControlledAudio.instance.HalfLoopRepeat += OnHalfLoopRepeat;
            player.StartSuperPunch += OnSuperPunchStart;
        }

        private void Update()
        {
            if (InGameOptions.Paused)
            {
                return;
            }

            // On the last section the white box fades in over the final 1.5 seconds before the
            // music repeats: t = 0.75 gives alpha (1.5 - 0.75) / 1.5 = 0.5, and before the fade
            // starts the box is kept clear.
            if (fighterIndex == sections.Count - 1)
            {
                fadeOutBox.enabled = true;
                float alpha = 1f;
                float t = InputControlledAudio.instance.TimeUntilRepeat;
                if (t < 1.5f)
                {
                    alpha = (1.5f - t) / 1.5f;
                    fadingStarted = true;
                }
                else if (!fadingStarted)
                {
                    alpha = 0f;
                }
                
                fadeOutBox.color = new Color(1f, 1f, 1f, alpha);
            }
            else
            {
                if (fighterIndex > sections.Count - 1)
                {
                    return;
                }
                
                // Until the super punch has started, the player's next strike is flagged as the
                // super punch only while the opponent is tired and the normalized time left to the
                // half-loop repeat is under 0.65; every other frame clears the flag.
                if (sections[fighterIndex].slowMotionPunch && !sections[fighterIndex].waitingForLoop)
                {
                    AIAggressiveStriking opp = opponent as AIAggressiveStriking;
                    float t = InputControlledAudio.instance.TimeUntilHalfLoopRepeatNormalized;
                    
                    if (opp.Tired && t < 0.65f)
                    {
                        player.doSuperPunchNext = true;
                    }
                    else
                    {
                        player.doSuperPunchNext = false;
                    }
                }
            }
        }

        private void OnDisable()
        {
            InputControlledAudio.instance.HalfLoopRepeat -= OnHalfLoopRepeat;
        }

        private void OnSuperPunchStart()
        {
            // Marks the section so the next HalfLoopRepeat advances it.
            sections[fighterIndex].waitingForLoop = true;
            // Time nearly stops shortly after the punch begins; FadeToNextFighter restores
            // timeScale to 1 when the section changes.
            CustomCoroutine.WaitThenExecute(0.025f, () => { Time.timeScale = 0.015f; });
            player.enabled = false;
            
            // Starts the next music loop and sets its playback time from the end using the
            // remaining half-loop time, before the section change that the next HalfLoopRepeat
            // triggers.
            InputControlledAudio.instance.PlayNextLoop();
            InputControlledAudio.instance.SetLoopTimeFromEnd(9, InputControlledAudio.instance.HalfTimeUntilRepeat);
        }
        
        private void OnHalfLoopRepeat()
        {
            // Clearing waitForLoopEnd first lets NextSection pass its guard.
            if (sections[fighterIndex].waitingForLoop)
            {
                sections[fighterIndex].waitForLoopEnd = false;
                NextSection();
            }
            
            // On the final section every half-loop repeat tries to advance, which steps past the
            // end and starts the closing sequence, unless that section's waitForLoopEnd blocks it.
            if (fighterIndex == sections.Count - 1)
            {
                NextSection();
            }
        }

        private void OnOpponentHit(FighterController.StrikeType strike)
        {
            lastStrikeType = strike;
            hitsThisSection++;

            // With hitsToNextSection set to 3, the third hit advances and the count restarts at
            // zero; the counter is reset even when waitForLoopEnd made NextSection refuse.
            if (hitsThisSection >= sections[fighterIndex].hitsToNextSection)
            {
                NextSection();
                hitsThisSection = 0;
            }
        }

        private void NextSection()
        {
            // Sections flagged waitForLoopEnd ignore hit-count advancement until the super-punch
            // path clears the flag.
            if (sections[fighterIndex].waitForLoopEnd)
            {
                return;
            }
            
            StartNextFighterTransition();
        }

        protected override void OnFightersSpawned()
        {
            player.damageStats.bottomDefense = player.damageStats.topDefense = player.damageStats.midDefense = 2f;
            
            SetFighterColor(player);
            SetFighterColor(opponent);
        }

        private void SetFighterColor(FighterController fighter)
        {
            HittableCharacterAnimationController fighterObj = fighter.GetComponentInChildren<HittableCharacterAnimationController>();
            
            // Fighters without this component keep their colours.
            if (fighterObj != null)
            {
                fighterObj.defaultColor = sections[fighterIndex].colorTint;
                fighterObj.SetColorDefault();
            }
        }

        private void SwitchBodySprites()
        {
            // Both upper arms share one sprite, while the right lower arm gets lowerArmInner and
            // the left gets lowerArm.
            player.transform.Find("Scaler/Anim/torso").GetComponent<SpriteRenderer>().sprite = torso;
            player.transform.Find("Scaler/Anim/upperarm_right").GetComponent<SpriteRenderer>().sprite = upperArm;
            player.transform.Find("Scaler/Anim/upperarm_left").GetComponent<SpriteRenderer>().sprite = upperArm;
            player.transform.Find("Scaler/Anim/upperarm_right/lowerarm_right").GetComponent<SpriteRenderer>().sprite = lowerArmInner;
            player.transform.Find("Scaler/Anim/upperarm_left/lowerarm_left").GetComponent<SpriteRenderer>().sprite = lowerArm;
        }

        private void StartNextFighterTransition()
        {
            StartCoroutine(FadeToNextFighter());
        }

        private IEnumerator FadeToNextFighter()
        {
            // Restores normal time first, both undoing the slow-motion punch and keeping the
            // 0.075-second wait from stretching under a tiny timeScale.
            Time.timeScale = 1f;
            flash.GetComponent<SpriteRenderer>().enabled = true;
            flash.intendedAlpha = 1f;
            
            // The next section is set up while the flash covers the screen, then the flash is told
            // to fade back.
            yield return new WaitForSeconds(0.075f);
            NextFighter();
            
            flash.intendedAlpha = 0f;
        }

        private void EndScene()
        {
            SceneLoader.Load("flashback_fighter_4");
            // The audio object is destroyed with a 6-second delay rather than at once.
            Destroy(InputControlledAudio.instance.gameObject, 6f);
        }

        private void PauseAudio()
        {
            if (InputControlledAudio.instance != null)
            {
                InputControlledAudio.instance.SetLoopPaused(true);
            }
        }

        private void NextFighter()
        {
            // Rejects a second switch within 0.5 seconds of the last, except in the level's first
            // half second, so the call from Start always passes; a hit advancing at 10.2 s
            // followed by a loop repeat at 10.4 s switches only once.
            if (fighterIndex > sections.Count) return;
            if (Time.timeSinceLevelLoad > 0.5f && Time.timeSinceLevelLoad - lastSectionSwitch < 0.5f) return;
            lastSectionSwitch = Time.timeSinceLevelLoad;
            
            // Every accepted switch plays the next one-shot and loop, including the one that ends
            // the montage.
            InputControlledAudio.instance.PlayNextOneShot();
            InputControlledAudio.instance.PlayNextLoop();
            player.enabled = true;
            fighterIndex++;

            // Stepping past the last section ends the montage: everything freezes, this component
            // disables itself, audio pauses after 6 seconds, and the patch panel later calls
            // EndScene.
            if (fighterIndex > sections.Count - 1)
            {
                irvingAnim.SetBool("standing", true);
                fadeOutBox.color = Color.white;
                player.enabled = false;
                player.anim.enabled = false;
                opponent.anim.enabled = false;
                enabled = false;
                
                CustomCoroutine.WaitThenExecute(6f, PauseAudio);
                patchPanel.Show(EndScene, 0);
                return;
            }

            if (sections[fighterIndex].showLetterbox)
            {
                frameBoxes.gameObject.SetActive(true);
                frameBoxes.Play();
            }

            if (sections[fighterIndex].hideLetterbox)
            {
                frameBoxes.gameObject.SetActive(false);
            }

            if (sections[fighterIndex].switchBodySprites)
            {
                SwitchBodySprites();
            }

            // Moves the player to x = -2 at its current height, passing the offset to
            // ChangePosition and also setting the transform directly.
            if (sections[fighterIndex].resetPosition)
            {
                Vector2 playerPos = new Vector2(-2f, player.transform.position.y);
                player.ChangePosition(playerPos - (Vector2)player.transform.position);
                player.transform.position = playerPos;
            }

            player.GetComponent<PlayerFighterController>().windFactor = sections[fighterIndex].windFactor;
            
            // Camera shake is stopped before the rig jumps to this section's height.
            cameraRig.GetComponent<CameraController>().StopCameraShake();
            cameraRig.transform.position = new Vector3(cameraRig.transform.position.x, sections[fighterIndex].cameraPositionY, cameraRig.transform.position.z);

            GameObject opponentToSpawn = sections[fighterIndex].fighterPrefab;

            // The old opponent's position is read before ReplaceOpponent so the new one can appear
            // where the last was struck; on section 0 it stays zero and is unused.
            Vector2 opponentPos = Vector2.zero;
            if (opponent != null)
            {
                opponentPos = opponent.transform.position;
            }

            ReplaceOpponent(opponentToSpawn);
            
            SpawnOpponent();
            OnFightersSpawned();

            // Section 0 keeps the spawn position and plays no hit reaction.
            if (fighterIndex != 0)
            {
                opponent.transform.position = opponentPos;
                if (sections[fighterIndex].noKnockback)
                {
                    // noKnockback parks the opponent at x = 4.5; resetOpponent is applied
                    // afterwards, so if both are set it wins and places the opponent at 0.75.
                    opponent.transform.position = new Vector2(4.5f, opponentPos.y);
                }

                if (sections[fighterIndex].resetOpponent)
                {
                    opponent.transform.position = new Vector2(0.75f, opponentPos.y);
                }

                // Copies the final placement into the opponent's LerpPosition component as well as
                // its transform.
                opponent.GetComponent<LerpPosition>().Position = opponent.transform.position;
                opponent.HitFlashEffect();
                
                Animator animator = opponent.GetComponentInChildren<Animator>();

                // Only the three fast strike types trigger a hit reaction; any other last strike
                // leaves the animator untouched.
                switch (lastStrikeType)
                {
                    case FighterController.StrikeType.FastHigh:
                        animator.SetTrigger("takehitHigh");
                        break;
                    case FighterController.StrikeType.FastMid:
                        animator.SetTrigger("takehitMid");
                        break;
                    case FighterController.StrikeType.FastLow:
                        animator.SetTrigger("takehitLow");
                        break;
                }

                if (!sections[fighterIndex].noKnockback)
                {
                    opponent.KnockBack(1f);
                }   
            }
            
            player.GetComponent<PlayerFighterController>().SetMovementLocked(true, true);
            player.GetComponent<PlayerFighterController>().SetMovementLocked(false, false);
            // The new opponent's hit event is hooked 0.5 seconds later, so hits in that window do
            // not count toward the new section.
            StartCoroutine(WaitThenEventSubscribe());

            // A background stays active when it is the same object as the current section's, so
            // several sections can share one background.
            foreach (var section in sections)
            {
                section.background.SetActive(section.background == sections[fighterIndex].background);
            }
            
            if (ComboTextUI.instance)
            {
                ComboTextUI.instance.EndCombo();
            }
        }

        private IEnumerator WaitThenEventSubscribe()
        {
            yield return new WaitForSeconds(0.5f);

            if (opponent != null)
            {
                opponent.TakeHitEvent += OnOpponentHit; 
            }
        }
    }
}
