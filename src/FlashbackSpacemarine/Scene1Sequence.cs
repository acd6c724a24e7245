/*
 * Drives a scripted dropship firefight as a chain of step coroutines (IntroDialogue, BattleStart,
 * Wave1 to Wave5, ExitShip), plus a later JanitorKilled scene at the main door. OnMusicEvent turns
 * Koreographer text payloads from the "spacemarine_firefight" loop into boolean flags, and the
 * coroutines wait on those flags, so spawner waves, dialogue and turret changes follow the music.
 * On Start, ConfigureScene rebuilds the scene from the completed steps and save flags, and can
 * seek the music to match the last finished step. Most steps call Save, and ExitShip sets the
 * "FirefightOver" flag that sends later loads into the aftermath branch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using SonicBloom.Koreo;

namespace FlashbackSpacemarine
{
    public class Scene1Sequence : SpacemarineSequencer
    {
        /// <summary>
        /// Scene objects set in the Inspector; the spawner lists are the wave groups that the steps
        /// turn on and off.
        /// </summary>
        [Header("Scene References")]
        [SerializeField]
        AudioSource shipAudio;
        [SerializeField]
        Animator shipAnim;
        [SerializeField]
        SquadmemberUI squadmemberUI;
        [SerializeField]
        List<TurretWeapon> turretWeapons; // Each one needs to have the default and explosive ammo combined with default and explosive Koreo Events
        [SerializeField]
        GameObject defaultAmmo;
        [SerializeField]
        GameObject explosiveAmmo;
        [SerializeField]
        TurretVolume playerTurret;
        [SerializeField]
        List<TurretVolume> allyTurrets;
        [SerializeField]
        List<Waypoint> allyWaypoints;
        [SerializeField]
        List<EnemySpawner> initialSpawners;
        [SerializeField]
        List<EnemySpawner> wave2Spawners;
        [SerializeField]
        List<EnemySpawner> wave3Spawners;
        [SerializeField]
        List<EnemySpawner> wave4Spawners;
        [SerializeField]
        List<EnemySpawner> wave5Spawners;
        [SerializeField]
        EnemyVehicle enemyShip;
        [SerializeField]
        List<Waypoint> mainDoorWaypoints;
        [SerializeField]
        List<Animation> mainDoorAnimations;
        [SerializeField]
        AudioReverbZone reverbZone;

        // Events from Composition
        bool preBeatDropped, beatDropped;
        /// <summary>
        /// OnMusicEvent sets these flags and the step coroutines read them through WaitUntil; this
        /// class only ever sets them to true, so once an event has fired, a later wait on it
        /// returns at once.
        /// </summary>
        bool explosiveIn, explosiveOut;

        // Events from Dialogue
        bool dialogue1, dialogue2, dialogue3, dialogue4;

        // Flow control
        bool wave2, wave3, wave4, end;
        /// <summary>
        /// Set by WaitForPlayerExitTurret once the player has left the turret, and read by the last
        /// wait in ExitShip.
        /// </summary>
        bool playerExitTurret;

        /// <summary>
        /// Target volume for the wind loop that replaces the firefight music, used by both ExitShip
        /// and SetFirefightOver.
        /// </summary>
        const float WIND_BACKGROUND_VOLUME = 0.15f;

        /// <summary>
        /// The scene is restored first and reminder sequences are triggered after it; turret ammo
        /// is then reset to the default prefab with the 0.1 s cooldown, whatever state was
        /// restored.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            ConfigureScene();
            TryRunReminderEvent();
            SetExplosiveAmmo(false);
        }

        protected override void Update()
        {
            // While the game is paused the base Update does not run.
            if (InGameOptions.Paused)
            {
                return;
            }
            base.Update();
        }

        void OnDisable()
        {
            // Removes the OnMusicEvent handler added in ConfigureScene or BattleStart.
            AudioController.Instance.UnSubscribeToMusicEvent("spacemarine_firefight", OnMusicEvent);
        }

        /// <summary>
        /// Picks one of three start states. With no completed steps it sets up the pre-landing
        /// intro. With the "FirefightOver" flag it builds the aftermath. Otherwise it rebuilds the
        /// battle at the last completed step and seeks the music there.
        /// </summary>
        private void ConfigureScene()
        {
            // Centres the camera on the origin and snaps it there instead of easing, so the scene
            // does not open with a camera pan.
            SpacemarineCameraController.instance.FocusTarget(Vector2.zero);
            SpacemarineCameraController.instance.MoveDirectlyToIntendedPosition();
            var sequences = GetCompletedSequences();
            shipAudio.Stop();

            // Fresh start: the player can't leave the turret or move, squad torsos and weapons are
            // locked, and the squad UI is hidden until BattleStart reveals it.
            if (sequences.Count == 0)
            {
                playerTurret.CanExit = false;
                foreach (var humanoid in SquadManager.instance.Squad)
                {
                    humanoid.weaponIdle = humanoid.torsoLocked = true;
                }
                Player.instance.GetComponent<Humanoid>().MovementLocked = true;
                // float.MaxValue is passed as the zoom's second argument here, while the battle
                // branch passes 20f.
                SpacemarineCameraController.instance.SetBaseZoom(5f, float.MaxValue);
                squadmemberUI.gameObject.SetActive(false);
                shipAudio.Play();
                reverbZone.gameObject.SetActive(false);
            }
            else if (GameData.SpacemarineData.HasFlag("FirefightOver"))
            {
                // Aftermath: SetFirefightOver stops the music and spawners, and the allies' AI
                // components are turned back on.
                playerTurret.CanExit = true;
                AudioController.Instance.SetLoopVolume(0f, false);
                SetFirefightOver();
                SpacemarineCameraController.instance.MoveDirectlyToPlayer();
                foreach (var ally in SquadManager.instance.Allies)
                {
                    ally.enabled = true;
                }
                squadmemberUI.SetSimpleMode(false);

                // Once JanitorKilled is done, the door objects are hidden and the allies are
                // deactivated, as the scene at the door has already played out.
                if (SequenceIsCompleted("JanitorKilled"))
                {
                    OpenMainDoor(true);
                    foreach (var ally in SquadManager.instance.Allies)
                    {
                        ally.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Mid-battle resume: music, squad, shooting and initial spawners are all restored
                // first, and the switch below then adds the state of the last completed step.
                playerTurret.CanExit = false;
                squadmemberUI.gameObject.SetActive(true);
                squadmemberUI.SetSimpleMode(true);
                AudioController.Instance.SetLoop("spacemarine_firefight");
                AudioController.Instance.SubscribeToMusicEvent(OnMusicEvent);
                AudioController.Instance.ResumeLoop(float.MaxValue);
                SpacemarineCameraController.instance.SetBaseZoom(7f, 20f);
                // Normalized time 1 jumps straight to the last frame of "ship_turretsout", so the
                // ship appears with turrets already deployed.
                shipAnim.Play("ship_turretsout", 0, 1f);
                EnableSquad();
                EnableShooting();
                foreach (var spawner in initialSpawners)
                {
                    spawner.gameObject.SetActive(true);
                }

                // When Wave1 has already run, the enemies under the initial spawners that were
                // just activated are destroyed, so old enemies are not restored with the
                // checkpoint.
                if (sequences.Find(x => x.coroutineId == "Wave1") != null)
                {
                    foreach (var spawner in initialSpawners)
                    {
                        foreach (var enemy in spawner.GetComponentsInChildren<EnemyAI>())
                        {
                            Destroy(enemy.gameObject);
                        }
                    }
                }

                // The list can't be empty here because the Count == 0 case was handled above; the
                // last entry is the most recent step. Example: if it is "Wave2", the music seeks
                // to 73 s and the wave 2 spawners come back on.
                switch (sequences[sequences.Count - 1].coroutineId)
                {
                    case "BattleStart":
                        AudioController.Instance.GetComponent<AudioSource>().time = 15f;
                        break;
                    case "Wave1":
                        AudioController.Instance.GetComponent<AudioSource>().time = 59f;
                        break;
                    case "Wave2":
                        AudioController.Instance.GetComponent<AudioSource>().time = 73f;
                        foreach (var spawner in wave2Spawners)
                        {
                            spawner.gameObject.SetActive(true);
                        }
                        break;
                    case "Wave3":
                        AudioController.Instance.GetComponent<AudioSource>().time = 118f;
                        // SetWave4Spawners also activates the enemy ship, so resuming after Wave3
                        // brings the ship back.
                        SetWave4Spawners();
                        break;
                    case "Wave4":
                        AudioController.Instance.GetComponent<AudioSource>().time = 170f;
                        foreach (var spawner in wave5Spawners)
                        {
                            spawner.gameObject.SetActive(true);
                        }
                        break;
                    case "Wave5":
                        // After Wave5 the spawner components are disabled and all live enemies are
                        // cleared.
                        DisableAllSpawners();
                        EnemyManager.instance.ClearAllEnemies();
                        break;
                    case "ExitShip":
                        SetFirefightOver();
                        squadmemberUI.SetSimpleMode(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Triggers a reminder sequence only when exactly one of the two objectives is done:
        /// "CorridorsCompleted" when only the compound is cleared, "GeneratorCompleted" when only
        /// the generator is down; both or neither triggers nothing.
        /// </summary>
        void TryRunReminderEvent()
        {
            bool compoundCleared = GameData.SpacemarineData.HasFlag("CompoundCleared");
            bool generatorDown = GameData.SpacemarineData.HasFlag("GeneratorDown");
            if (compoundCleared && !generatorDown)
            {
                TriggerSequence("CorridorsCompleted");
            }
            if (!compoundCleared && generatorDown)
            {
                TriggerSequence("GeneratorCompleted");
            }
        }

        // Interactable members can override this to enable interactions when not in combat
        public override bool HasInteractionForAlly(AllyInteractable ally)
        {
            // Any ally with a dialogue event from GetAllyDialogueEvent can be talked to; a null or
            // empty result means no interaction.
            if (!string.IsNullOrEmpty(GetAllyDialogueEvent(ally)))
            {
                return true;
            }
            return false;
        }

        // Interactable members can override this to decide what happens when they're interacted with
        public override void DoAllyInteraction(AllyInteractable ally)
        {
            // A new dialogue is not started while one is still running.
            if (!SpacemarineDialogueHandler.Instance.interactionOccurring)
            {
                SpacemarineDialogueHandler.Instance.RunEventById(GetAllyDialogueEvent(ally), TransmissionPositions.Bottom);
            }
        }

        /// <summary>
        /// Only the ally whose speakerId is "Butler" has a line, and only after ExitShip has
        /// completed. Example: with the generator down and the compound not cleared it returns
        /// "FlashbackCourtyardGeneratorDown"; with both done it returns null, so
        /// HasInteractionForAlly is false.
        /// </summary>
        string GetAllyDialogueEvent(AllyInteractable ally)
        {
            if (ally.Humanoid.speakerId == "Butler" && SequenceIsCompleted("ExitShip"))
            {
                bool generatorDown = GameData.SpacemarineData.HasFlag("GeneratorDown");
                bool compoundCleared = GameData.SpacemarineData.HasFlag("CompoundCleared");
                if (generatorDown && compoundCleared)
                {
                    return null;
                }
                else
                {
                    if (generatorDown)
                    {
                        return "FlashbackCourtyardGeneratorDown";
                    }
                    if (compoundCleared)
                    {
                        return "FlashbackCourtyardCompoundCleared";
                    }
                    return "FlashbackCourtyardNoProgress";
                }
            }
            return null;
        }

        /// <summary>
        /// Handles Koreographer events from the music. Events without a text payload and payloads
        /// not in the switch are ignored.
        /// </summary>
        void OnMusicEvent(KoreographyEvent evt)
        {
            if (evt.HasTextPayload())
            {
                // Spaces are removed before matching, so a payload written as "Beat Drop" still
                // matches "BeatDrop".
                string payload = evt.GetTextValue().Replace(" ", string.Empty);
                // Logs each payload with the music source's current time to two decimals.
                Debug.Log(payload + " at " + AudioController.Instance.GetComponent<AudioSource>().time.ToString("0.00") + "s");
                switch (payload)
                {
                    case "PreBeatDrop":
                        preBeatDropped = true;
                        break;
                    case "BeatDrop":
                        beatDropped = true;
                        break;
                    case "ExplosiveIn":
                        explosiveIn = true;
                        break;
                    case "ExplosiveOut":
                        explosiveOut = true;
                        break;
                    case "Dialogue1":
                        dialogue1 = true;
                        break;
                    case "Dialogue2":
                        dialogue2 = true;
                        break;
                    case "Dialogue3":
                        dialogue3 = true;
                        break;
                    case "Dialogue4":
                        dialogue4 = true;
                        break;
                    case "Wave2":
                        wave2 = true;
                        break;
                    case "Wave3":
                        wave3 = true;
                        break;
                    case "Wave4":
                        wave4 = true;
                        break;
                    case "End":
                        end = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The firefight loop is set and paused, so the music doesn't start during the opening
        /// dialogue. Holding the skip key after the 4 s wait resumes the loop at once and skips the
        /// dialogue. Either way the ship's ambient audio fades out over 0.5 s at the end.
        /// </summary>
        IEnumerator IntroDialogue()
        {
            playerTurret.CanExit = false;
            SpacemarineCameraController.instance.Effects.FadeIn(Color.white, 0.5f, true);
            // Waiting one frame before focusing lets the camera bounds settle, as the inline note
            // says.
            yield return new WaitForEndOfFrame(); // Fix for initial camera bounds
            SpacemarineCameraController.instance.FocusTarget(Vector2.zero);
            SpacemarineCameraController.instance.MoveDirectlyToIntendedPosition();
            var dialogueHandler = SpacemarineDialogueHandler.Instance;
            AudioController.Instance.SetLoop("spacemarine_firefight");
            AudioController.Instance.PauseLoop();
            yield return new WaitForSeconds(4f);
            if (S6Debug.SkipKeyHeld())
            {
                AudioController.Instance.ResumeLoop(float.MaxValue);
            }
            else
            {
                dialogueHandler.RunEventById("FlashbackSpacemarineShip1", TransmissionPositions.FourCorners);
                yield return new WaitUntil(() => !dialogueHandler.interactionOccurring);
            }
            StartCoroutine(AudioController.Instance.FadeOutExternalSource(shipAudio, 0.5f));
        }

        /// <summary>
        /// Subscribes to music events and then plays the landing: "land", "doors open" 3.5 s later,
        /// and "turrets out" 1.5 s after that.
        /// </summary>
        IEnumerator BattleStart()
        {
            AudioController.Instance.SubscribeToMusicEvent(OnMusicEvent);
            shipAnim.SetTrigger("land");
            yield return new WaitForSeconds(3.5f);
            shipAnim.SetTrigger("doors open");
            yield return new WaitForSeconds(1.5f);
            shipAnim.SetTrigger("turrets out");
            EnableSquad();
            // Each squadmate's component is turned off for one frame and back on, one squadmate
            // after another, so the loop takes one frame per squad member.
            foreach (var squadmate in SquadManager.instance.Squad)
            {
                squadmate.enabled = false;
                yield return new WaitForEndOfFrame();
                squadmate.enabled = true;
            }
            // The initial spawners start on the PreBeatDrop event, but shooting, the 7f zoom and
            // the squad UI only arrive on BeatDrop.
            yield return new WaitUntil(() => preBeatDropped);
            foreach (var spawner in initialSpawners)
            {
                spawner.gameObject.SetActive(true);
            }
            yield return new WaitUntil(() => beatDropped);
            SpacemarineCameraController.instance.SetBaseZoom(7f, 20f);
            EnableShooting();
            squadmemberUI.gameObject.SetActive(true);
            squadmemberUI.SetSimpleMode(true);
        }

        /// <summary>
        /// Saves first, so a reload after this point resumes from Wave1. Dialogue runs on the
        /// Dialogue1 and Dialogue2 music events, the initial spawners are switched off at
        /// Dialogue2, and the step ends on the Wave2 event.
        /// </summary>
        IEnumerator Wave1()
        {
            Save();
            yield return new WaitUntil(() => dialogue1);
            // transmissionsStayOpen is cleared before the first firefight transmission.
            dialogueHandler.transmissionsStayOpen = false;
            dialogueHandler.RunEventById("FlashbackFirefight2", TransmissionPositions.Top);
            yield return new WaitUntil(() => !dialogueHandler.interactionOccurring);
            yield return new WaitUntil(() => dialogue2);
            foreach (var spawner in initialSpawners)
            {
                spawner.gameObject.SetActive(false);
            }
            dialogueHandler.RunEventById("FlashbackFirefight1", TransmissionPositions.Top);
            yield return new WaitUntil(() => !dialogueHandler.interactionOccurring);
            yield return new WaitUntil(() => wave2);
        }

        /// <summary>
        /// Saves and starts the wave 2 spawners; dialogue runs at Dialogue3, and the initial
        /// spawners come back on at the Wave3 event.
        /// </summary>
        IEnumerator Wave2()
        {
            Save();
            foreach (var spawner in wave2Spawners)
            {
                spawner.gameObject.SetActive(true);
            }
            yield return new WaitUntil(() => dialogue3);
            dialogueHandler.RunEventById("FlashbackFirefight3", TransmissionPositions.Top);
            yield return new WaitUntil(() => !dialogueHandler.interactionOccurring);
            yield return new WaitUntil(() => wave3);
            foreach (var spawner in initialSpawners)
            {
                spawner.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Follows the music for the explosive ammo segment. The turrets retract and the zoom
        /// tightens to 5f at ExplosiveIn, then the turrets come back out at ExplosiveOut. The 0.2 s
        /// wait lets the quick-out trigger start before the ammo and spawners change.
        /// </summary>
        IEnumerator Wave3()
        {
            Save();
            yield return new WaitUntil(() => dialogue4);
            dialogueHandler.RunEventById("FlashbackFirefight4", TransmissionPositions.Top);
            yield return new WaitUntil(() => explosiveIn);
            shipAnim.SetTrigger("turrets in quick");
            SpacemarineCameraController.instance.SetBaseZoom(5f, 20f);
            yield return new WaitUntil(() => explosiveOut);
            shipAnim.SetTrigger("turrets out quick");
            SpacemarineCameraController.instance.SetBaseZoom(7f, 20f);
            yield return new WaitForSeconds(0.2f);
            SetExplosiveAmmo(true);
            SetWave3Spawners();
            // After the Wave4 event, the wave 3 spawners stop. Three seconds later a quick turret
            // in and out cycle (zoom 6f, then 7f) switches back to default ammo.
            yield return new WaitUntil(() => wave4);
            foreach (var spawner in wave3Spawners)
            {
                spawner.gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(3f);
            shipAnim.SetTrigger("turrets in quick");
            SpacemarineCameraController.instance.SetBaseZoom(6f, 20f);
            yield return new WaitForSeconds(0.2f);
            shipAnim.SetTrigger("turrets out quick");
            SpacemarineCameraController.instance.SetBaseZoom(7f, 20f);
            SetExplosiveAmmo(false);
            yield return new WaitForSeconds(0.2f);
            // The true argument deactivates the objects of every spawner group, not just their
            // components, before the closing dialogue of this step.
            DisableAllSpawners(true);
            dialogueHandler.RunEventById("FlashbackFirefight5", TransmissionPositions.Top);
            yield return new WaitUntil(() => !dialogueHandler.interactionOccurring);
        }

        /// <summary>
        /// Starts wave 4 and the enemy ship, then adds the initial spawners back 4.5 s later.
        /// </summary>
        IEnumerator Wave4()
        {
            Save();
            SetWave4Spawners();
            yield return new WaitForSeconds(4.5f);
            foreach (var spawner in initialSpawners)
            {
                spawner.gameObject.SetActive(true);
            }
            // Waits until the ship is destroyed, dead or the music's End event fires. The
            // "FlashbackFirefight6" line plays, 1 s later, only when the ship is gone, not when
            // End came first.
            yield return new WaitUntil(() => enemyShip == null || enemyShip.IsDead || end);
            if (enemyShip == null || enemyShip.IsDead)
            {
                yield return new WaitForSeconds(1f);
                dialogueHandler.RunEventById("FlashbackFirefight6", TransmissionPositions.Top);
            }
        }

        /// <summary>
        /// If End has already fired, the spawner swap and the wait are skipped.
        /// </summary>
        IEnumerator Wave5()
        {
            Save();
            if (!end)
            {
                foreach (var spawner in initialSpawners)
                {
                    spawner.gameObject.SetActive(false);
                }
                foreach (var spawner in wave5Spawners)
                {
                    spawner.gameObject.SetActive(true);
                }
                yield return new WaitUntil(() => end);
            }
            // A ship that is still alive when the music ends retreats.
            if (enemyShip != null && !enemyShip.IsDead)
            {
                enemyShip.Retreat();
            }
            // Without an argument this only disables the spawner components; their objects stay
            // active.
            DisableAllSpawners();
        }

        /// <summary>
        /// Frees the player and switches the music to wind. Then each ally, one per second, leaves
        /// its turret and walks to a waypoint. The step completes only after the player has also
        /// left the turret.
        /// </summary>
        IEnumerator ExitShip()
        {
            playerTurret.CanExit = true;
            Save();
            // Cross-fades from the firefight music to the "Wind_Blow" loop at
            // WIND_BACKGROUND_VOLUME.
            AudioController.Instance.CrossFadeLoop("Wind_Blow", WIND_BACKGROUND_VOLUME, 5f, 1f, 0f);
            reverbZone.gameObject.SetActive(true);
            yield return new WaitForSeconds(3f);
            dialogueHandler.RunEventById("FlashbackFirefightFinal", TransmissionPositions.Bottom);
            Player.instance.Humanoid.MovementLocked = false;
            // Runs alongside this step; it sets playerExitTurret, which the final wait below
            // depends on.
            StartCoroutine(WaitForPlayerExitTurret());
            yield return new WaitForSeconds(2f);
            squadmemberUI.gameObject.SetActive(true);
            yield return new WaitForEndOfFrame();
            // The UI is activated and, one frame later, its Animation is stopped.
            squadmemberUI.gameObject.GetComponent<Animation>().Stop();
            squadmemberUI.SetSimpleMode(false);
            List<AllyAI> allies = SquadManager.instance.Allies;
            // Both lists are reversed before the loop, so allies leave in reverse of their stored
            // order. Each ally's turret is looked up by that ally's index in SquadManager's Allies
            // list.
            allies.Reverse();
            allyTurrets.Reverse();
            foreach (var ally in allies)
            {
                allyTurrets[SquadManager.instance.Allies.IndexOf(ally)].ExitTurret();
                ally.Humanoid.MovementLocked = false;
                // The waypoint is chosen by the ally's GameObject name: Squad_Butler goes to index
                // 0, Squad_Janitor to 1 and Squad_MojiSon to 2. An ally with any other name gets
                // no move order.
                switch (ally.gameObject.name)
                {
                    case "Squad_Butler":
                        SquadManager.instance.GetAllyByName("Butler").MoveToPoint(allyWaypoints[0].transform.position);
                        break;
                    case "Squad_Janitor":
                        SquadManager.instance.GetAllyByName("Janitor").MoveToPoint(allyWaypoints[1].transform.position);
                        break;
                    case "Squad_MojiSon":
                        SquadManager.instance.GetAllyByName("MojiSon").MoveToPoint(allyWaypoints[2].transform.position);
                        break;
                }
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitUntil(() => playerExitTurret);
            shipAnim.speed = 1f;
            shipAnim.SetTrigger("turrets in");
            // The "FirefightOver" flag is saved only after the player has left the turret, and
            // ConfigureScene checks it on later loads.
            GameData.SpacemarineData.AddFlag("FirefightOver");
            Save();
        }

        /// <summary>
        /// With immediate true the door objects are hidden instead of animated, for loads that
        /// start past the door.
        /// </summary>
        void OpenMainDoor(bool immediate)
        {
            foreach (var anim in mainDoorAnimations)
            {
                if (immediate)
                {
                    anim.gameObject.SetActive(false); // Disable it since we're already on the other side of it
                }
                else
                {
                    anim.Play();
                }
            }
        }

        /// <summary>
        /// Scripted scene at the main door. The player is frozen with the weapon idle, the camera
        /// focuses at (0, 17), and the squad moves through the door waypoints while the allies face
        /// (0, 20) and the doors play open. Three dialogues follow, 2 s after the start and once
        /// any earlier dialogue has ended.
        /// </summary>
        IEnumerator JanitorKilled()
        {
            Player.instance.Humanoid.FreezeMovement();
            Player.instance.Humanoid.weaponIdle = true;
            yield return new WaitForEndOfFrame();
            SpacemarineCameraController.instance.FocusTarget(new Vector2(0f, 17f));
            foreach (var waypoint in mainDoorWaypoints)
            {
                StartCoroutine(SquadManager.instance.MoveSquadToWaypoint(waypoint, false));
            }
            foreach (var ally in SquadManager.instance.Allies)
            {
                ally.MoveWhileTouchingPlayer = true;
                ally.ForceLookTarget(new Vector2(0f, 20f));
            }
            OpenMainDoor(false);
            yield return new WaitForSeconds(2f);
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackMainGate1", TransmissionPositions.Top);
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
            AllyAI janitor = SquadManager.instance.GetAllyByName("Janitor");
            // Every ally except the janitor turns to face the janitor before the second line.
            foreach (var ally in SquadManager.instance.Allies)
            {
                if (ally != janitor)
                {
                    ally.ForceLookTarget(janitor.transform.position);
                }
            }
            yield return new WaitForSeconds(1f);
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackMainGate2", TransmissionPositions.Top);
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
            // The janitor's health is set to 0.1 before the shot.
            janitor.GetComponent<Hittable>().SetHealth(0.1f);
            AllyAI mojison = SquadManager.instance.GetAllyByName("Moji");
            // The shooter's collider is turned off and its shooterType set to Enemy only for the
            // one shot, then both are restored 4 s later.
            mojison.GetComponent<Collider2D>().enabled = false;

            mojison.Humanoid.shooterType = ShooterType.Enemy;
            mojison.Humanoid.ShootWeapon();
            AudioController.Instance.PlaySound("gunshot_heavy");
            yield return new WaitForSeconds(4f);
            mojison.GetComponent<Collider2D>().enabled = true;
            mojison.Humanoid.shooterType = ShooterType.Ally;
            SpacemarineDialogueHandler.Instance.RunEventById("FlashbackMainGate3", TransmissionPositions.Top);
            yield return new WaitUntil(() => !SpacemarineDialogueHandler.Instance.interactionOccurring);
            SpacemarineCameraController.instance.ClearTarget();
            Player.instance.Humanoid.UnFreezeMovement();
            Player.instance.Humanoid.weaponIdle = false;
            // Allies are sent to y = 25 at x = -1, 1, 3 and so on, 0.5 s apart. Null entries are
            // skipped and do not use up an x slot.
            float xMove = -1f;
            foreach (var squad in SquadManager.instance.Allies)
            {
                if (squad != null)
                {
                    squad.ClearLookTarget();
                    squad.MoveToPoint(new Vector2(xMove, 25f));
                    xMove += 2f;
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }

        /// <summary>
        /// Polls every frame until the equipped weapon's name no longer contains "Turret".
        /// </summary>
        IEnumerator WaitForPlayerExitTurret()
        {
            yield return new WaitUntil(() => !Player.instance.Humanoid.EquippedWeapon.name.Contains("Turret"));
            SpacemarineCameraController.instance.ClearTarget();
            SpacemarineCameraController.instance.SetBaseZoom(6f, 2f);
            // After that, all turret colliders are turned off, so neither the player's nor the
            // allies' turret volumes can be entered again.
            playerTurret.GetComponent<Collider2D>().enabled = false;
            foreach (var volume in allyTurrets)
            {
                volume.GetComponent<Collider2D>().enabled = false;
            }
            playerExitTurret = true;
        }

        /// <summary>
        /// Flips each squad member's torso by 180 degrees and points its look target 100 units away
        /// at the new angle plus 90. Example: a torso at z = 270 becomes 90, and the look target is
        /// placed at angle 180. Only the AllyAI or Player component gets the look target and is
        /// enabled.
        /// </summary>
        void EnableSquad()
        {
            foreach (var humanoid in SquadManager.instance.Squad)
            {
                float rotation = humanoid.TorsoRotation.eulerAngles.z - 180f;
                humanoid.TorsoRotation = Quaternion.Euler(0f, 0f, rotation);
                Vector2 lookDirection = CustomMath.PolarOffset(humanoid.transform.position, 100f, rotation + 90f);
                if (humanoid.GetComponent<AllyAI>())
                {
                    humanoid.GetComponent<AllyAI>().ForceLookTarget(lookDirection);
                    humanoid.GetComponent<AllyAI>().enabled = true;
                }
                else if (humanoid.GetComponent<Player>())
                {
                    humanoid.GetComponent<Player>().ForceLookTarget(lookDirection);
                    humanoid.GetComponent<Player>().enabled = true;
                }
                // Weapons and torsos are unlocked for both allies and the player.
                humanoid.weaponIdle = humanoid.torsoLocked = false;
            }
        }

        /// <summary>
        /// Detaching the squad manager from its parent means the squad no longer follows that
        /// parent's transform. Allies drop their look targets and are ordered to their current
        /// positions.
        /// </summary>
        void EnableShooting()
        {
            SquadManager.instance.transform.parent = null;
            Player.instance.ClearLookTarget();
            foreach (var ally in SquadManager.instance.Allies)
            {
                ally.ClearLookTarget();
                ally.MoveToPoint(ally.transform.position);
            }
        }

        /// <summary>
        /// Explosive mode swaps in the explosive projectile with a 0.3 s cooldown; default mode
        /// uses the default prefab with 0.1 s. Every entry in turretWeapons is changed the same
        /// way.
        /// </summary>
        void SetExplosiveAmmo(bool explosive)
        {
            foreach (var turret in turretWeapons)
            {
                turret.ProjectilePrefab = explosive ? explosiveAmmo : defaultAmmo;
                turret.CoolDownDuration = explosive ? 0.3f : 0.1f;
            }
        }

        /// <summary>
        /// Swaps wave 2 spawners for wave 3.
        /// </summary>
        void SetWave3Spawners()
        {
            foreach (var spawner in wave2Spawners)
            {
                spawner.gameObject.SetActive(false);
            }
            foreach (var spawner in wave3Spawners)
            {
                spawner.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Turns off the wave 2 and wave 3 groups, turns on wave 4, and activates the enemy ship.
        /// </summary>
        void SetWave4Spawners()
        {
            List<EnemySpawner> oldSpawners = new List<EnemySpawner>();
            oldSpawners.AddRange(wave2Spawners);
            oldSpawners.AddRange(wave3Spawners);
            foreach (var spawner in oldSpawners)
            {
                spawner.gameObject.SetActive(false);
            }
            foreach (var spawner in wave4Spawners)
            {
                spawner.gameObject.SetActive(true);
            }
            enemyShip.gameObject.SetActive(true);
        }

        /// <summary>
        /// With deactivate false, only each spawner component is disabled and the GameObjects stay
        /// active. With true, the GameObjects of all five groups are deactivated.
        /// </summary>
        void DisableAllSpawners(bool deactivate = false)
        {
            List<EnemySpawner> spawners = new List<EnemySpawner>();
            spawners.AddRange(initialSpawners);
            spawners.AddRange(wave2Spawners);
            spawners.AddRange(wave3Spawners);
            spawners.AddRange(wave4Spawners);
            spawners.AddRange(wave5Spawners);
            foreach (var spawner in spawners)
            {
                if (deactivate)
                {
                    spawner.gameObject.SetActive(false);
                }
                else
                {
                    spawner.enabled = false;
                }
            }
        }

        /// <summary>
        /// Builds the after-battle state used on resume and at the end of ExitShip. Spawners stop,
        /// the initial spawner objects are hidden, the music stops, and the wind loop fades in
        /// toward WIND_BACKGROUND_VOLUME.
        /// </summary>
        void SetFirefightOver()
        {
            playerTurret.CanExit = true;
            DisableAllSpawners();
            foreach (var spawner in initialSpawners)
            {
                spawner.gameObject.SetActive(false);
            }
            AudioController.Instance.StopLoop();
            reverbZone.gameObject.SetActive(true);
            AudioController.Instance.SetLoop("Wind_Blow");
            AudioController.Instance.FadeInLoop(0.25f, WIND_BACKGROUND_VOLUME);
            // Normalized time 1 jumps to the end of "ship_turretsin", leaving the turrets stowed
            // without playing the animation.
            shipAnim.Play("ship_turretsin", 0, 1f);
            SpacemarineCameraController.instance.ClearTarget();
            SpacemarineCameraController.instance.SetBaseZoom(6f, 2f);
        }
    }
}
