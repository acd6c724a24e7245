/*
 * Runs the artifact room as a chain of public coroutine scene events, from the opening dialogue
 * and the artifact being reached, through three phases each split into a scripted part and a boss
 * battle, to the ending and the load of the next scene. The scripted parts share NewPhase, which
 * uses ResetAtCrate to freeze the player in front of the crate and then plays the phase's dialogue
 * and crate slides from the serialized Phase list. Each battle part ends when its boss object is
 * destroyed or when the battle royale manager reports completion. Each frame, Update drives a
 * distance-based hex effect on zoom, shake, chromatic aberration and bloom. That effect reads
 * flags the scene events set: effectEnabled, doCamShake and doAbberation. Start decides whether to
 * skip ahead, depending on whether the "ArtifactReached" sequence is already completed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SonicBloom.Koreo;
using FlashbackSorceress;
using UnityStandardAssets.ImageEffects;

namespace FlashbackSpacemarine
{
    public class ArtifactRoomSequence : SpacemarineSequencer {

        /// <summary>
        /// Per-phase setup edited in the inspector: the crate revealed for the phase, its opening
        /// and main dialogue event ids, and the extra crates shown before it.
        /// </summary>
        [System.Serializable]
        public class Phase
        {
            public string id;
            public GameObject crate;
            public string startDialogue;
            public string phaseDialogue;
            public List<Sprite> miscArtifacts = new List<Sprite>();
            /// <summary>
            /// Read by index alongside miscArtifacts, so it needs at least as many entries as that
            /// list.
            /// </summary>
            public List<string> miscCrateDialogue = new List<string>();

            /// <summary>
            /// The crate needs an Animation component holding a clip named
            /// "artifact_crate_slideon", or Play has nothing to run.
            /// </summary>
            public void SlideInCrate()
            {
                crate.gameObject.SetActive(true);
                crate.GetComponent<Animation>().Play("artifact_crate_slideon");
            }
        }

        [Header("Artifact Room")]
        [SerializeField]
        private List<Phase> phases;

        [Header("References")]
        [SerializeField]
        private InputControlledAudio audioMixing;
        [SerializeField]
        private Transform centerPoint;
        [SerializeField]
        private Transform artifact;
        [SerializeField]
        private ArtifactInteractable artifactInteractable;
        [SerializeField]
        private GameObject artifactParticles;
        [SerializeField]
        private SpiderSadoEnemy spiderSado;
        [SerializeField]
        private GameObject mushroomArtifact;
        [SerializeField]
        private GameObject miscCrate;
        [SerializeField]
        private SpriteRenderer miscArtifact;
        [SerializeField]
        private GameObject exitBlocker;
        [SerializeField]
        private GameObject exitVolume;
        [SerializeField]
        private GameObject finalSpiderAnimation;
        [SerializeField]
        private Transform bottomLeftBound;
        [SerializeField]
        private Transform topRightBound;
        [SerializeField]
        private Transform bottomLeftBoundBR;
        [SerializeField]
        private Transform topRightBoundBR;

        [Header("Weapons")]
        [SerializeField]
        private Weapon shotgun;
        [SerializeField]
        private Weapon fryingPan;
        [SerializeField]
        private Weapon SMG;

        [Header("Bosses")]
        [SerializeField]
        private PokemonBossEnemy pokemonBoss;
        [SerializeField]
        private BattleRoyaleManager battleRoyale;
        [SerializeField]
        private GiantSadoEnemy giantSadoBoss;

        private GameObject roomEnvironment;
        private GameObject battleRoyaleEnvironment;

        /// <summary>
        /// Stays true until DisableHexEffect runs. While true, the player's distance to the
        /// artifact drives zoom, shake, aberration and bloom.
        /// </summary>
        private bool effectEnabled = true;
        /// <summary>
        /// Set only for the final boss fight, where it pins chromatic aberration at 15 instead of
        /// the distance-based value.
        /// </summary>
        private bool doAbberation;
        private VignetteAndChromaticAberration chromaticAberration;
        private BloomOptimized bloom;
        /// <summary>
        /// Collects frame time between shakes. It is reset after each shake, so a shake fires at
        /// most once per SHAKE_FREQUENCY seconds.
        /// </summary>
        private float shakeTimer;
        private bool doCamShake;

        /// <summary>
        /// Distance at which the hex effect fades to zero, and the divisor that maps a distance
        /// onto the 0 to 1 effect strength.
        /// </summary>
        private const float MAX_EFFECT_DISTANCE = 20f;
        private const float MAX_CAM_ZOOM = 8f;
        private const float SHAKE_FREQUENCY = 0.1f;

        /// <summary>
        /// Let the battle coroutines start their music themselves when the matching scripted phase
        /// did not run first and fade it in.
        /// </summary>
        private bool p1MusicStarted;
        private bool p3MusicStarted;

        protected override void Start()
        {
            base.Start();            
            audioMixing.Mixer.SetFloat("MasterVolume", 5f);
            // The post effects are cached once here because UpdateHexEffect writes to them every
            // frame.
            chromaticAberration = SpacemarineCameraController.instance.GetComponent<VignetteAndChromaticAberration>();
            bloom = SpacemarineCameraController.instance.GetComponent<BloomOptimized>();           
            // GameObject.Find returns null when no object has that name.
            // ShowBattleRoyaleEnvironment checks for null, so a missing environment is skipped
            // rather than failing.
            roomEnvironment = GameObject.Find("Environment_Room");
            battleRoyaleEnvironment = GameObject.Find("Environment_BattleRoyale");
            ShowBattleRoyaleEnvironment(false);
            ConfigureScene();
        }           

        /// <summary>
        /// Puts the room in its starting state with no weapon and with bosses and battle UI hidden.
        /// If the artifact sequence was already completed, it jumps straight to the state
        /// ArtifactReached leaves behind: loop unpaused, hex effect off, artifact hidden and camera
        /// at full zoom.
        /// </summary>
        private void ConfigureScene()
        {
            Player.instance.Humanoid.EquippedWeapon = null;
            GameData.SpacemarineData.playerWeaponId = string.Empty;
            pokemonBoss.gameObject.SetActive(false);
            giantSadoBoss.gameObject.SetActive(false);
            if(CardHealthbar.instance != null)
            {
                CardHealthbar.instance.gameObject.SetActive(false);
            }
            if(BattleRoyaleUI.instance != null)
            {
                BattleRoyaleUI.instance.gameObject.SetActive(false);
            }
            if (SequenceIsCompleted("ArtifactReached"))
            {
                audioMixing.SetLoopPaused(false);
                DisableHexEffect();
                artifact.gameObject.SetActive(false);
                SpacemarineCameraController.instance.SetBaseZoom(MAX_CAM_ZOOM, 6f);
                SpacemarineCameraController.instance.SetZoom(MAX_CAM_ZOOM, float.MaxValue);
            }
            else
            {
                spiderSado.gameObject.SetActive(true);
                artifact.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Toggles only the first child of each environment root. The roots stay active, so the
        /// Phase2Battle code can still move the battle royale root. The camera bounds switch to the
        /// matching pair of corner transforms.
        /// </summary>
        private void ShowBattleRoyaleEnvironment(bool showBR)
        {
            if (roomEnvironment != null)
            {
                roomEnvironment.transform.GetChild(0).gameObject.SetActive(!showBR);
            }
            if (battleRoyaleEnvironment != null)
            {
                battleRoyaleEnvironment.transform.GetChild(0).gameObject.SetActive(showBR);
            }
            if(showBR)
            {
                SpacemarineCameraController.instance.SetBoundsObjects(bottomLeftBoundBR, topRightBoundBR, topRightBoundBR, bottomLeftBoundBR);
            }
            else
            {
                SpacemarineCameraController.instance.SetBoundsObjects(bottomLeftBound, topRightBound, topRightBound, bottomLeftBound);
            }
        }

        #region Scene Events
        /// <summary>
        /// Waits half a second and then for any running dialogue to end, so this event never starts
        /// on top of another. The flag picks which of two dialogue events plays.
        /// </summary>
        public IEnumerator StartDialogue()
        {            
            yield return new WaitForSeconds(0.5f);
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

            if (GameData.SpacemarineData.HasFlag("EscapedDetentionCenter"))
            {
                SpacemarineDialogueHandler.Instance.RunEventById("FlashbackEscapedDetention", TransmissionPositions.Bottom);
            }
            else
            {
                SpacemarineDialogueHandler.Instance.RunEventById("FlashbackConspiracy4", TransmissionPositions.Bottom);
            }            

            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
        }

        /// <summary>
        /// The player is reset with the UI camera effect but without snapping the camera. The hex
        /// effect is turned off before anything waits, so the distance-driven zoom stops fighting
        /// the SetBaseZoom call made at the end.
        /// </summary>
        public IEnumerator ArtifactReached()
        {
            AudioController.Instance.PlaySound("Door_Missing");
            ResetAtCrate(true, false);
            DisableHexEffect();
            
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
            yield return new WaitForSeconds(1.5f);

            audioMixing.SetLoopPaused(false);
            audioMixing.PlayLoop(0, 0, 0f);

            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackArtifactRoom1", TransmissionPositions.Bottom);
            yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);

            yield return new WaitForSeconds(0.5f);
            // The timings are chained: the spider swipes, and 0.4 s later the artifact slides off.
            // The artifact is deactivated 0.5 s after that, which leaves the slide-off clip time
            // to play.
            spiderSado.CrateSwipe(false);
            yield return new WaitForSeconds(0.4f);
            artifact.GetComponent<Animation>().Play("artifact_crate_slideoff");
            yield return new WaitForSeconds(0.5f);
            SpacemarineCameraController.instance.SetBaseZoom(8f, 6f);
            artifact.gameObject.SetActive(false);
        }

        /// <summary>
        /// The scripted sequence for the first phase
        /// </summary>
        public IEnumerator Phase1()
        {
            Save();

            audioMixing.PlayLoop(1, 0, 0f);
            // Passes false so the first phase skips the UI camera animation that the later phases
            // play.
            yield return StartCoroutine(NewPhase(0, false));
            spiderSado.SkitterAway();

            /* fade in music */
            audioMixing.PlayLoop(0, 1, 1.0f);
            p1MusicStarted = true;

            // The phase's crate must have a direct child named "artifact" with an Animation.
            // Otherwise Find or GetComponent yields null and this line throws.
            Animation pokeballAnim = phases[0].crate.transform.Find("artifact").GetComponent<Animation>();
            pokeballAnim.Play();
            AudioController.Instance.PlaySound("Sado_HandsIn");

            // The player stays frozen and torso-locked, from ResetAtCrate, until the reveal
            // animation finishes. The next two lines release both.
            yield return new WaitUntil(() => !pokeballAnim.isPlaying);

            Player.instance.Humanoid.UnFreezeMovement();
            Player.instance.Humanoid.torsoLocked = false;            
        }

        /// <summary>
        /// The battle sequence for the first phase
        /// </summary>
        public IEnumerator Phase1Battle()
        {
            if (!p1MusicStarted)
            {
                audioMixing.PlayLoop(0, 1, 0.5f);
            }

            // Moves the player back to the crate position, so the boss fight always starts from
            // the same spot wherever the player walked after Phase1.
            SpacemarineCameraController.instance.Effects.FadeIn(Color.white, 0.5f);
            MovePlayerToCratePosition();
            EquipWeapon(shotgun);
            
            phases[0].crate.SetActive(false);
            spiderSado.gameObject.SetActive(false);
            pokemonBoss.gameObject.SetActive(true);

            // A destroyed Unity object compares equal to null, so this waits until the boss object
            // is destroyed, not merely disabled.
            yield return new WaitUntil(() => pokemonBoss == null);
        }

        /// <summary>
        /// The scripted sequence for the second phase
        /// </summary>
        public IEnumerator Phase2()
        {
            Save();

            audioMixing.PlayLoop(1, 0, 0.5f);
            yield return StartCoroutine(NewPhase(1));

            Animation panAnim = phases[1].crate.transform.Find("artifact").GetComponent<Animation>();
            panAnim.Play();
            AudioController.Instance.PlaySound("Sado_HandsIn");
            yield return new WaitUntil(() => !panAnim.isPlaying);

            AudioController.Instance.PlaySound("battle_start");
            Player.instance.Humanoid.UnFreezeMovement();
            Player.instance.Humanoid.torsoLocked = false;            
        }

        /// <summary>
        /// The battle sequence for the second phase
        /// </summary>
        public IEnumerator Phase2Battle()
        {
            Save();

            // All mixed loops stop here because the battle royale uses the AudioController
            // ambience loop instead. Phase3 calls PlayAll to bring them back.
            audioMixing.StopAll();

            SpacemarineCameraController.instance.Effects.FadeIn(Color.white, 0.1f);
            MovePlayerToCratePosition();
            phases[1].crate.SetActive(false);
            spiderSado.gameObject.SetActive(false);
            EquipWeapon(fryingPan);

            AudioController.Instance.SetLoop("forest_ambience");
            AudioController.Instance.SetLoopVolume(0.5f, false);

            // The battle royale root is moved to its parent's origin before its child is shown.
            // Its bounds transforms then line up with the camera bounds set in
            // ShowBattleRoyaleEnvironment.
            battleRoyaleEnvironment.transform.localPosition = Vector2.zero;
            ShowBattleRoyaleEnvironment(true);
            miscCrate.SetActive(false);
            exitBlocker.SetActive(false);
            battleRoyale.gameObject.SetActive(true);
            // Unlike ConfigureScene, this does not check BattleRoyaleUI.instance, so it must exist
            // when this phase runs.
            BattleRoyaleUI.instance.gameObject.SetActive(true);            

            yield return new WaitUntil(() => BattleRoyaleManager.instance.Completed);

            // After the battle, every change made above is undone in reverse: the room
            // environment, the misc crate, the exit blocker, and the battle objects and UI.
            AudioController.Instance.SetLoop("Cellar_Ambience");

            ShowBattleRoyaleEnvironment(false);            
            miscCrate.SetActive(true);
            exitBlocker.SetActive(true);
            battleRoyale.gameObject.SetActive(false);
            BattleRoyaleUI.instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// The scripted sequence for the third phase
        /// </summary>
        public IEnumerator Phase3()
        {
            Save();

            audioMixing.PlayAll();
            audioMixing.PlayLoop(1, 0, 0f);

            // Passes true for moveCameraImmediate, so the camera snaps to the player at the crate
            // instead of easing there.
            yield return StartCoroutine(NewPhase(2, true, true));

            spiderSado.CrateSwipe(true);
            yield return new WaitForSeconds(0.15f);
            // The music loop pauses 0.15 s after the swipe, so the mushroom vanishing and its
            // dialogue play without it. Once the player is free again, PlayAll and the fade into
            // loop 2 restore the music.
            audioMixing.SetLoopPaused(true);
            mushroomArtifact.SetActive(false);
            yield return new WaitForSeconds(0.4f);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackArtifactRoomMushroom", TransmissionPositions.Bottom);
            yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);
            spiderSado.Grow();
            // Turns on full-strength camera shake, which UpdateHexEffect applies even though the
            // hex effect is already off. Phase3Battle turns it off.
            doCamShake = true;
            yield return new WaitForSeconds(0.75f);            
            phases[2].crate.SetActive(false);
            yield return new WaitForSeconds(1.25f);
            Player.instance.Humanoid.UnFreezeMovement();
            Player.instance.Humanoid.torsoLocked = false;
            audioMixing.PlayAll();
            audioMixing.PlayLoop(0, 2, 1.25f);
            p3MusicStarted = true;
        }

        /// <summary>
        /// The battle sequence for the final phase
        /// </summary>
        public IEnumerator Phase3Battle()
        {
            if (!p3MusicStarted)
            {
                audioMixing.PlayLoop(0, 2, 0.5f);
            }
            AudioController.Instance.PlaySound("battle_start");
            SpacemarineCameraController.instance.Effects.FadeIn(new Color(1f, 1f, 1f, 0.5f), 0.5f);
            // CardHealthbar.instance is used here without the null check made in ConfigureScene,
            // so it must exist by this phase.
            CardHealthbar.instance.gameObject.SetActive(true);
            // Fixes aberration at 15 for the whole fight. Once the boss is gone the flag clears,
            // and aberration returns to the distance-based value, which is 0 with the hex effect
            // off.
            doAbberation = true;
            doCamShake = false;
            MovePlayerToCratePosition();
            EquipWeapon(SMG);
            phases[2].crate.SetActive(false);
            spiderSado.gameObject.SetActive(false);
            giantSadoBoss.gameObject.SetActive(true);

            yield return new WaitUntil(() => giantSadoBoss == null);
            doAbberation = false;
        }

        /// <summary>
        /// Final sequence for the scene
        /// </summary>
        public IEnumerator PostBattle()
        {
            audioMixing.StopAll();
            DestroyPlayerWeapon();
            spiderSado.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            artifact.gameObject.SetActive(true);
            artifact.GetComponent<Animation>().Play("artifact_crate_slideon_final");
            // The collider is enabled only now, so the artifact can't be picked up before the
            // final slide-on. The next wait ends only when the interactable's GameObject becomes
            // inactive.
            artifactInteractable.GetComponent<BoxCollider2D>().enabled = true;
            yield return new WaitUntil(() => !artifactInteractable.gameObject.activeSelf);
            AudioController.Instance.PlaySound("Pie_Catch_High");
            exitBlocker.SetActive(false);
            exitVolume.SetActive(true);
            yield return new WaitForSeconds(2f);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackArtifactRoomEnding", TransmissionPositions.Top);            
        }

        /// <summary>
        /// Fades to black, spiders ambush
        /// </summary>
        public IEnumerator EndScene()
        {
            Player.instance.Humanoid.FreezeMovement();
            yield return new WaitForSeconds(0.5f);
            Cursor.instance.Hide();
            SpacemarineCameraController.instance.enabled = false;
            // The next scene's load starts here but completes only after the last dialogue, so the
            // whole ending plays between the two SceneLoader calls.
            SceneLoader.StartAsyncLoad("flashback_spacemarine_final");

            yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);            
            
            yield return new WaitForSeconds(2f);
            // The spider animation and the two sound cues are spaced one and two seconds apart.
            // The fade to black then gets 2.5 s before the closing dialogue starts.
            finalSpiderAnimation.SetActive(true);
            AudioController.Instance.PlaySound("Sado_Spiders_Small 1");
            yield return new WaitForSeconds(1f);
            AudioController.Instance.PlaySound("Sado_Spiders_Small 2");
            yield return new WaitForSeconds(2f);
            SpacemarineCameraController.instance.Effects.FadeOut(Color.black, SHAKE_FREQUENCY);
            yield return new WaitForSeconds(2.5f);

            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackArtifactRoomEnding2", TransmissionPositions.Top);
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);

            yield return new WaitForSeconds(0.5f);
            SceneLoader.CompleteAsyncLoad();            
        }
        #endregion

        /// <summary>
        /// Sequences the next phase of the scene: Camera fade in, dialogue, slide crate, slide misc artifacts if any, dialogue, reset player to crate position
        /// </summary>
        private IEnumerator NewPhase(int phaseIndex, bool doResetEffect = true, bool moveCameraImmediate = false)
        {
            // Runs the steps in a fixed order: reset at the crate, optional opening dialogue, each
            // misc crate in list order, the phase crate, then its dialogue. The calling phase
            // continues only after the whole sequence has run.
            Phase phase = phases[phaseIndex];
            ResetAtCrate(doResetEffect, moveCameraImmediate);

            yield return new WaitForSeconds(0.75f);
            // An empty startDialogue skips the opening dialogue. phaseDialogue has no such check
            // and is always run.
            if(!string.IsNullOrEmpty(phase.startDialogue))
            {
                SpacemarineDialogueHandler.Instance.RunEventById(phase.startDialogue, TransmissionPositions.Bottom);
                yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);
            }

            for (int i = 0; i < phase.miscArtifacts.Count; i++)
            {
                // Each artifact gets the dialogue at its own index, so a sprite listed twice
                // shows each of its entries.
                string crateDialogue = phase.miscCrateDialogue[i];
                yield return StartCoroutine(SlideMiscCrate(phase.miscArtifacts[i], crateDialogue));
            }

            // The phase crate slides in only after every misc crate has slid off. A phase with no
            // misc artifacts goes straight from its dialogue to this crate.
            phase.SlideInCrate();
            yield return new WaitForSeconds(0.5f);
            SpacemarineDialogueHandler.Instance.RunEventById(phase.phaseDialogue, TransmissionPositions.Bottom);
            yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);
        }

        /// <summary>
        /// One misc crate object is reused for every extra artifact: its sprite is swapped and its
        /// animation restarted for each artifact.
        /// </summary>
        private IEnumerator SlideMiscCrate(Sprite artifactSprite, string dialogue)
        {
            miscCrate.SetActive(true);
            miscArtifact.sprite = artifactSprite;
            // Stop comes before Play so that if the previous slide-off is still running, the
            // slide-on starts cleanly from its first frame.
            miscCrate.GetComponent<Animation>().Stop();
            miscCrate.GetComponent<Animation>().Play("artifact_crate_slideon");
            yield return new WaitForSeconds(0.85f);
            SpacemarineDialogueHandler.Instance.RunEventById(dialogue, TransmissionPositions.Bottom);
            yield return new WaitWhile(() => SpacemarineDialogueHandler.Instance.interactionOccurring);
            // After the dialogue, the spider swipes, and the crate slides off 0.1 s later. The
            // final 0.25 s wait lets the slide-off start before the next crate reuses this object.
            spiderSado.CrateSwipe(true);
            yield return new WaitForSeconds(0.1f);
            miscCrate.GetComponent<Animation>().Play("artifact_crate_slideoff");
            yield return new WaitForSeconds(0.25f);
        }

        /// <summary>
        /// The weapon object is activated before pickup, so inactive weapons placed in the scene
        /// can be handed over.
        /// </summary>
        private void EquipWeapon(Weapon weapon)
        {
            weapon.gameObject.SetActive(true);
            Player.instance.Humanoid.PickupWeapon(weapon);
        }

        private void MovePlayerToCratePosition()
        {
            // Places the player 2.25 units below the center point. The Vector2 cast also sets z to
            // 0. For example, a center at (3, 4, 5) puts the player at (3, 1.75, 0).
            Player.instance.transform.position = (Vector2)centerPoint.position + Vector2.down * 2.25f;
        }

        /// <summary>
        /// Throws and destroys the currently equipped player weapon
        /// </summary>
        private void DestroyPlayerWeapon()
        {
            // The reference is taken before ThrowWeapon, so the same object is destroyed whatever
            // the throw changes. The method does nothing when no weapon is equipped.
            Weapon weapon = Player.instance.Humanoid.EquippedWeapon;
            if (weapon != null)
            {
                Player.instance.Humanoid.ThrowWeapon();
                Destroy(weapon.gameObject);
            }
        }

        /// <summary>
        /// Leaves the player frozen, torso-locked, unarmed and facing up at the crate, with the
        /// spider beside it. Each caller must unfreeze the player and unlock the torso itself
        /// later.
        /// </summary>
        private void ResetAtCrate(bool doEffect = true, bool moveCameraImmediate = false)
        {
            if(doEffect)
            {
                SpacemarineCameraController.instance.UICamera.GetComponent<Animation>().Play();
            }
            
            spiderSado.gameObject.SetActive(true);
            spiderSado.MoveToCrate();
            MovePlayerToCratePosition();
            // Looking at a point 100 units straight up keeps the player aimed at the crate above
            // them.
            Player.instance.Humanoid.LookImmediate(Vector2.up * 100f);
            Player.instance.Humanoid.FreezeMovement();
            Player.instance.Humanoid.torsoLocked = true;
            if(moveCameraImmediate)
            {
                SpacemarineCameraController.instance.MoveDirectlyToPlayer();
            }
            DestroyPlayerWeapon();
        }

        protected override void Update()
        {
            // While the game is paused, base.Update and the hex effect are both skipped, so shake
            // timers and post effects freeze in place.
            if(InGameOptions.Paused)
            {
                return;
            }
            base.Update();
            UpdateHexEffect();
        }

        #region Hex Effect
        /// <summary>
        /// Turns off the distance-driven effect for good. After this, modAmount stays 0, which
        /// resets aberration and bloom to their base values on the next frame.
        /// </summary>
        private void DisableHexEffect()
        {
            effectEnabled = false;
            artifactParticles.SetActive(false);
            foreach (JitterPosition jp in artifact.GetComponentsInChildren<JitterPosition>())
            {
                jp.Stop();
            }
        }

        private void UpdateHexEffect()
        {
            float modAmount = 0f;
            if (effectEnabled)
            {
                // Clamps the distance to between 1 and 20, then maps it to a strength. For
                // example, at 1 unit or closer the strength is 0.95; at 10 units it is 0.5; at 15
                // units it is 0.25; at 20 units or more it is 0.
                modAmount = 1f - Mathf.Clamp(Vector2.Distance(Player.instance.transform.position, artifact.transform.position), 1, MAX_EFFECT_DISTANCE) / MAX_EFFECT_DISTANCE;
                // gradually become stronger as you approach 
                if (modAmount > 0.45f)
                {
                    SpacemarineCameraController.instance.SetZoom(MAX_CAM_ZOOM, 2f);
                }
                else
                {
                    SpacemarineCameraController.instance.SetZoom(6f + modAmount * 2f, 3f);
                }
            }
            // Shake also runs when the hex effect is off but doCamShake is set. In that case the
            // strength is taken as 1.
            if(effectEnabled || doCamShake)
            {
                shakeTimer += Time.deltaTime;
                if (shakeTimer > SHAKE_FREQUENCY)
                {
                    float shakeModAmt = doCamShake ? 1f : modAmount;
                    // The shake points in a random unit direction with a length of 0.05 ×
                    // strength. That is 0.05 under doCamShake, and 0.025 at 10 units from the
                    // artifact.
                    SpacemarineCameraController.instance.ShakeInDirection(Random.insideUnitCircle.normalized * shakeModAmt * 0.05f);
                    shakeTimer = 0;
                }
            }
            
            if (doAbberation)
            {
                chromaticAberration.chromaticAberration = 15f;
            }
            else
            {
                // Aberration rises to 28.5 at full strength (0.95 × 30). Bloom goes from threshold
                // 0.5 and intensity 1.5 down to 0.31 and up to 1.975 as strength rises.
                chromaticAberration.chromaticAberration = modAmount * 30f;
            }            
            bloom.threshold = 0.5f - (modAmount * 0.2f);
            bloom.intensity = 1.5f + modAmount * 0.5f;
        }
        #endregion
    }
}
