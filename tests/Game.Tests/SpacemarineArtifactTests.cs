/*
 * Plays two scripted flashback scenes from start to finish by building their objects in code,
 * holding virtual buttons and advancing frames until a condition holds. Most objects are created
 * inactive, have their private fields filled through Set, and are activated last, so the
 * components start with their references already in place. Each scene's sequence component gets an
 * ordered list of custom-coroutine steps, with trigger areas for the steps that wait on the
 * marine's position. The tests then walk, aim and fire, and check weapons, camera effects, saved
 * scene state, flags and the loaded scene along the way. Every frame-bounded wait reports the
 * collected Player.Errors when it fails.
 */
using System.Collections.Generic;
using FlashbackSpacemarine;
using UnityEngine;
using UnityEngine.StandIn;
using UnityStandardAssets.ImageEffects;
using Xunit;
using SmPlayer = FlashbackSpacemarine.Player;
using Player = UnityEngine.StandIn.Player;
using Sequence = FlashbackSpacemarine.SpacemarineSequencer.Sequence;
using Result = FlashbackSpacemarine.SpacemarineSequencer.Result;
using TriggerType = FlashbackSpacemarine.SpacemarineSequencer.TriggerType;
using ConditionType = FlashbackSpacemarine.SpacemarineSequencer.ConditionType;

namespace Game.Tests
{
    /// <summary>The artifact-room gauntlet and the detention break-out's escape.</summary>
    public class SpacemarineArtifactTests : SpacemarineTest
    {
        /// <summary>
        /// Builds the dialogue handler with no transmissions and with zooming and movement during
        /// dialogue both turned off. The object stays inactive while it is configured because Unity
        /// defers Awake on an inactive GameObject until activation, so the component first runs
        /// with these settings already applied.
        /// </summary>
        private static void RadioHandler()
        {
            GameObject handler = new GameObject("DialogueHandler");
            handler.SetActive(false);
            SpacemarineDialogueHandler radio = handler.AddComponent<SpacemarineDialogueHandler>();
            radio.zoomDuringDialogue = false;
            radio.moveDuringDialogue = false;
            Set(radio, "transmissions", new List<RadioTransmission>());
            handler.SetActive(true);
        }

        /// <summary>
        /// Each step runs as a custom coroutine whose coroutineId equals its id, so the step list
        /// and the coroutine names cannot drift apart. The area matters only for steps triggered by
        /// AreaReached; the other steps leave it null.
        /// </summary>
        private static Sequence Step(string id, TriggerType trigger, ConditionType condition, Collider2D area = null)
        {
            return new Sequence { id = id, result = Result.CustomCoroutine, coroutineId = id, trigger = trigger, condition = condition, areaToReach = area };
        }

        /// <summary>
        /// The Animation component is added before the active state is set, so a crate created with
        /// active false still carries its Animation.
        /// </summary>
        private static GameObject Animated(string name, Vector2 position, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<Animation>();
            go.SetActive(active);
            return go;
        }

        private static Transform Marker(string name, Vector2 position)
        {
            // The nested object initializer sets the new object's transform position, and only the
            // Transform is returned, for use as a point or bound.
            return new GameObject(name) { transform = { position = position } }.transform;
        }

        /// <summary>The first boss: it charges, and its weakspot on the Enemy layer takes the shots.</summary>
        private static PokemonBossEnemy Pokemon(Vector2 position)
        {
            // The boss object is configured while inactive and is not activated here. The test
            // later waits for the sequence to switch it on at the start of phase 1.
            GameObject go = new GameObject("PokemonBoss");
            go.SetActive(false);
            go.transform.position = position;
            PokemonBossEnemy boss = go.AddComponent<PokemonBossEnemy>();
            Set(boss, "restTime", 3f);
            // The shots land on the Weakspot child: it sits on the Enemy layer with a 2x2
            // collider, and its hittable has 60 max health. The Fire helper aims at this child by
            // name.
            GameObject spot = Child(go.transform, "Weakspot").gameObject;
            spot.layer = LayerMask.NameToLayer("Enemy");
            spot.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            WeakspotHittable weak = spot.AddComponent<WeakspotHittable>();
            Set(weak, "maxHealth", 60f);
            Set(weak, "hitParticles", spot.AddComponent<ParticleSystem>());
            return boss;
        }

        /// <summary>The battle royale with its UI, a far-off blue zone and its final, passive opponent.</summary>
        private static (BattleRoyaleManager manager, TMPro.TextMeshPro message, EnemyAI final) Royale(Vector2 finalPosition)
        {
            // The kill-feed row is stored as killsUI with an Animation and a Text child. This
            // gives the UI a template row and a parent (Kills) to place rows under.
            GameObject ui = new GameObject("BattleRoyaleUI");
            ui.SetActive(false);
            BattleRoyaleUI royaleUi = ui.AddComponent<BattleRoyaleUI>();
            TMPro.TextMeshPro message = Child(ui.transform, "Message").gameObject.AddComponent<TMPro.TextMeshPro>();
            message.gameObject.AddComponent<Animation>();
            GameObject row = Child(ui.transform, "KillRow").gameObject;
            row.AddComponent<Animation>();
            Child(row.transform, "Text").gameObject.AddComponent<TMPro.TextMeshPro>();
            Set(royaleUi, "numAliveText", Child(ui.transform, "NumAlive").gameObject.AddComponent<TMPro.TextMeshPro>());
            Set(royaleUi, "messageText", message);
            Set(royaleUi, "killsParent", Child(ui.transform, "Kills"));
            Set(royaleUi, "killsUI", row);
            ui.SetActive(true);

            // The blue zone travels from (0,-200) to (0,-150), well outside the ±60 battle-royale
            // bounds set later. This keeps its 40x20 damage trigger far from the fight during the
            // test.
            GameObject zone = new GameObject("BlueZone");
            zone.SetActive(false);
            BattleRoyaleBlueZone blue = zone.AddComponent<BattleRoyaleBlueZone>();
            BoxCollider2D damage = zone.AddComponent<BoxCollider2D>();
            damage.isTrigger = true;
            damage.size = new Vector2(40f, 20f);
            GameObject arrows = new GameObject("Arrows");
            Child(arrows.transform, "Sprite").gameObject.AddComponent<LerpColor>();
            Set(blue, "damageCollider", damage);
            Set(blue, "startPos", new Vector2(0f, -200f));
            Set(blue, "endPos", new Vector2(0f, -150f));
            Set(blue, "circleCenter", new Vector2(0f, 20f));
            Set(blue, "directionArrows", arrows.transform);
            zone.SetActive(true);

            // The manager object is never activated here. Phase 2 starts when the sequence turns
            // it on, and the test waits for activeSelf on it.
            GameObject go = new GameObject("BattleRoyaleManager");
            go.SetActive(false);
            BattleRoyaleManager manager = go.AddComponent<BattleRoyaleManager>();
            Humanoid unit = Unit("Opponent", ShooterType.Enemy, finalPosition);
            // Passing true keeps the opponent's world position at finalPosition when it is
            // parented under the still-inactive manager. The opponent therefore appears where
            // requested once the manager activates.
            unit.transform.SetParent(go.transform, true);
            unit.gameObject.layer = LayerMask.NameToLayer("Enemy");
            unit.gameObject.AddComponent<PolyNavAgent>();
            unit.gameObject.AddComponent<EnemyHittable>();
            MeleeEnemy final = unit.gameObject.AddComponent<MeleeEnemy>();
            // A detect range of 0, no line-of-sight alerts and an empty patrol make this opponent
            // passive. It stays near its spawn point, where the pan swings reach it.
            Set(final, "movementDetectRange", 0f);
            Set(final, "alertByLOS", false);
            Set(final, "armsAnim", Child(unit.transform, "Body/torso/arms").gameObject.AddComponent<Animator>());
            Set(final, "patrolPattern", new List<Transform>());
            unit.gameObject.SetActive(true);
            Set(manager, "finalEnemy", final);
            return (manager, message, final);
        }

        private static Weapon Held(Weapon weapon)
        {
            // Each prepared weapon is returned inactive. The test later checks that the sequence
            // hands the marine exactly this instance for its phase.
            weapon.gameObject.SetActive(false);
            return weapon;
        }

        private static void Walk(string button, System.Func<bool> until, int frames)
        {
            // The button stays held for the whole wait. The frame budget caps the walk, and
            // running out of frames fails the assertion.
            Buttons.Hold(button);
            Assert.True(Player.RunUntil(until, frames), string.Join("\n", Player.Errors));
            Buttons.Release(button);
        }

        private static void Fire(Transform target, System.Func<bool> until, int frames)
        {
            Buttons.Hold("Confirm");
            // The aim is refreshed every frame because the target moves. The condition is tested
            // before each frame, so firing stops as soon as it holds.
            for (int i = 0; i < frames && !until(); i++)
            {
                AimAt(target.position);
                Player.Frame();
            }
            Buttons.Release("Confirm");
            // This check runs again after the loop, so reaching the frame cap without the
            // condition holding fails the test.
            Assert.True(until(), string.Join("\n", Player.Errors));
        }

        [Fact]
        public void ArtifactRoomGauntletPlaysItsThreeBossPhasesAndTheArtifactPickupLoadsTheFinalScene()
        {
            // The artifact room needs both camera image effects. The test reads the
            // vignette/aberration component's chromaticAberration as the measure of how strong the
            // artifact's effect is.
            BuildScene("flashback_spacemarine_artifactroom");
            GameObject cam = Camera.main.gameObject;
            VignetteAndChromaticAberration aberration = cam.AddComponent<VignetteAndChromaticAberration>();
            cam.AddComponent<BloomOptimized>();
            GameObject uiCam = new GameObject("UICamera");
            uiCam.AddComponent<Camera>();
            uiCam.AddComponent<Animation>();
            SpacemarineCameraController.instance.UICamera = uiCam.GetComponent<Camera>();
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            RadioHandler();
            SceneLoader.Initialize();
            SmPlayer marine = Marine(Gun(50, 1), new Vector2(0f, -14f));
            foreach (string env in new[] { "Environment_Room", "Environment_BattleRoyale" })
            {
                // Each environment root gets an empty "Set" child, which gives the sequence the
                // objects it can toggle between the room and the battle royale.
                Child(new GameObject(env).transform, "Set");
            }

            Vector2 center = new Vector2(0f, 0f);
            GameObject artifact = Animated("Artifact", center);
            Child(artifact.transform, "Glow").gameObject.AddComponent<JitterPosition>();
            BoxCollider2D artifactArea = new GameObject("ArtifactArea") { transform = { position = new Vector3(0f, -3f) } }.AddComponent<BoxCollider2D>();
            artifactArea.size = new Vector2(6f, 2f);
            GameObject pickup = new GameObject("ArtifactInteractable");
            pickup.transform.position = center;
            pickup.AddComponent<BoxCollider2D>().enabled = false;
            ArtifactInteractable artifactInteractable = pickup.AddComponent<ArtifactInteractable>();
            Sprite holdingHand = new Sprite();
            Set(artifactInteractable, "holdingArtifactHand", holdingHand);
            GameObject exitVolume = new GameObject("ExitVolume") { transform = { position = new Vector3(0f, -12f) } };
            BoxCollider2D exitArea = exitVolume.AddComponent<BoxCollider2D>();
            exitArea.size = new Vector2(10f, 2f);
            // The exit volume is centred at (0,-12) and is 10 by 2. It stays inactive until the
            // pickup is taken, so EndScene cannot trigger early.
            exitVolume.SetActive(false);

            GameObject spiderGo = new GameObject("SpiderSado");
            SpiderSadoEnemy spider = spiderGo.AddComponent<SpiderSadoEnemy>();
            Set(spider, "animator", spiderGo.AddComponent<Animator>());
            Set(spider, "cratePoint", Marker("CratePoint", center + Vector2.up * 2f));
            Set(spider, "exitPoint", Marker("SpiderExit", new Vector2(10f, 5f)));

            var phases = new List<ArtifactRoomSequence.Phase>();
            // The phase ids build the dialogue keys. For example, "Pan" gives startDialogue
            // "FlashbackPanStart" and phaseDialogue "FlashbackPan". Each phase's crate starts
            // inactive at the center with an animated "artifact" child.
            foreach (string id in new[] { "Pokeball", "Pan", "Mushroom" })
            {
                GameObject crate = Animated(id + "Crate", center, false);
                Child(crate.transform, "artifact").gameObject.AddComponent<Animation>();
                phases.Add(new ArtifactRoomSequence.Phase { id = id, crate = crate, startDialogue = "Flashback" + id + "Start", phaseDialogue = "Flashback" + id });
            }
            // Phase one gets exactly one misc-artifact entry paired with one misc-crate dialogue
            // key, so both lists have a count of one.
            phases[0].miscArtifacts.Add(null);
            phases[0].miscCrateDialogue.Add("FlashbackMiscCrate");
            GameObject miscCrate = Animated("MiscCrate", center, false);
            GameObject mushroom = new GameObject("Mushroom");

            PokemonBossEnemy pokemon = Pokemon(center + Vector2.up * 4f);
            // The passive final opponent stands at (1.2,-2.25), close to the center, within reach
            // of pan swings aimed from the middle.
            var royale = Royale(center + new Vector2(1.2f, -2.25f));
            var (giant, head, _) = Giant(center);
            Weapon shotgun = Held(Gun(10000, 20));
            Weapon fryingPan = Gun<FryingPanWeapon>(1, 1);
            fryingPan.gameObject.AddComponent<Animator>();
            Held(fryingPan);
            Weapon smg = Held(Gun(10000, 20));

            GameObject go = new GameObject("ArtifactRoomSequence");
            go.SetActive(false);
            ArtifactRoomSequence sequence = go.AddComponent<ArtifactRoomSequence>();
            // The steps chain in list order. StartDialogue runs at once, and ArtifactReached waits
            // for it and for the artifact area. Each phase and battle then waits on the step
            // before it, PostBattle follows, and EndScene needs both PostBattle's completion and
            // the exit area.
            sequence.sequences = new List<Sequence>
            {
                Step("StartDialogue", TriggerType.OnStart, ConditionType.None),
                Step("ArtifactReached", TriggerType.AreaReached, ConditionType.PreviousEventCompleted, artifactArea),
                Step("Phase1", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("Phase1Battle", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("Phase2", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("Phase2Battle", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("Phase3", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("Phase3Battle", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("PostBattle", TriggerType.OnStart, ConditionType.PreviousEventCompleted),
                Step("EndScene", TriggerType.AreaReached, ConditionType.PreviousEventCompleted, exitArea),
            };
            Set(sequence, "phases", phases);
            InputControlledAudio music = new GameObject("ArtifactMusic").AddComponent<InputControlledAudio>();
            Set(music, "mixer", new UnityEngine.Audio.AudioMixer());
            Set(sequence, "audioMixing", music);
            Set(sequence, "centerPoint", Marker("Center", center));
            Set(sequence, "artifact", artifact.transform);
            Set(sequence, "artifactInteractable", artifactInteractable);
            Set(sequence, "artifactParticles", new GameObject("ArtifactParticles"));
            Set(sequence, "spiderSado", spider);
            Set(sequence, "mushroomArtifact", mushroom);
            Set(sequence, "miscCrate", miscCrate);
            Set(sequence, "miscArtifact", new GameObject("MiscArtifact").AddComponent<SpriteRenderer>());
            Set(sequence, "exitBlocker", new GameObject("ExitBlocker"));
            Set(sequence, "exitVolume", exitVolume);
            GameObject finalSpiders = new GameObject("FinalSpiders");
            finalSpiders.SetActive(false);
            Set(sequence, "finalSpiderAnimation", finalSpiders);
            // The room bounds are ±30 and the battle-royale bounds (the BR fields) are ±60 on each
            // axis.
            Set(sequence, "bottomLeftBound", Marker("BL", new Vector2(-30f, -30f)));
            Set(sequence, "topRightBound", Marker("TR", new Vector2(30f, 30f)));
            Set(sequence, "bottomLeftBoundBR", Marker("BLBR", new Vector2(-60f, -60f)));
            Set(sequence, "topRightBoundBR", Marker("TRBR", new Vector2(60f, 60f)));
            Set(sequence, "shotgun", shotgun);
            Set(sequence, "fryingPan", fryingPan);
            Set(sequence, "SMG", smg);
            Set(sequence, "pokemonBoss", pokemon);
            Set(sequence, "battleRoyale", royale.manager);
            Set(sequence, "giantSadoBoss", giant);
            go.SetActive(true);
            // Sixty frames let StartDialogue begin and the sequence take the starting gun before
            // the baseline aberration is read.
            Player.Run(60);
            Assert.Null(marine.Humanoid.EquippedWeapon);
            float farAberration = aberration.chromaticAberration;

            // Walking up to the artifact: the hex effect grows, then the crate phases begin.
            Walk("EnterDoor", () => marine.transform.position.y > -6f, 900);
            // The aberration must rise by more than 10 between the start and y = -6 to show the
            // effect scales with nearness to the artifact.
            Assert.True(aberration.chromaticAberration > farAberration + 10f, "aberration grew near the artifact: " + farAberration + " -> " + aberration.chromaticAberration);
            Walk("EnterDoor", () => sequence.GetCurrentlyPlayingSequences().Exists(s => s.id == "ArtifactReached"), 900);
            // The wait checks for null first because a destroyed boss compares equal to null in
            // Unity. Calling activeSelf on it would throw.
            Assert.True(Player.RunUntil(() => pokemon != null && pokemon.gameObject.activeSelf, 1800), string.Join("\n", Player.Errors));
            Assert.Same(shotgun, marine.Humanoid.EquippedWeapon);

            // Phase 1: the shotgun brings the charging boss down.
            Fire(pokemon.transform.Find("Weakspot"), () => pokemon == null, 900);
            NoErrors();

            // Phase 2: the frying pan in the battle royale; the last opponent falls to a swing.
            Assert.True(Player.RunUntil(() => royale.manager.gameObject.activeSelf, 1800), string.Join("\n", Player.Errors));
            Assert.Same(fryingPan, marine.Humanoid.EquippedWeapon);
            // "2 Left." means only the marine and the passive final opponent remain. The
            // 30000-frame budget allows for the other contestants being eliminated first.
            Assert.True(Player.RunUntil(() => royale.message.text == "2 Left.", 30000), string.Join("\n", Player.Errors));
            Buttons.Hold("Confirm");
            // The final opponent is re-aimed at every frame because it can still move. The loop
            // ends once it is destroyed or after 300 frames.
            for (int i = 0; i < 300 && royale.final != null; i++)
            {
                AimAt(royale.final.transform.position);
                Player.Frame();
            }
            Buttons.Release("Confirm");
            Assert.True(royale.final == null, "the pan felled the last opponent");
            Assert.True(Player.RunUntil(() => !royale.manager.gameObject.activeSelf, 600), string.Join("\n", Player.Errors));
            NoErrors();

            // Phase 3: the giant, under SMG fire.
            Assert.True(Player.RunUntil(() => giant != null && giant.gameObject.activeSelf, 1800), string.Join("\n", Player.Errors));
            Assert.Same(smg, marine.Humanoid.EquippedWeapon);
            // During the giant phase the aberration is expected to equal exactly 15.
            Assert.Equal(15f, aberration.chromaticAberration);
            Fire(head.transform, () => giant == null, 1200);

            // The artifact comes back on its crate; clicking it takes it, and the way out opens.
            Assert.True(Player.RunUntil(() => pickup.GetComponent<BoxCollider2D>().enabled, 600), string.Join("\n", Player.Errors));
            NoErrors();
            // Each phase saved the checkpoint: the third one's save holds the battle royale as done.
            Assert.Contains("Phase2Battle", GameData.SpacemarineData.sceneStates.Find(x => x.sceneId == "flashback_spacemarine_artifactroom").completedSequences);
            Assert.Null(marine.Humanoid.EquippedWeapon);
            // Sixty frames of aiming let the cursor settle over the pickup before the test checks
            // that it hovers the interactable.
            for (int i = 0; i < 60; i++)
            {
                AimAt(pickup.transform.position);
                Player.Frame();
            }
            Assert.True(Cursor.instance.CurrentInteractable == artifactInteractable, "hovering: " + Cursor.instance.CurrentInteractable + " at " + Cursor.instance.transform.position);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !pickup.activeSelf, 60), string.Join("\n", Player.Errors));
            Assert.Same(holdingHand, marine.transform.Find("Body/torso/right_arm/bicep/fore/hand/hand_sprite").GetComponent<SpriteRenderer>().sprite);
            Assert.True(Player.RunUntil(() => exitVolume.activeSelf, 300));
            // Moving down from the artifact reaches the exit volume at y = -12, which starts
            // EndScene and loads the final scene.
            Walk("MoveDown", () => sequence.GetCurrentlyPlayingSequences().Exists(s => s.id == "EndScene"), 900);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_spacemarine_final", 1200), string.Join("\n", Player.Errors));
            NoErrors();
        }

        [Fact]
        public void DetentionEscapeOutrunningTheSpecterFlagsTheEscapeAndLoadsTheArtifactRoom()
        {
            // The detention scene loads the artifact room once the exit is reached. SceneLoader is
            // initialised so that load can be observed through CurrentScene.
            BuildScene("flashback_spacemarine_detention");
            SceneLoader.Initialize();
            CameraController cam = SpacemarineCameraController.instance;
            // Camera bounds at y = ±50 leave room for the specter, which starts at y = 30.
            Set(cam, "topBoundsMarker", Marker("Top", new Vector2(0f, 50f)));
            Set(cam, "bottomBoundsMarker", Marker("Bottom", new Vector2(0f, -50f)));
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            RadioHandler();
            Marine(Gun(50, 1), Vector2.zero);
            Humanoid butler = Unit("Butler", ShooterType.Ally, new Vector2(-1f, 0f));
            butler.speakerId = "Butler";
            // The butler is parented to the squad manager and added to its Allies list, so the
            // squad tracks it as an ally.
            butler.transform.SetParent(SquadManager.instance.transform, true);
            butler.gameObject.AddComponent<PolyNavAgent>();
            butler.gameObject.AddComponent<AllyAI>();
            butler.gameObject.SetActive(true);
            SquadManager.instance.Allies.Add(butler.GetComponent<AllyAI>());

            DoorLock cell = CellLock(31, new Vector2(5f, 2f));
            GameObject face = new GameObject("GiantFace");
            face.SetActive(false);
            face.AddComponent<LerpPosition>();
            GameObject specter = new GameObject("Specter");
            specter.SetActive(false);
            specter.transform.position = new Vector3(0f, 30f);
            specter.AddComponent<SpecterEnemy>();
            // The escape exit is a 2 by 6 box centred at (-12,0), to the marine's left. It is
            // inactive until the chase starts.
            GameObject escape = new GameObject("EscapeExit") { transform = { position = new Vector3(-12f, 0f) } };
            BoxCollider2D exitArea = escape.AddComponent<BoxCollider2D>();
            exitArea.size = new Vector2(2f, 6f);
            escape.SetActive(false);

            GameObject go = new GameObject("DetentionCenterSequence");
            go.SetActive(false);
            DetentionCenterSequence sequence = go.AddComponent<DetentionCenterSequence>();
            // The only step is EscapeExit with no condition. It fires as soon as the marine enters
            // the exit area, once that area is active.
            sequence.sequences = new List<Sequence> { Step("EscapeExit", TriggerType.AreaReached, ConditionType.None, exitArea) };
            Set(sequence, "sadoAudio", new GameObject("SadoAudio").AddComponent<AudioSource>());
            Set(sequence, "cellLocks", new List<DoorLock> { cell });
            Set(sequence, "dial", new GameObject("Dial").AddComponent<AutoRotate>());
            Set(sequence, "sado", new GameObject("Sado"));
            Set(sequence, "giantFace", face);
            Set(sequence, "floor", new GameObject("Floor"));
            Set(sequence, "specter", specter.GetComponent<SpecterEnemy>());
            Set(sequence, "dannyOnlineTrigger", new GameObject("DannyOnline"));
            Set(sequence, "waypointsParent", new GameObject("Waypoints"));
            Set(sequence, "prisonersComplainTrigger", new GameObject("PrisonersComplain"));
            Set(sequence, "escapeExitTrigger", escape);
            go.SetActive(true);
            Player.Run(90);

            // The cell shot open starts the chase; the way out opens as the specter comes.
            Fire(cell.transform, () => !cell.Locked, 30);
            Assert.True(Player.RunUntil(() => escape.activeSelf, 1200), string.Join("\n", Player.Errors));
            Assert.True(specter.activeSelf);
            Assert.False(GameData.SpacemarineData.HasFlag("EscapedDetentionCenter"));

            // Running left to the exit ahead of the specter.
            Walk("MoveLeft", () => SceneLoader.CurrentScene == "flashback_spacemarine_artifactroom", 900);
            Assert.True(GameData.SpacemarineData.HasFlag("EscapedDetentionCenter"));
            NoErrors();
        }
    }
}
