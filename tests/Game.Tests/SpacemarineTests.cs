/*
 * Drives spacemarine gameplay end to end on scenes built in code. Each test opens a scene, adds
 * the objects it needs, feeds input through Buttons and Mouse, steps frames with Player.Run,
 * RunUntil or Frame, checks the resulting state, and ends with NoErrors so that no error was
 * collected along the way. The private builders add a named gun with a hook to configure it before
 * activation, a door-holding lock, the HUD, music cues, a four-panel radio handler, a squad with
 * an ally, and melee guards. Sequences are given as lists of entries on a sequencer component.
 * Tests that persist state build the scene a second time and check what was restored.
 */
using System.Reflection;
using FlashbackSpacemarine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using SmPlayer = FlashbackSpacemarine.Player;
using Player = UnityEngine.StandIn.Player;

namespace Game.Tests
{
    public class SpacemarineTests : SpacemarineTest
    {
        /// <summary>A gun as the weapon prefabs hold it, with a ray projectile to fire.</summary>
        private static Weapon Gun(int clipSize)
        {
            // The weapon is named Rifle with no extra configuration, and the respawn test expects
            // that name as the saved weapon id.
            return Gun<Weapon>(clipSize, "Rifle", null);
        }

        /// <summary>
        /// Unlike the base class builder, this one takes the object's name, which also becomes its
        /// prefabName, and sets neither ShotsPerRound nor AutoFire. It runs configure on the
        /// still-inactive weapon, so whatever that hook adds or sets is in place when the object is
        /// activated and its components wake.
        /// </summary>
        private static T Gun<T>(int clipSize, string name, System.Action<T> configure) where T : Weapon
        {
            GameObject projectile = new GameObject("Projectile");
            projectile.SetActive(false);
            projectile.AddComponent<SpriteRenderer>();
            // NumRays is a [Range(1, 10)] field: at 0 the ray offsets are 0/0 and no ray hits.
            projectile.AddComponent<RayProjectile>().NumRays = 1;

            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<BoxCollider2D>();
            Child(go.transform, "top_view/bullet_spawn_point");
            Child(go.transform, "side_view");
            Child(go.transform, "hand_positions/left");
            Child(go.transform, "hand_positions/right");
            T weapon = go.AddComponent<T>();
            weapon.prefabName = name;
            weapon.ProjectilePrefab = projectile;
            weapon.AccuracyCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            weapon.ClipSize = clipSize;
            weapon.ReloadDuration = 0.5f;
            weapon.CoolDownDuration = 0.1f;
            weapon.ProjectileSpeed = 30f;
            weapon.BaseDamage = 10f;
            configure?.Invoke(weapon);
            go.SetActive(true);
            return weapon;
        }

        private static float Health(Hittable hittable)
        {
            // Turns the normalized health back into points. With the shield test's numbers, a hit
            // of 2 leaves 1 and full regeneration reads 3, so the marine's maximum there is 3.
            return hittable.NormalizedHealth * hittable.MaxHealth;
        }

        [Fact]
        public void MarineMovesAimsShootsAndReloads()
        {
            BuildScene("flashback_spacemarine_2");
            // With no weapon in hand the player spawns the saved one: the LMG by default.
            SmPlayer marine = Marine(null);
            // This screen point is the aim every shooting test uses. The lock tests hit a target
            // placed at x = 4 on the marine's row with it, so it points along positive x.
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            // Run and RunUntil count frames. At 60 frames a second, 40 frames give the marine
            // two-thirds of a second to come up with its weapon equipped.
            Player.Run(40);
            Weapon gun = marine.Humanoid.EquippedWeapon;
            Assert.Equal("LMG", gun.prefabName);
            Assert.True(gun.Equipped);

            Buttons.Hold("MoveRight");
            Player.Run(30);
            Buttons.Release("MoveRight");
            Player.Run(2);
            // After 30 frames of MoveRight and two to settle, the marine is expected past x = 2
            // from its start at the origin.
            Assert.True(marine.transform.position.x > 2f, "moved right: " + marine.transform.position);

            // One press fires one round, so the clip drops by exactly one.
            Buttons.Press("Confirm");
            Player.Run(3);
            Assert.Equal(gun.ClipSize - 1, gun.LoadedAmmo);

            Buttons.Press("SpacemarineReload");
            // 120 frames, two seconds, leave room for the reload to finish and refill the clip to
            // ClipSize.
            Player.Run(120);
            Assert.Equal(gun.ClipSize, gun.LoadedAmmo);
            NoErrors();
        }

        [Fact]
        public void AGunFasterThanTheFrameFiresOnlyTheRoundItHasLoaded()
        {
            BuildScene("flashback_spacemarine_2");
            // A cooldown under two frames fires two shots a frame.
            Weapon gun = Gun<Weapon>(1, "Rifle", w => w.CoolDownDuration = 0.02f);
            Marine(gun);
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            Player.Run(40);

            Buttons.Press("Confirm");
            Player.Run(3);
            // Three frames are about 0.05 s, far under the 0.5 s reload. A reading of 0 therefore
            // means the one loaded round left the gun and the count stopped there.
            Assert.Equal(0, gun.LoadedAmmo);
            NoErrors();
        }
    
        [Fact]
        public void ShieldRegeneratesAndDeathRespawnsFromTheCheckpoint()
        {
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            SmPlayer marine = Marine(Gun(5));
            Player.Run(40);
            Buttons.Hold("MoveRight");
            Player.Run(20);
            Buttons.Release("MoveRight");
            Player.Run(5);
            // The checkpoint is taken after the walk right has settled. The walk down that follows
            // moves the marine off it, so a respawn at this spot cannot be mistaken for the marine
            // never having moved.
            Vector3 checkpoint = marine.transform.position;
            SceneStateManager.instance.SaveSceneState();
            Buttons.Hold("MoveDown");
            Player.Run(20);
            Buttons.Release("MoveDown");

            // Two damage takes the health from 3 to 1. Then 400 frames, about 6.7 s, without
            // further hits are expected to regenerate it fully.
            marine.Hittable.OnHit(2f, Vector2.right, ShooterType.Enemy);
            Assert.Equal(1f, Health(marine.Hittable), 2);
            Player.Run(400);
            Assert.Equal(3f, Health(marine.Hittable), 2);

            // Ten damage is more than the marine has, so this hit kills it. The death is expected
            // to reload the scene within two seconds, which destroys the marine, and a destroyed
            // Unity object compares equal to null.
            marine.Hittable.OnHit(10f, Vector2.right, ShooterType.Enemy);
            Player.Run(120);
            Assert.True(marine == null, "the scene was reloaded");

            // The reload is replayed by hand: the scene and its manager are built again, and the
            // handler is hooked to sceneReloaded before the marine exists, so the event is caught
            // in the frames that follow.
            BuildScene("flashback_spacemarine_2");
            SceneStateManager manager = new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            bool reloaded = false;
            manager.sceneReloaded += () => reloaded = true;
            SmPlayer respawned = Marine(Gun(5));
            Player.Run(3);
            Assert.True(reloaded);
            // The respawn matches the checkpoint to two decimals rather than the spot where the
            // marine died. The saved weapon id is the Rifle name from Gun(5).
            Assert.Equal(checkpoint.x, respawned.transform.position.x, 2);
            Assert.Equal(checkpoint.y, respawned.transform.position.y, 2);
            Assert.Equal("Rifle", GameData.SpacemarineData.playerWeaponId);
            NoErrors();
        }
    
        /// <summary>A shootable lock (on a layer bullets hit, not a wall's) that holds a door shut.</summary>
        private static DoorLock Lock(GameObject door)
        {
            // The lock sits 4 units right of the origin, on the shooting tests' aim line, and
            // always carries save id 7, so a lock rebuilt in a second scene matches the saved one.
            // Its only disabled object is the given door, and the door's deactivation is what the
            // tests check as the door opening.
            GameObject go = new GameObject("DoorLock");
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = new Vector3(4f, 0f, 0f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            DoorLock doorLock = go.AddComponent<DoorLock>();
            doorLock.saveLoadID = 7;
            Set(doorLock, "animator", go.AddComponent<Animator>());
            Set(doorLock, "changeMaterials", false);
            Set(doorLock, "disableObjects", new System.Collections.Generic.List<GameObject> { door });
            go.SetActive(true);
            return doorLock;
        }

        [Fact]
        public void ShotLockOpensItsDoorAndStaysOpenInTheSavedScene()
        {
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            GameObject door = new GameObject("Door");
            DoorLock doorLock = Lock(door);
            SmPlayer marine = Marine(Gun(5));
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            // 90 frames let the marine equip and face the aim point before the shot.
            Player.Run(90);

            Buttons.Press("Confirm");
            Player.Run(10);
            Assert.False(doorLock.Locked);
            Assert.False(door.activeSelf);
            // The state is saved once the lock is open. The scene is then rebuilt with a new door
            // and lock under the same id, but with no marine, so nothing can shoot the lock again.
            SceneStateManager.instance.SaveSceneState();

            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            GameObject sameDoor = new GameObject("Door");
            DoorLock sameLock = Lock(sameDoor);
            // Three frames are enough for the rebuilt lock to take up the saved state: it reads
            // unlocked and its door is hidden without a shot fired.
            Player.Run(3);
            Assert.False(sameLock.Locked);
            Assert.False(sameDoor.activeSelf);
            NoErrors();
        }

        [Fact]
        public void AShotHitsAThinLockWhenAFrameOutlastsThePhysicsStep()
        {
            BuildScene("flashback_spacemarine_2");
            DoorLock doorLock = Lock(new GameObject("Door"));
            // The lock is moved to x = 4.3 and made 0.05 units wide.
            doorLock.transform.position = new Vector3(4.3f, 0f, 0f);
            doorLock.GetComponent<BoxCollider2D>().size = new Vector2(0.05f, 1f);
            Marine(Gun(5));
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            Player.Run(90);

            // Physics at 240 steps a second: each 60 Hz frame moves the bullet four steps' length.
            Time.fixedDeltaTime = 1f / 240f;
            // At 30 units a second the bullet covers 0.5 units a frame and 0.125 units a physics
            // step, both wider than the 0.05-unit lock. The hit therefore has to be found along
            // the path covered, not only where the bullet ends up.
            Buttons.Press("Confirm");
            Player.Run(10);
            Assert.False(doorLock.Locked);
            NoErrors();
        }

        /// <summary>The squad member HUD as its prefab holds it: frames, bars, ammo grid and texts, on a UI camera.</summary>
        private static SquadmemberUI Hud()
        {
            // The UI camera is handed to the camera controller's instance, so BuildScene must run
            // first. The HUD object is left inactive for the caller or a sequence to show, and the
            // bullet image is kept inactive as a template.
            GameObject uiCam = new GameObject("UICamera");
            Camera uiCamera = uiCam.AddComponent<Camera>();
            uiCamera.orthographic = true;
            SpacemarineCameraController.instance.UICamera = uiCamera;
            GameObject go = new GameObject("SquadmemberUI");
            go.SetActive(false);
            go.AddComponent<Animation>();
            SquadmemberUI hud = go.AddComponent<SquadmemberUI>();
            Set(hud, "uiCamera", uiCamera);
            Set(hud, "connectingLine", Child(go.transform, "Line").gameObject.AddComponent<LineRenderer>());
            Set(hud, "unitFrame", Child(go.transform, "UnitFrame"));
            Set(hud, "infoFrame", Child(go.transform, "InfoFrame"));
            Set(hud, "statusBar", Child(go.transform, "InfoFrame/StatusBar"));
            Set(hud, "textScaler", Child(go.transform, "InfoFrame/Status").gameObject.AddComponent<LerpScale>());
            Set(hud, "statusText", Child(go.transform, "InfoFrame/Status/Text").gameObject.AddComponent<TMPro.TextMeshPro>());
            Transform health = Child(go.transform, "InfoFrame/Health");
            health.gameObject.AddComponent<SpriteRenderer>();
            Set(hud, "healthBarTopLayer", health);
            Set(hud, "ammoGrid", Child(go.transform, "InfoFrame/AmmoGrid").gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>());
            GameObject bullet = Child(go.transform, "InfoFrame/Bullet").gameObject;
            bullet.AddComponent<UnityEngine.UI.Image>();
            bullet.SetActive(false);
            Set(hud, "bulletObj", bullet);
            Set(hud, "weaponIcon", Child(go.transform, "InfoFrame/WeaponIcon").gameObject.AddComponent<SpriteRenderer>());
            Set(hud, "reloadBar", Child(go.transform, "InfoFrame/ReloadBar"));
            Set(hud, "ammoText", Child(go.transform, "InfoFrame/AmmoText").gameObject.AddComponent<TMPro.TextMeshPro>());
            return hud;
        }

        /// <summary>A music loop whose Koreography carries text cues at the given seconds.</summary>
        private static void MusicWithCues(string loop, params (float seconds, string cue)[] cues)
        {
            // Each cue becomes a zero-length event at a sample index, found at 44100 samples a
            // second with the fraction cut off: 0.3 s gives sample 13230 and 0.6 s gives 26460.
            // The Koreography is named after the loop, its one track uses the loop name as event
            // id, and the loop is set only after the Koreography is loaded.
            SonicBloom.Koreo.KoreographyTrack track = new SonicBloom.Koreo.KoreographyTrack { EventID = loop };
            foreach (var (seconds, cue) in cues)
            {
                int sample = (int)(seconds * 44100);
                track.AddEvent(new SonicBloom.Koreo.KoreographyEvent { StartSample = sample, EndSample = sample, Payload = new SonicBloom.Koreo.TextPayload { TextVal = cue } });
            }
            SonicBloom.Koreo.Koreography koreography = new SonicBloom.Koreo.Koreography { name = loop };
            koreography.AddTrack(track);
            SonicBloom.Koreo.Koreographer.Instance.LoadKoreography(koreography);
            AudioController.Instance.SetLoop(loop);
        }

        [Fact]
        public void TurretFirefightStartsOnTheMusicCues()
        {
            BuildScene("flashback_spacemarine_1");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            GameObject ship = new GameObject("Ship");
            ship.AddComponent<Animator>();
            SmPlayer marine = Marine(Gun(5));
            // The squad is parented to the ship so the test can check that the battle start
            // detaches it.
            SquadManager.instance.transform.SetParent(ship.transform, true);
            GameObject spawner = new GameObject("InitialSpawner");
            // The spawner starts inactive, and its 1000-second initial wait keeps it from spawning
            // during the test, so only its activation marks the pre-drop cue.
            spawner.SetActive(false);
            SquadmemberUI hud = Hud();
            MusicWithCues("spacemarine_firefight", (0.3f, "PreBeatDrop"), (0.6f, "Beat Drop"));
            // The intro holds the music until its transmission ends (a blank clip lasts one second).
            AudioController.Instance.PauseLoop();

            GameObject go = new GameObject("Scene1Sequence");
            go.SetActive(false);
            Scene1Sequence sequence = go.AddComponent<Scene1Sequence>();
            // The battle start is the sequence's only entry and runs as its custom coroutine.
            sequence.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "BattleStart", result = SpacemarineSequencer.Result.CustomCoroutine, coroutineId = "BattleStart" },
            };
            Set(sequence, "shipAudio", ship.AddComponent<AudioSource>());
            Set(sequence, "shipAnim", ship.GetComponent<Animator>());
            Set(sequence, "squadmemberUI", hud);
            Set(sequence, "turretWeapons", new System.Collections.Generic.List<TurretWeapon>());
            Set(sequence, "playerTurret", new GameObject("PlayerTurret").AddComponent<TurretVolume>());
            Set(sequence, "initialSpawners", new System.Collections.Generic.List<EnemySpawner> { spawner.AddComponent<EnemySpawner>() });
            spawner.GetComponent<EnemySpawner>().initialWaitTime = 1000f;
            Set(sequence, "reverbZone", new GameObject("Reverb").AddComponent<AudioReverbZone>());
            go.SetActive(true);

            // 360 frames, six seconds, cover the paused intro: the marine is held in place and the
            // spawner is still off.
            Player.Run(360);
            Assert.True(marine.Humanoid.MovementLocked);
            Assert.False(spawner.activeSelf);
            // Once the loop resumes, the 0.3 s cue is expected to switch the spawner on. The 0.6 s
            // drop is expected to show the HUD and take the squad off the ship, completing the
            // sequence.
            AudioController.Instance.ResumeLoop(float.MaxValue);
            Assert.True(Player.RunUntil(() => spawner.activeSelf, 300), "spawning on the pre-drop cue");
            Assert.False(hud.gameObject.activeSelf);
            Assert.True(Player.RunUntil(() => hud.gameObject.activeSelf, 300), "shooting on the drop");
            Assert.True(SquadManager.instance.transform.parent == null, "the squad left the ship");
            Assert.True(sequence.SequenceIsCompleted("BattleStart"));
            NoErrors();
        }

        /// <summary>The radio-transmission handler with its four corner panels, each holding one speaker.</summary>
        private static SpacemarineDialogueHandler RadioHandler(string actorId, out FlashbackDialogue[] speakers)
        {
            // Zoom and camera movement are switched off for dialogue. Each of the four panels gets
            // a speaker object named after actorId, with a face wired to its mouth and a portrait.
            // The panels go to the handler in index order, so speakers[i] sits on the handler's
            // i-th transmission.
            GameObject go = new GameObject("DialogueHandler");
            go.SetActive(false);
            SpacemarineDialogueHandler handler = go.AddComponent<SpacemarineDialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            var transmissions = new System.Collections.Generic.List<RadioTransmission>();
            speakers = new FlashbackDialogue[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject panel = new GameObject("Transmission" + i);
                panel.AddComponent<Animation>();
                GameObject speakerGo = Child(panel.transform, actorId).gameObject;
                FlashbackDialogue speaker = speakerGo.AddComponent<SpacemarineRadioDialogue>();
                speaker.face = Child(speakerGo.transform, "Face").gameObject.AddComponent<CharacterFace>();
                speaker.mouth = Child(speakerGo.transform, "Mouth").gameObject.AddComponent<CharacterMouth>();
                speaker.face.mouth = speaker.mouth;
                GameObject portrait = Child(speakerGo.transform, "Portrait").gameObject;
                portrait.AddComponent<Animator>();
                Set(portrait.AddComponent<TransmissionPortrait>(), "gunflare", portrait.AddComponent<SpriteRenderer>());
                transmissions.Add(panel.AddComponent<RadioTransmission>());
                speakers[i] = speaker;
            }
            Set(handler, "transmissions", transmissions);
            go.SetActive(true);
            return handler;
        }

        private static string Shown(DialogueSpeaker speaker)
        {
            // Reads the speaker's private current bubble by reflection, and returns null while no
            // bubble is open. Hidden letters are removed before the remaining tags; stripping the
            // tags first would leave each hidden letter as plain text and return the whole line.
            DialogueBubble bubble = (DialogueBubble)typeof(DialogueSpeaker)
                .GetField("currentBubble", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(speaker);
            // Only the letters typed so far: hidden ones are wrapped in a transparent colour.
            return bubble == null ? null : System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(
                bubble.text.GetComponent<TMPro.TextMeshPro>().text, "<color=#00000000>.</color>", string.Empty), "<[^>]*>", string.Empty);
        }

        [Fact]
        public void RadioTransmissionSpeaksTheSequenceDialogueAndCloses()
        {
            // Options, the pause flag and the dialogue event list are static and shared between
            // tests, so they are set afresh before this test's event is added.
            GameOptions.options = new SaveLoad.OptionsSaveData();
            InGameOptions.Paused = false;
            EventManager.Initialize(true);
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            SmPlayer marine = Marine(Gun(5));
            SpacemarineDialogueHandler handler = RadioHandler("Butler", out FlashbackDialogue[] speakers);
            // The event's actor condition is Butler, the name RadioHandler gave each panel's
            // speaker, and it has a single line.
            DialogueEvent e = new DialogueEvent();
            e.id = "RadioCheck";
            e.conditions.actorIds.Add("Butler");
            e.mainLines.Add(new DialogueEvent.Line("Butler", "Squad, report in."));
            EventManager.dialogueEvents.Add(e);

            GameObject go = new GameObject("Sequencer");
            go.SetActive(false);
            SpacemarineSequencer sequencer = go.AddComponent<SpacemarineSequencer>();
            // The sequence runs without any trigger set and plays the event on the single
            // bottom-left panel, which is speakers[0].
            sequencer.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "Radio", result = SpacemarineSequencer.Result.DialogueSequence, dialogueId = "RadioCheck", positions = TransmissionPositions.SingleBottomLeft },
            };
            go.SetActive(true);
            // The line counts as shown once all its letters are typed. The panel is then open and
            // the handler reports an interaction until Confirm ends the dialogue, which completes
            // the sequence and closes the panel.
            Assert.True(Player.RunUntil(() => Shown(speakers[0]) == "Squad, report in.", 600));
            RadioTransmission panel = speakers[0].GetComponentInParent<RadioTransmission>();
            Assert.True(panel.Open);
            Assert.True(handler.interactionOccurring);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => sequencer.SequenceIsCompleted("Radio"), 600), string.Join("\n", Player.Errors));
            Assert.False(panel.Open);
            NoErrors();
        }

        [Fact]
        public void HudShowsAmmoAndHealthAndTheChapterFlagIsSavedWithTheSceneState()
        {
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            SmPlayer marine = Marine(Gun(5));
            SquadmemberUI hud = Hud();
            hud.gameObject.SetActive(true);
            hud.SetSimpleMode(false);
            GameObject go = new GameObject("Sequencer");
            go.SetActive(false);
            SpacemarineSequencer sequencer = go.AddComponent<SpacemarineSequencer>();
            // The flag sequence is externally triggered, so it waits for TriggerSequence below
            // instead of starting on its own.
            sequencer.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "Cleared", result = SpacemarineSequencer.Result.AddProgressFlag, progressFlagId = "CompoundCleared", trigger = SpacemarineSequencer.TriggerType.ExternallyTriggered },
            };
            go.SetActive(true);
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            Player.Run(40);

            Buttons.Press("Confirm");
            Player.Run(3);
            TMPro.TextMeshPro ammoText = hud.transform.Find("InfoFrame/AmmoText").GetComponent<TMPro.TextMeshPro>();
            // One shot from the five-round clip leaves 4, shown as plain text.
            Assert.Equal("4", ammoText.text);
            marine.Hittable.OnHit(1f, Vector2.right, ShooterType.Enemy);
            Player.Run(1);
            // The health bar's vertical scale follows normalized health with 1.74 as the full
            // height: at half health it would read 0.87.
            Assert.Equal(1.74f * marine.Hittable.NormalizedHealth, hud.transform.Find("InfoFrame/Health").localScale.y, 3);
            Assert.True(marine.Hittable.NormalizedHealth < 1f);

            // The scene state is saved before the flag sequence runs. The save file is then
            // replaced by a new one and loaded, and both the flag and this scene's state are
            // expected in the spacemarine data afterwards.
            SceneStateManager.instance.SaveSceneState();
            sequencer.TriggerSequence("Cleared");
            Player.Run(2);
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            SaveLoad.SaveManager.Load();
            Assert.True(GameData.SpacemarineData.HasFlag("CompoundCleared"));
            Assert.Contains(GameData.SpacemarineData.sceneStates, state => state.sceneId == "flashback_spacemarine_2");
            NoErrors();
        }

        /// <summary>The squad: the player's marine and the ally "Butler" on a nav agent, a unit left of it.</summary>
        private static Humanoid SquadWithButler()
        {
            // Same layout as Marine, with the player holding a five-round Rifle at the origin and
            // the ally one unit to its left. Both units are activated inside the still-inactive
            // squad, so they and the SquadManager start together when the squad is activated.
            GameObject squad = new GameObject("Squad");
            squad.SetActive(false);
            Humanoid me = Unit("Player", ShooterType.Player, Vector2.zero);
            me.transform.SetParent(squad.transform, true);
            me.EquippedWeapon = Gun(5);
            me.gameObject.AddComponent<SmPlayer>();
            Set(me.gameObject.AddComponent<PlayerHittable>(), "regenAnim", me.gameObject.AddComponent<Animator>());
            me.gameObject.SetActive(true);
            Humanoid butler = Unit("Butler", ShooterType.Ally, new Vector2(-1f, 0f));
            butler.speakerId = "Butler";
            butler.transform.SetParent(squad.transform, true);
            butler.gameObject.AddComponent<PolyNavAgent>();
            butler.gameObject.AddComponent<AllyAI>();
            butler.gameObject.SetActive(true);
            squad.AddComponent<SquadManager>();
            squad.SetActive(true);
            return butler;
        }

        [Fact]
        public void SquadFollowsTheSequenceWaypoint()
        {
            BuildScene("flashback_spacemarine_2");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            Humanoid butler = SquadWithButler();
            AllyAI ally = butler.GetComponent<AllyAI>();

            Waypoint waypoint = new GameObject("Waypoint").AddComponent<Waypoint>();
            // The waypoint holds a child named after the ally's speaker id, four units straight
            // above the ally's start at (-1, 0). The ally is expected within 0.5 units of it and
            // to report its destination reached.
            Child(waypoint.transform, "Butler").position = new Vector3(-1f, 4f, 0f);
            GameObject go = new GameObject("Sequencer");
            go.SetActive(false);
            SpacemarineSequencer sequencer = go.AddComponent<SpacemarineSequencer>();
            sequencer.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "Advance", result = SpacemarineSequencer.Result.AlliesToWaypoint, waypoint = waypoint },
            };
            go.SetActive(true);

            // 900 frames, 15 seconds, bound the walk. The failure message adds the collected
            // errors and the ally's position.
            Assert.True(Player.RunUntil(() => sequencer.SequenceIsCompleted("Advance"), 900), string.Join("\n", Player.Errors) + butler.transform.position);
            Assert.True(Vector2.Distance(butler.transform.position, new Vector2(-1f, 4f)) < 0.5f, "at the waypoint: " + butler.transform.position);
            Assert.True(ally.DestinationReached);
            NoErrors();
        }

        [Fact]
        public void SecondFloorButlerUnlocksTheDoorWhenThePlayerReachesIt()
        {
            BuildScene("flashback_spacemarine_secondfloor");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            Humanoid butler = SquadWithButler();
            GameObject door = new GameObject("Door");
            DoorLock doorLock = Lock(door);
            SpriteRenderer ray = new GameObject("LockRay").AddComponent<SpriteRenderer>();
            Waypoint lockWaypoint = new GameObject("LockWaypoint").AddComponent<Waypoint>();
            // The ally's target by the lock is (3, 1), while the lock from Lock stands at (4, 0).
            lockWaypoint.transform.position = new Vector3(3f, 1f, 0f);
            // The trigger area is 1 by 2 units centred on (3, 0), spanning x 2.5 to 3.5 and y -1
            // to 1, so the player walking right from the origin enters it.
            BoxCollider2D area = new GameObject("LockArea").AddComponent<BoxCollider2D>();
            area.transform.position = new Vector3(3f, 0f, 0f);
            area.size = new Vector2(1f, 2f);

            GameObject go = new GameObject("SecondFloorSceneSequence");
            go.SetActive(false);
            SecondFloorSceneSequence sequence = go.AddComponent<SecondFloorSceneSequence>();
            sequence.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "Unlock", result = SpacemarineSequencer.Result.CustomCoroutine, coroutineId = "UnlockDoor", trigger = SpacemarineSequencer.TriggerType.AreaReached, areaToReach = area },
            };
            Set(sequence, "elevatorAnims", new System.Collections.Generic.List<Animation>());
            Set(sequence, "doorLock", doorLock);
            Set(sequence, "lockRays", new System.Collections.Generic.List<SpriteRenderer> { ray });
            Set(sequence, "lockWaypoint", lockWaypoint);
            go.SetActive(true);
            // After a second the lock is still shut, because the sequence waits for the area to be
            // reached.
            Player.Run(60);
            Assert.True(doorLock.Locked);

            Buttons.Hold("MoveRight");
            // Walking stops once the sequence is playing. It then has 15 seconds to bring the ally
            // to the lock, open it, hide the door and turn the lock ray green.
            Assert.True(Player.RunUntil(() => sequence.GetCurrentlyPlayingSequences().Count > 0, 300), "the player reached the lock area");
            Buttons.Release("MoveRight");
            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("Unlock"), 900), string.Join("\n", Player.Errors));
            Assert.False(doorLock.Locked);
            Assert.False(door.activeSelf);
            Assert.Equal(TextColorUtil.GREEN_COLOR, ray.color);
            Assert.True(Vector2.Distance(butler.transform.position, lockWaypoint.transform.position) < 0.5f, "butler at the lock: " + butler.transform.position);
            NoErrors();
        }

        [Fact]
        public void MarinePicksUpTheDualSmgThrowingItsRifleAndSplitFires()
        {
            BuildScene("flashback_spacemarine_2");
            Weapon rifle = Gun(5);
            SmPlayer marine = Marine(rifle);
            // The configure hook gives the SMG an animator, left and right sprites with muzzles
            // half a unit up, and a WeaponInteractable. It also places the SMG at (2, 1) before
            // activation.
            DualSMGWeapon smg = Gun<DualSMGWeapon>(6, "DualSMG", w =>
            {
                w.gameObject.AddComponent<Animator>();
                Set(w, "leftSMG", Child(w.transform, "top_view/left").gameObject.AddComponent<SpriteRenderer>());
                Set(w, "rightSMG", Child(w.transform, "top_view/right").gameObject.AddComponent<SpriteRenderer>());
                Transform left = Child(w.transform, "top_view/left/muzzle");
                left.localPosition = new Vector3(0f, 0.5f, 0f);
                Transform right = Child(w.transform, "top_view/right/muzzle");
                right.localPosition = new Vector3(0f, 0.5f, 0f);
                Set(w, "leftBulletSpawnPos", left);
                Set(w, "rightBulletSpawnPos", right);
                w.gameObject.AddComponent<WeaponInteractable>();
                w.transform.position = new Vector3(2f, 1f, 0f);
            });
            Camera cam = Camera.main;
            // The screen point is recomputed from the main camera on each of 60 frames, so the
            // cursor stays on the weapon until it becomes the current interactable.
            for (int i = 0; i < 60; i++)
            {
                Mouse.Position = cam.WorldToScreenPoint(smg.transform.position);
                Player.Frame();
            }
            Assert.True(smg.GetComponent<WeaponInteractable>().CanPickup());
            Assert.Same(smg.GetComponent<WeaponInteractable>(), Cursor.instance.CurrentInteractable);

            // Picking up swaps weapons. The SMG becomes the equipped one and can no longer be
            // picked up, and the rifle is unequipped, unparented and keeps all five rounds.
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.Same(smg, marine.Humanoid.EquippedWeapon);
            Assert.True(smg.Equipped);
            Assert.False(rifle.Equipped);
            Assert.Null(rifle.transform.parent);
            Assert.Equal(5, rifle.LoadedAmmo);
            Assert.False(smg.GetComponent<WeaponInteractable>().CanPickup());

            // Split fire: AltClick held fires both guns for 1.25 times the damage, and is let go with it.
            Mouse.Position = new Vector3(1500f, 540f, 0f);
            Player.Run(40);
            Buttons.Hold("AltClick");
            Player.Run(2);
            Assert.True(smg.SplitShooting);
            // With BaseDamage 10 from the builder, 1.25 times gives 12.5 while split firing, and
            // releasing AltClick brings it back to 10.
            Assert.Equal(12.5f, smg.BaseDamage, 3);
            Assert.True(smg.LoadedAmmo < 6, "split fire shoots: " + smg.LoadedAmmo);
            Buttons.Release("AltClick");
            Player.Run(2);
            Assert.False(smg.SplitShooting);
            Assert.Equal(10f, smg.BaseDamage, 3);
            NoErrors();
        }
            /// <summary>A melee guard on a nav agent, as the enemy prefabs hold it.</summary>
        private static MeleeEnemy Guard(string name, Vector2 position, float detectRange, bool alertByLos, params Vector2[] patrol)
        {
            // Unit returns the object inactive, so the layer, nav agent, hittable and guard
            // settings are all in place before it is activated at the end. The detect range
            // doubles as the weapon range, and the melee range is 1. Patrol points are children of
            // the guard but sit at the given world points, since each position is set after
            // parenting.
            Humanoid unit = Unit(name, ShooterType.Enemy, position);
            GameObject go = unit.gameObject;
            go.layer = LayerMask.NameToLayer("Enemy");
            go.AddComponent<PolyNavAgent>();
            go.AddComponent<EnemyHittable>();
            MeleeEnemy guard = go.AddComponent<MeleeEnemy>();
            Set(guard, "movementDetectRange", detectRange);
            Set(guard, "alertByLOS", alertByLos);
            Set(guard, "weaponRange", detectRange);
            Set(guard, "meleeRange", 1f);
            Set(guard, "armsAnim", Child(go.transform, "Body/torso/arms").gameObject.AddComponent<Animator>());
            var points = new System.Collections.Generic.List<Transform>();
            foreach (Vector2 point in patrol)
            {
                Transform t = new GameObject(name + "Patrol").transform;
                t.SetParent(go.transform, false);
                t.position = point;
                points.Add(t);
            }
            Set(guard, "patrolPattern", points);
            go.SetActive(true);
            return guard;
        }

        [Fact]
        public void GuardPatrolsSeesThePlayerAlertsItsNeighbourAndAttacks()
        {
            BuildScene("flashback_spacemarine_2");
            SmPlayer marine = Marine(Gun(5));
            // The guard starts at (7, 0), patrols between (7, 2) and (9, 2), detects at 3 units
            // and alerts by line of sight. The marine starts at the origin, more than 7 units away
            // and out of that range. The neighbour at (11, 0) has zero range and no line-of-sight
            // alert, so its alert can only come from the guard.
            Vector2 first = new Vector2(7f, 2f), second = new Vector2(9f, 2f);
            MeleeEnemy guard = Guard("Guard", new Vector2(7f, 0f), 3f, true, first, second);
            MeleeEnemy neighbour = Guard("Neighbour", new Vector2(11f, 0f), 0f, false);
            Mouse.Position = new Vector3(1500f, 540f, 0f);

            Assert.True(Player.RunUntil(() => Vector2.Distance(guard.transform.position, first) < 0.2f, 600), "to the first patrol point: " + guard.transform.position);
            Assert.True(Player.RunUntil(() => Vector2.Distance(guard.transform.position, second) < 0.2f, 600), "to the second patrol point: " + guard.transform.position);
            Assert.False(guard.Alerted);
            Assert.False(neighbour.Alerted);

            // Walking right brings the marine within the guard's range, and the walk stops once
            // the guard is alerted.
            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => guard.Alerted, 300), "the guard saw the player");
            Buttons.Release("MoveRight");
            Assert.Same(marine.Humanoid, guard.Target);
            // Two frames are enough for the alert to reach the neighbour with the same target.
            Player.Run(2);
            Assert.True(neighbour.Alerted);
            Assert.Same(marine.Humanoid, neighbour.Target);

            Animator arms = guard.transform.Find("Body/torso/arms").GetComponent<Animator>();
            // The attack is read from the arms animator's Attacking flag. By then the guard is
            // within 1 unit of the marine, its melee range.
            Assert.True(Player.RunUntil(() => arms.GetBool("Attacking"), 600), "the guard closed in: " + guard.transform.position + " / " + marine.transform.position);
            Assert.True(Vector2.Distance(guard.transform.position, marine.transform.position) < 1f);
            NoErrors();
        }

        [Fact]
        public void DarkForestOpensUnarmedInTheShipAndSwitchesToTheForestAfterTheMemory()
        {
            GameOptions.options = new SaveLoad.OptionsSaveData();
            InGameOptions.Paused = false;
            EventManager.Initialize(true);
            // A saved weapon id is set beforehand so the test can see the intro clear it.
            GameData.SpacemarineData.playerWeaponId = "Rifle";
            BuildScene("flashback_spacemarine_darkforest");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            Humanoid butler = SquadWithButler();
            SpacemarineDialogueHandler handler = RadioHandler("Butler", out FlashbackDialogue[] speakers);
            DialogueEvent e = new DialogueEvent();
            e.id = "FlashbackShipMemory1";
            // Radio events run without speakers of the scene: no actor condition.
            e.mainLines.Add(new DialogueEvent.Line("Butler", "I remember this ship."));
            EventManager.dialogueEvents.Add(e);
            GameObject ship = new GameObject("Ship");
            GameObject forest = new GameObject("Forest");

            GameObject go = new GameObject("DarkForestSequence");
            go.SetActive(false);
            DarkForestSequence sequence = go.AddComponent<DarkForestSequence>();
            sequence.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "Intro", result = SpacemarineSequencer.Result.CustomCoroutine, coroutineId = "IntroDialogue" },
            };
            // The three extra units are activated on their own, outside the squad.
            Humanoid janitor = Unit("Janitor", ShooterType.Ally, new Vector2(2f, 2f));
            Humanoid mojison = Unit("Mojison", ShooterType.Ally, new Vector2(-2f, 2f));
            Humanoid weaselKid = Unit("WeaselKid", ShooterType.Ally, new Vector2(0f, 8f));
            foreach (Humanoid h in new[] { janitor, mojison, weaselKid }) h.gameObject.SetActive(true);
            Set(sequence, "janitor", janitor);
            Set(sequence, "mojison", mojison);
            Set(sequence, "weaselKid", weaselKid);
            Set(sequence, "butler", butler);
            Set(sequence, "ship", ship);
            Set(sequence, "forestEnvironment", forest);
            Set(sequence, "spacemarineDialogueHandler", handler);
            Set(sequence, "mist", new GameObject("Mist"));
            go.SetActive(true);
            // Three frames in, the intro has taken the player's Rifle, cleared the saved id to
            // empty, locked movement, idled the ally's weapon and kept the forest hidden.
            Player.Run(3);

            Humanoid me = SmPlayer.instance.Humanoid;
            Assert.Null(me.EquippedWeapon);
            Assert.Equal(string.Empty, GameData.SpacemarineData.playerWeaponId);
            Assert.True(me.MovementLocked);
            Assert.True(butler.weaponIdle);
            Assert.False(forest.activeSelf);

            // Without positions of its own the memory speaks on the top panels.
            Assert.True(Player.RunUntil(() => Shown(speakers[3]) == "I remember this ship.", 900), string.Join("\n", Player.Errors));
            Assert.True(ship.activeSelf);
            Assert.False(forest.activeSelf);
            // After the memory line, the forest replaces the ship and control comes back. Two of
            // the extra units are also hidden.
            Assert.True(Player.RunUntil(() => forest.activeSelf, 600), string.Join("\n", Player.Errors));
            Assert.False(ship.activeSelf);
            Assert.False(me.MovementLocked);
            Assert.False(butler.weaponIdle);
            Assert.False(janitor.gameObject.activeSelf);
            Assert.False(mojison.gameObject.activeSelf);
            NoErrors();
        }

        [Fact]
        public void ShowdownHoldsFireUntilConfirmThenSoundsTheAlarmOnceTheGuardsAreDown()
        {
            GameOptions.options = new SaveLoad.OptionsSaveData();
            InGameOptions.Paused = false;
            EventManager.Initialize(true);
            BuildScene("flashback_spacemarine_4");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            Humanoid butler = SquadWithButler();
            // The squad stands below the line past which the guards would open fire first.
            SquadManager.instance.transform.position = new Vector3(0f, -100f, 0f);
            SpacemarineDialogueHandler handler = RadioHandler("Butler", out FlashbackDialogue[] speakers);
            DialogueEvent e = new DialogueEvent();
            e.id = "FlashbackScene4Showdown";
            e.mainLines.Add(new DialogueEvent.Line("Butler", "Nobody move. Nobody breathe. Lower your weapons, all of you, and step away from the consoles."));
            EventManager.dialogueEvents.Add(e);
            SquadmemberUI hud = Hud();
            hud.gameObject.SetActive(true);
            GameObject env = new GameObject("Level4Environment");
            env.SetActive(false);
            Level4Environment environment = env.AddComponent<Level4Environment>();
            // Both camera colours are red, so the light reads red whichever one is in use.
            Animation alarm = env.AddComponent<Animation>();
            Light light = env.AddComponent<Light>();
            Set(environment, "cameraLight", light);
            Set(environment, "camColor1", Color.red);
            Set(environment, "camColor2", Color.red);
            Set(environment, "alarms", new System.Collections.Generic.List<Animation> { alarm });
            env.SetActive(true);
            // The guard stands 5 units right of the squad on the same row, beyond its 3-unit
            // detect range.
            MeleeEnemy guard = Guard("Guard", new Vector2(5f, -100f), 3f, true);
            GameObject crosshair = new GameObject("Crosshair");
            crosshair.AddComponent<SpriteRenderer>();
            crosshair.AddComponent<LerpAlpha>();
            crosshair.AddComponent<LerpScale>();
            crosshair.AddComponent<CrosshairUI>();

            GameObject go = new GameObject("Scene4Sequence");
            go.SetActive(false);
            Scene4Sequence sequence = go.AddComponent<Scene4Sequence>();
            sequence.sequences = new System.Collections.Generic.List<SpacemarineSequencer.Sequence>
            {
                new SpacemarineSequencer.Sequence { id = "Showdown", result = SpacemarineSequencer.Result.CustomCoroutine, coroutineId = "IntroShowdown" },
            };
            Set(sequence, "initialEnemies", new System.Collections.Generic.List<EnemyAI> { guard });
            go.SetActive(true);
            Player.Run(3);
            // The HUD is hidden three frames into the showdown.
            Assert.False(hud.gameObject.activeSelf);

            Assert.True(Player.RunUntil(() => handler.interactionOccurring, 300));
            // Seventy more frames, over a second, pass without input before Confirm is pressed.
            Player.Run(70);
            Assert.True(handler.interactionOccurring, "the showdown line holds until the player acts");
            Buttons.Press("Confirm");
            Player.Run(30);
            Assert.False(handler.interactionOccurring);

            Camera cam = Camera.main;
            // For up to 600 frames the mouse follows the guard, and Confirm is pressed on every
            // tenth frame (0, 10, 20 and so on, at most 60 shots). The loop ends early once the
            // guard is dead or destroyed, since a destroyed object compares equal to null.
            for (int i = 0; i < 600 && guard != null && !guard.IsDead; i++)
            {
                Mouse.Position = cam.WorldToScreenPoint(guard.transform.position);
                if (i % 10 == 0) Buttons.Press("Confirm");
                Player.Frame();
            }
            Assert.True(guard == null || guard.IsDead, "the guard went down");
            // With the guard down the sequence completes and the HUD comes back. Two frames later
            // the alarm light colour and the alarm loop are checked.
            Assert.True(Player.RunUntil(() => sequence.SequenceIsCompleted("Showdown"), 300), string.Join("\n", Player.Errors));
            Assert.True(hud.gameObject.activeSelf);
            Player.Run(2);
            Assert.Equal(Color.red, light.color);
            Assert.Equal("spacemarine_alarm", AudioController.Instance.LoopName);
            NoErrors();
        }
    }
}
