/*
 * Drives several late spacemarine-flashback scenes end to end: the giant boss fight, the
 * detention-cell escape, the battle royale, the pixel overworld encounter and the final walk-out.
 * Each test builds a scene through the inherited helpers and wires the scene's components by hand
 * with Set. It then steps simulated frames through Player, holding, pressing and aiming through
 * Buttons and AimAt, and asserts on object state and on the loaded scene. Scene objects are mostly
 * created inactive, filled in, then activated, so their enable-time code sees the wired fields.
 * Each test ends with NoErrors, and most waits report Player.Errors when they time out.
 */
using System.Collections.Generic;
using FlashbackSpacemarine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using SmPlayer = FlashbackSpacemarine.Player;
using Player = UnityEngine.StandIn.Player;
using BattleManager = FlashbackSorceress.BattleManager;
using BattleTextDisplayer = FlashbackSorceress.BattleTextDisplayer;
using TwitchChatDisplayer = FlashbackSorceress.TwitchChatDisplayer;
using UnitPanel = FlashbackSorceress.UnitPanel;
using LevelUpPanel = FlashbackSorceress.LevelUpPanel;
using BattleUI = FlashbackSorceress.BattleUI;

namespace Game.Tests
{
    /// <summary>
    /// BuildScene, Marine, Gun, Giant, Unit, CellLock, Child, Set and NoErrors are not declared
    /// here, so they come from the SpacemarineTest base.
    /// </summary>
    public class SpacemarineLateTests : SpacemarineTest
    {
        /// <summary>
        /// Builds a talking character at a point from a FlashbackDialogue with Face and Mouth
        /// children; RadioHandler repeats the same wiring for its radio speakers.
        /// </summary>
        private static FlashbackDialogue Speaker(string actorId, Vector2 position)
        {
            GameObject go = new GameObject(actorId);
            go.transform.position = position;
            FlashbackDialogue speaker = go.AddComponent<FlashbackDialogue>();
            speaker.face = Child(go.transform, "Face").gameObject.AddComponent<CharacterFace>();
            speaker.mouth = Child(go.transform, "Mouth").gameObject.AddComponent<CharacterMouth>();
            // The face is handed the same CharacterMouth the speaker holds, so both refer to one
            // mouth object.
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }

        [Fact]
        public void GiantBossCrushesTheFrozenMarineArmsPushBackUnderFireAndItDiesToShots()
        {
            BuildScene("flashback_spacemarine_artifactroom");
            // The marine stands 4 units below the boss, which Giant places at the origin.
            SmPlayer marine = Marine(Gun(10000, 20), new Vector2(0f, -4f));

            // Giant hands back the boss, its head (the part shot later) and its healthbar object.
            var (giant, head, bar) = Giant(Vector2.zero);
            // Awake hides the bar; the gauntlet's third phase shows it as the boss appears.
            bar.SetActive(true);
            Transform arms = giant.transform.Find("Arms");
            GiantArmEnemy[] sides = { arms.Find("LeftArm").GetComponent<GiantArmEnemy>(), arms.Find("RightArm").GetComponent<GiantArmEnemy>() };
            GameObject root = giant.transform.Find("RootEffect").gameObject;
            // The boss is only activated after its Arms and RootEffect children have been looked
            // up.
            giant.gameObject.SetActive(true);
            Player.Run(2);
            Assert.True(bar.activeSelf);
            // GetComponentsInChildren<Transform> includes the bar's own transform, so subtracting
            // 1 counts its descendants: the bar must hold exactly 5.
            Assert.Equal(5, bar.GetComponentsInChildren<Transform>().Length - 1);

            // The hands attack pulls the marine to the arms and holds it there while they close in.
            Assert.True(Player.RunUntil(() => root.activeSelf, 600), string.Join("\n", Player.Errors));
            // Once RootEffect shows, the marine's position has been set to the arms' position.
            Assert.Equal((Vector2)arms.position, (Vector2)marine.transform.position);
            // Holding MoveDown for 30 frames and finding the marine still at the arms shows that
            // it is held in place, not just placed there once.
            Buttons.Hold("MoveDown");
            Player.Run(30);
            Buttons.Release("MoveDown");
            Assert.Equal((Vector2)arms.position, (Vector2)marine.transform.position);
            // The left arm, sides[0], must report ClosingIn within 400 frames before the test
            // shoots it.
            Assert.True(Player.RunUntil(() => sides[0].ClosingIn, 400));
            Player.Run(40);
            Buttons.Hold("Confirm");
            // 30 frames of fire, re-aimed every frame at the left arm's current position.
            for (int i = 0; i < 30; i++)
            {
                AimAt(sides[0].transform.position);
                Player.Frame();
            }
            Buttons.Release("Confirm");
            // The arms are compared as mirror images: with the right arm at local x 2, the left
            // arm must be below -2.5, that is more than half a unit further out than its mirror.
            Assert.True(sides[0].transform.localPosition.x < sides[1].transform.localPosition.x * -1f - 0.5f,
                "the shot arm was pushed back: " + sides[0].transform.localPosition + " / " + sides[1].transform.localPosition);

            // Firing at the head brings down the 1250 hits of its card healthbar.
            Buttons.Hold("Confirm");
            // Fires at the head for at most 600 frames; the loop also stops once the giant
            // reference compares equal to null.
            for (int i = 0; i < 600 && giant != null; i++)
            {
                AimAt(head.transform.position);
                Player.Frame();
            }
            Assert.True(giant == null, string.Join("\n", Player.Errors));
            Buttons.Release("Confirm");
            // After the boss dies, its healthbar is hidden and the marine can move again.
            Assert.False(bar.activeSelf);
            Assert.False(marine.Humanoid.MovementLocked);
            NoErrors();
        }

        [Fact]
        public void GiantBossDyingMidHandsAttackTurnsOffTheArmsDeathColliders()
        {
            BuildScene("flashback_spacemarine_artifactroom");
            Marine(Gun(50, 1), new Vector2(0f, -4f));
            // Only the boss and its bar are used; the head is discarded.
            var (giant, _, bar) = Giant(Vector2.zero);
            bar.SetActive(true);
            GameObject root = giant.transform.Find("RootEffect").gameObject;
            Transform arms = giant.transform.Find("Arms");
            GameObject[] colliders = { arms.Find("LeftArm/DeathCollider").gameObject, arms.Find("RightArm/DeathCollider").gameObject };
            giant.gameObject.SetActive(true);
            Assert.True(Player.RunUntil(() => root.activeSelf, 600), string.Join("\n", Player.Errors));
            // While the hands attack runs, both arms' DeathCollider children are active.
            Assert.True(colliders[0].activeSelf && colliders[1].activeSelf);

            // Forcing the private health field to 1 means the following hit is the last one, so
            // the boss dies mid-attack.
            Set(giant, "health", 1);
            // The hit is dealt directly, without a source object.
            giant.HittableHit(null);
            // One frame lets the death handling run before the colliders are checked.
            Player.Frame();
            Assert.False(colliders[0].activeSelf || colliders[1].activeSelf, "the dying boss's arms can still kill");
            NoErrors();
        }

        /// <summary>
        /// Builds a radio dialogue handler with four transmission panels, each holding a speaker
        /// named actorId together with its face, mouth and portrait.
        /// </summary>
        private static SpacemarineDialogueHandler RadioHandler(string actorId)
        {
            GameObject go = new GameObject("DialogueHandler");
            // The handler stays inactive until its transmissions list is set, so its enable-time
            // code runs with the panels already in place.
            go.SetActive(false);
            SpacemarineDialogueHandler handler = go.AddComponent<SpacemarineDialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            var transmissions = new List<RadioTransmission>();
            // Four identical panels are built, each with its own speaker.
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
                // The portrait's gunflare field is given the portrait's own SpriteRenderer.
                Set(portrait.AddComponent<TransmissionPortrait>(), "gunflare", portrait.AddComponent<SpriteRenderer>());
                transmissions.Add(panel.AddComponent<RadioTransmission>());
            }
            Set(handler, "transmissions", transmissions);
            go.SetActive(true);
            return handler;
        }

        /// <summary>
        /// Registers a one-line dialogue event in the global EventManager list under the given id,
        /// so scene code that asks for that id gets a short line.
        /// </summary>
        private static void RadioLine(string id, string actorId, string text)
        {
            DialogueEvent e = new DialogueEvent();
            e.id = id;
            e.mainLines.Add(new DialogueEvent.Line(actorId, text));
            EventManager.dialogueEvents.Add(e);
        }

        /// <summary>
        /// Holds Confirm while re-aiming at one world point every frame for the given count.
        /// </summary>
        private static void ShootAt(Vector3 world, int frames)
        {
            Buttons.Hold("Confirm");
            for (int i = 0; i < frames; i++)
            {
                AimAt(world);
                Player.Frame();
            }
            Buttons.Release("Confirm");
            // The extra frame after the release lets the game handle the button-up before the
            // caller checks results.
            Player.Frame();
        }

        [Fact]
        public void DetentionCellsShotOpenDropTheFloorAndTheSpecterCatchingTheMarineEndsInTheDarkForest()
        {
            BuildScene("flashback_spacemarine_detention");
            CameraController cam = SpacemarineCameraController.instance;
            // Top and bottom camera bounds are placed 50 units above and below the origin.
            Set(cam, "topBoundsMarker", new GameObject("Top") { transform = { position = new Vector3(0f, 50f) } }.transform);
            Set(cam, "bottomBoundsMarker", new GameObject("Bottom") { transform = { position = new Vector3(0f, -50f) } }.transform);
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            SmPlayer marine = Marine(Gun(50, 1), Vector2.zero);
            Humanoid butler = Unit("Butler", ShooterType.Ally, new Vector2(-1f, 0f));
            butler.speakerId = "Butler";
            // The butler is parented under the SquadManager and added to its Allies list by hand,
            // the same way Squad's allies are made.
            butler.transform.SetParent(SquadManager.instance.transform, true);
            butler.gameObject.AddComponent<PolyNavAgent>();
            butler.gameObject.AddComponent<AllyAI>();
            butler.gameObject.SetActive(true);
            SquadManager.instance.Allies.Add(butler.GetComponent<AllyAI>());
            SpacemarineDialogueHandler handler = RadioHandler("Butler");
            // Registers the "FlashbackDetentionCenterRun" line for the Butler speaker.
            RadioLine("FlashbackDetentionCenterRun", "Butler", "Run!");

            // Two cell locks, with ids 31 and 32, sit to either side 2 units up, both within the
            // marine's reach from the origin.
            DoorLock[] locks = { CellLock(31, new Vector2(5f, 2f)), CellLock(32, new Vector2(-5f, 2f)) };
            GameObject floor = new GameObject("Floor");
            GameObject sado = new GameObject("Sado");
            GameObject face = new GameObject("GiantFace");
            // The giant face, the specter and the escape exit start hidden; the sequence is
            // expected to reveal them.
            face.SetActive(false);
            LerpPosition faceLerp = face.AddComponent<LerpPosition>();
            GameObject specterGo = new GameObject("Specter");
            specterGo.SetActive(false);
            // The specter starts 12 units above the marine.
            specterGo.transform.position = new Vector3(0f, 12f);
            SpecterEnemy specter = specterGo.AddComponent<SpecterEnemy>();
            GameObject escape = new GameObject("EscapeExit");
            escape.SetActive(false);

            // The sequencer is wired while inactive and gets an empty sequence list; the detention
            // run is driven by its own fields.
            GameObject go = new GameObject("DetentionCenterSequence");
            go.SetActive(false);
            DetentionCenterSequence sequence = go.AddComponent<DetentionCenterSequence>();
            sequence.sequences = new List<SpacemarineSequencer.Sequence>();
            Set(sequence, "sadoAudio", new GameObject("SadoAudio").AddComponent<AudioSource>());
            Set(sequence, "cellLocks", new List<DoorLock>(locks));
            Set(sequence, "dial", new GameObject("Dial").AddComponent<AutoRotate>());
            Set(sequence, "sado", sado);
            Set(sequence, "giantFace", face);
            Set(sequence, "floor", floor);
            Set(sequence, "specter", specter);
            Set(sequence, "dannyOnlineTrigger", new GameObject("DannyOnline"));
            Set(sequence, "waypointsParent", new GameObject("Waypoints"));
            Set(sequence, "prisonersComplainTrigger", new GameObject("PrisonersComplain"));
            Set(sequence, "escapeExitTrigger", escape);
            go.SetActive(true);
            // 90 frames give the sequence time to start before the locks are shot.
            Player.Run(90);

            foreach (DoorLock doorLock in locks)
            {
                // Each lock gets 15 frames of aimed fire and must report unlocked afterwards.
                ShootAt(doorLock.transform.position, 15);
                Assert.False(doorLock.Locked, doorLock.name + " was shot open");
            }
            // Opening both cells must lead, within 900 frames, to the floor being hidden, Sado
            // hidden and the giant face shown.
            Assert.True(Player.RunUntil(() => !floor.activeSelf, 900), string.Join("\n", Player.Errors));
            Assert.False(sado.activeSelf);
            Assert.True(face.activeSelf);
            // The radio line then plays through the handler, and the specter is active by then.
            Assert.True(Player.RunUntil(() => handler.interactionOccurring, 300), string.Join("\n", Player.Errors));
            Assert.True(specterGo.activeSelf);
            Player.Run(20);
            // After 20 frames, Confirm advances the line; the escape exit must then appear and the
            // butler be gone.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => escape.activeSelf, 300), string.Join("\n", Player.Errors));
            Assert.False(butler.gameObject.activeSelf);

            // Caught in the chase: death does not reload the checkpoint but moves on to the dark forest.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_spacemarine_darkforest", 1200), string.Join("\n", Player.Errors));
            // A marine whose object was destroyed counts as caught, as does one whose Hittable
            // reports dead.
            Assert.True(marine == null || marine.Hittable.IsDead);
            NoErrors();
        }

        [Fact]
        public void BattleRoyaleCountsSurvivorsDownInTheFeedAndTheShrinkingBlueHurtsTheMarine()
        {
            BuildScene("flashback_spacemarine_artifactroom");
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            SmPlayer marine = Marine(Gun(50, 1), new Vector2(0f, -8f));
            RadioHandler("Butler");
            RadioLine("FlashbackBattleRoyale1", "Butler", "Last one standing.");
            RadioLine("FlashbackBattleRoyale2", "Butler", "The blue is closing.");

            // The UI is wired while inactive: alive count, message text, kill feed parent and a
            // template kill row with its own text.
            GameObject ui = new GameObject("BattleRoyaleUI");
            ui.SetActive(false);
            BattleRoyaleUI royaleUi = ui.AddComponent<BattleRoyaleUI>();
            TMPro.TextMeshPro alive = Child(ui.transform, "NumAlive").gameObject.AddComponent<TMPro.TextMeshPro>();
            TMPro.TextMeshPro message = Child(ui.transform, "Message").gameObject.AddComponent<TMPro.TextMeshPro>();
            message.gameObject.AddComponent<Animation>();
            Transform kills = Child(ui.transform, "Kills");
            GameObject row = Child(ui.transform, "KillRow").gameObject;
            row.AddComponent<Animation>();
            Child(row.transform, "Text").gameObject.AddComponent<TMPro.TextMeshPro>();
            Set(royaleUi, "numAliveText", alive);
            Set(royaleUi, "messageText", message);
            Set(royaleUi, "killsParent", kills);
            Set(royaleUi, "killsUI", row);
            ui.SetActive(true);
            // Awake hides the UI; the gauntlet's second phase shows it.
            ui.SetActive(true);

            // The blue zone is a 40×20 trigger. If it travels from startPos (y -30) toward endPos
            // (y 10), its top edge starts at y -20 and covers the marine at y -8 once its center
            // passes y -18.
            GameObject zone = new GameObject("BlueZone");
            zone.SetActive(false);
            BattleRoyaleBlueZone blue = zone.AddComponent<BattleRoyaleBlueZone>();
            BoxCollider2D damage = zone.AddComponent<BoxCollider2D>();
            damage.isTrigger = true;
            damage.size = new Vector2(40f, 20f);
            GameObject arrows = new GameObject("Arrows");
            LerpColor arrowsColor = Child(arrows.transform, "Sprite").gameObject.AddComponent<LerpColor>();
            Set(blue, "damageCollider", damage);
            Set(blue, "startPos", new Vector2(0f, -30f));
            Set(blue, "endPos", new Vector2(0f, 10f));
            Set(blue, "circleCenter", new Vector2(0f, 20f));
            Set(blue, "directionArrows", arrows.transform);
            zone.SetActive(true);

            // The manager is created last, after the UI and the zone it works with already exist.
            GameObject go = new GameObject("BattleRoyaleManager");
            go.SetActive(false);
            go.AddComponent<BattleRoyaleManager>();
            go.SetActive(true);
            Player.Run(3);
            // Three frames after start the counter reads 100.
            Assert.Equal("100", alive.text);

            // The marine's health is recorded to show that the first culls of survivors do not
            // hurt it.
            float health = marine.Hittable.NormalizedHealth;
            Assert.True(Player.RunUntil(() => alive.text == "90", 3600), string.Join("\n", Player.Errors));
            // By the time the count reaches 90 the kill feed holds at least one row, and the first
            // row's text contains "killed".
            Assert.True(kills.childCount > 0, "the kill feed shows rows");
            Assert.Contains("killed", kills.GetChild(0).GetComponentInChildren<TMPro.TextMeshPro>().text);
            Assert.Equal(health, marine.Hittable.NormalizedHealth);
            // Ten seconds after the warning the blue rises over the marine standing at its edge.
            Assert.True(Player.RunUntil(() => message.text == "Shrinking safe area.", 1200), string.Join("\n", Player.Errors));
            // The failure message reports the zone's position, showing how far it has risen.
            Assert.True(Player.RunUntil(() => marine.Hittable.NormalizedHealth < health, 3000), "the blue reached the marine: " + zone.transform.position);
            NoErrors();
        }

        [Fact]
        public void PixelHeroTouchingAnEnemyFightsThroughTheEncounterManagerAndALostBattleReturnsToTheSavedPixelScene()
        {
            BuildScene("flashback_spacemarine_rnd");
            // The scene loader is initialized here because this test leaves and re-enters scenes.
            SceneLoader.Initialize();
            new GameObject("SceneStateManager").AddComponent<SceneStateManager>();
            new GameObject("DialogueHandler").AddComponent<SpacemarineDialogueHandler>();
            new GameObject("SpacemarineRPGManager").AddComponent<SpacemarineRPGManager>();
            new GameObject("EncounterManager").AddComponent<SpacemarineEncounterManager>();
            // The marine stands at (4, 0), to the right of the pixel enemy.
            Marine(Gun(50, 1), new Vector2(4f, 0f));
            // The chapter's save holds the RPG hero (the battle scene's Lazarus unit builds it); it comes in hurt.
            GameData.SpacemarineData.RPGUnitInfo.currentHealth = 1;

            // The pixel hero is built inactive: gravity-free body, half-unit collider, and an
            // animation object with front, back and side views.
            GameObject hero = new GameObject("PixelPlayer");
            hero.SetActive(false);
            hero.AddComponent<Rigidbody2D>().gravityScale = 0f;
            hero.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            hero.AddComponent<SpriteRenderer>();
            GameObject body = Child(hero.transform, "Anim").gameObject;
            FlashbackSorceress.OverworldCharacterAnim anim = body.AddComponent<FlashbackSorceress.OverworldCharacterAnim>();
            foreach (string side in new[] { "frontAnim", "backAnim", "sideAnim" })
            {
                GameObject view = Child(body.transform, side).gameObject;
                view.AddComponent<SpriteRenderer>();
                // Each view's Animator goes into the OverworldCharacterAnim field of the same name
                // as the view object.
                Set(anim, side, view.AddComponent<Animator>());
            }
            FlashbackSorceress.OverworldMovement movement = hero.AddComponent<FlashbackSorceress.OverworldMovement>();
            movement.moveSpeed = 4f;
            Set(movement, "anim", anim);
            SpacemarineOverworldController controller = hero.AddComponent<SpacemarineOverworldController>();
            controller.movementEnabled = true;
            hero.SetActive(true);
            // Awake hides the pixel form; the gate shows it and sends it on in the held direction.
            hero.SetActive(true);

            // The encounter data holds an empty enemy list.
            FlashbackSorceress.EncounterData data = ScriptableObject.CreateInstance<FlashbackSorceress.EncounterData>();
            data.enemyUnits = new List<FlashbackSorceress.EncounterData.EnemySpawn>();
            GameObject bug = new GameObject("PixelBug");
            // The enemy sits 3 units right of the hero's start at the origin, behind a trigger
            // collider; at moveSpeed 4 the hero walks into it in under a second.
            bug.transform.position = new Vector3(3f, 0f, 0f);
            bug.AddComponent<BoxCollider2D>().isTrigger = true;
            bug.AddComponent<FlashbackSorceress.OverworldEnemyEncounter>().encounter = data;
            Player.Run(3);

            Buttons.Hold("MoveRight");
            // With MoveRight held, the controller is told to keep going in the input direction
            // until the battle scene becomes active.
            controller.ContinueInInputDirection();
            Assert.True(Player.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            Buttons.Release("MoveRight");
            // Before the battle, the pixel scene is stored as the overworld to return to, and its
            // scene state is saved.
            Assert.Equal("flashback_spacemarine_rnd", GameData.SorceressData.overworldScene);
            Assert.NotNull(GameData.SpacemarineData.sceneStates.Find(x => x.sceneId == "flashback_spacemarine_rnd"));
            // Battle plays the fight out; the asserts that follow expect it to end in a loss.
            Battle();

            // Lost: the hero is healed and the squad goes back to the pixel scene's start.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_spacemarine_rnd", 3000), string.Join("\n", Player.Errors));
            FlashbackSorceress.UnitInfo rpg = GameData.SpacemarineData.RPGUnitInfo;
            Assert.Equal(rpg.maxHealth, rpg.currentHealth);
            // The first squad member's saved position in the pixel scene is reset to (-1, 0).
            Assert.Equal(new Vector2(-1f, 0f), GameData.SpacemarineData.sceneStates.Find(x => x.sceneId == "flashback_spacemarine_rnd").squadStates[0].pos);
            NoErrors();
        }

        [Fact]
        public void FinalWalkOutLoopsIrvingThenTheDoorReturnsToScene1()
        {
            // BuildScene returns the scene's ScreenEffects, which the final scene is given later.
            ScreenEffects effects = BuildScene("flashback_spacemarine_final");
            // Irving's event requires an Irving actor, supplied by the speaker built at (-3, 0).
            DialogueEvent e = new DialogueEvent();
            e.id = "FlashbackSpacemarineFinal";
            e.conditions.actorIds.Add("Irving");
            e.mainLines.Add(new DialogueEvent.Line("Irving", "Go. Now."));
            EventManager.dialogueEvents.Add(e);
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            FlashbackDialogue irving = Speaker("Irving", new Vector2(-3f, 0f));
            GameObject hints = new GameObject("ControlsHints");
            hints.SetActive(false);
            // The hints manager is wired while inactive so that its enterDoorHint is set before it
            // is enabled.
            Set(hints.AddComponent<ControlsHintManager>(), "enterDoorHint", Child(hints.transform, "EnterDoorHint").gameObject.AddComponent<ControlsHint>());
            hints.SetActive(true);

            GameObject marineGo = new GameObject("Spacemarine");
            marineGo.SetActive(false);
            marineGo.AddComponent<Rigidbody2D>().gravityScale = 0f;
            marineGo.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            Character marine = marineGo.AddComponent<Character>();
            GameObject body = Child(marineGo.transform, "Body").gameObject;
            body.AddComponent<Animator>();
            marine.animationController = body.AddComponent<CharacterAnimationController>();
            // The movement component drives the same animation controller the character holds.
            marine.Movement.animController = marine.animationController;

            GameObject sceneGo = new GameObject("SpacemarineFinalScene");
            sceneGo.SetActive(false);
            SpacemarineFinalScene scene = sceneGo.AddComponent<SpacemarineFinalScene>();
            Set(scene, "irvingDialogue", irving);
            Set(scene, "spacemarine", marine);
            // The sneak markers sit at x 4 and x 1, and the door trigger sits further right at x
            // 8.
            Set(scene, "sneakMarker1", new GameObject("Sneak1") { transform = { position = new Vector3(4f, 0f) } }.transform);
            Set(scene, "sneakMarker2", new GameObject("Sneak2") { transform = { position = new Vector3(1f, 0f) } }.transform);
            Set(scene, "screenEffects", effects);
            Set(scene, "videoSource", sceneGo.AddComponent<AudioSource>());

            GameObject doorGo = new GameObject("FinalDoor");
            doorGo.SetActive(false);
            doorGo.transform.position = new Vector3(8f, 0f);
            doorGo.AddComponent<BoxCollider2D>().isTrigger = true;
            Animation doorAnim = Child(doorGo.transform, "Door").gameObject.AddComponent<Animation>();
            Set(doorGo.AddComponent<SpacemarineFinalDoor>(), "sceneController", scene);

            // The marine, then the scene controller, then the door are activated, so each comes up
            // after the ones it refers to.
            marineGo.SetActive(true);
            sceneGo.SetActive(true);
            doorGo.SetActive(true);
            Player.Run(3);
            // Irving's dialogue is running three frames in.
            Assert.True(handler.interactionOccurring, string.Join("\n", Player.Errors));

            // Walking right: the sneak plays between the markers, then the door frame is reached.
            Buttons.Hold("MoveRight");
            // Passing x 2 puts the marine between the two markers, where the body's Animator
            // should have its "sneaking" flag on.
            Assert.True(Player.RunUntil(() => marineGo.transform.position.x > 2f, 600));
            Player.Frame();
            Assert.True(body.GetComponent<Animator>().GetBool("sneaking"));
            // At x 8 the marine stands in the door trigger, where EnterDoor takes it through.
            Assert.True(Player.RunUntil(() => marineGo.transform.position.x > 8f, 600));
            Buttons.Release("MoveRight");
            Player.Run(2);
            Buttons.Press("EnterDoor");
            Player.Run(2);
            // Entering the door hides the marine at once; the scene then changes to scene1 with
            // the returning-from-flashback flag set.
            Assert.False(marineGo.activeSelf);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "scene1", 900), string.Join("\n", Player.Errors));
            Assert.True(FlashbackManager.returningFromFlashback);
            NoErrors();
        }
    }
}
