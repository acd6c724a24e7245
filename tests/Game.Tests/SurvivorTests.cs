/*
 * Integration tests for the survivor scenes, each driving a small hand-built scene frame by frame
 * and checking the game state it ends in. A test opens a scene, creates GameObjects and wires
 * their fields by name through Set, feeds input with Click, Hover and Buttons, and advances time
 * with Player.Run or Player.Frame. Every test also asserts that Player.Errors stayed empty. Most
 * battle tests start from MakeBattle, a 5x3 grid with one survivor and one raider, and add parts
 * with the builders below. Objects are mostly created inactive, wired, then activated, so
 * components wake with their fields already filled. The save file and the preserved turns are
 * static and outlive a test, so MakeBattle resets them before building.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSurvivor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each [Fact] builds its own scene through Player.OpenScene, so tests share no GameObjects;
    /// only static game state such as GameData.SurvivorData and the save file carries over between
    /// them.
    /// </summary>
    public class SurvivorTests : SurvivorTest
    {
        /// <summary>
        /// References to the parts of one MakeBattle scene, so a test can drive the battle and
        /// inspect it afterwards without searching the hierarchy.
        /// </summary>
        private class Battle
        {
            public SurvivorCameraController camera;
            public GridManager grid;
            public UnitManager units;
            public CheatsHandler cheats;
            public SceneSequencer sequencer;
            /// <summary>
            /// The single friendly unit, and the only entry of units.team when built. After a
            /// rewind the rewind tests read the unit back from units.team[0] rather than from this
            /// field.
            /// </summary>
            public Unit survivor;
            /// <summary>
            /// The single raider, and the only entry of units.enemyTeam. The rewind and skull tests
            /// read it back from units.enemyTeam[0] after a rewind.
            /// </summary>
            public EnemyUnit enemy;
        }

        /// <summary>A 5x3 battle: the survivor at (0,1), one enemy at (4,1), run by a SceneSequencer.</summary>
        private static Battle MakeBattle(string scene, string nextScene, int enemyHealth = 1, int survivorHealth = 3, int enemyX = 4, int enemyMove = 1, System.Func<GameObject, SceneSequencer> sequencer = null)
        {
            // The scene is opened before any object is created, and SceneLoader is initialized
            // after it. The tests later compare SceneLoader.CurrentScene with nextScene to see
            // whether the battle moved on.
            Player.OpenScene(scene);
            SceneLoader.Initialize();
            // A fresh save: the save is static and outlives a test (a bought upgrade would change the units).
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            // Nor do turns kept for a next scene (the map battle keeps them for the reverse battle).
            typeof(TurnTracker).GetField("preservedTurns", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // The private static field is reached by reflection, and passing null as the instance
            // is what a static field needs. Setting it to null drops turns that an earlier map
            // battle left behind.
            Battle b = new Battle();
            // Made first so that its cancel check runs before the Cursor's click in a frame.
            GameObject managerObj = new GameObject("UnitManager");
            // Inactive while the team names and lists are filled in. Unity holds back Awake on an
            // inactive object, so the manager wakes only at SetActive(true) below, with both teams
            // in place.
            managerObj.SetActive(false);
            b.camera = Rig();
            // Five columns by three rows, indexed as grid[x, y], so tiles run from x 0 to 4 and y
            // 0 to 2. Both units stand on the middle row, y 1.
            b.grid = Grid(5, 3);
            b.cheats = CheatsPanel();
            b.units = managerObj.AddComponent<UnitManager>();
            b.units.friendlyTeamName = "Survivor";
            b.units.enemyTeamName = "Enemy";
            // The survivor has a move range of 3, the value the cheat test expects back once
            // Infinite Speed is evicted. From (0,1) that reaches (3,1), the tile next to a raider
            // at (4,1).
            b.survivor = MakeUnit<Unit>("survivor", true, new Vector2(0f, 1f), 3, 1, 1, survivorHealth);
            // enemyMove 0 pins the raider in place. With enemyX 1 it stands next to the survivor,
            // which the rewind tests use so the raider can kill the 1-health survivor on its first
            // turn.
            b.enemy = MakeUnit<EnemyUnit>("raider", false, new Vector2(enemyX, 1f), enemyMove, 1, 1, enemyHealth);
            b.units.team = new List<Unit> { b.survivor };
            b.units.enemyTeam = new List<EnemyUnit> { b.enemy };
            // The manager component is disabled before its object wakes. The tests only check
            // BattleStarted after frames have run under the sequencer, and the map battle checks
            // that it stays false until its node is clicked.
            b.units.enabled = false;
            // Activated only once both teams are set, so the manager never sees empty team lists
            // when it wakes.
            managerObj.SetActive(true);

            // The sequencer's object stays inactive until its fields are set, for the same reason
            // as the manager above.
            GameObject seqObj = new GameObject("Sequencer");
            seqObj.SetActive(false);
            // A caller's factory adds a scene-specific sequencer (Scene2Sequencer,
            // MapBattleSequencer or Scene8Sequencer in these tests) and sets that subclass's own
            // fields before returning it. Without a factory a plain SceneSequencer is added.
            b.sequencer = sequencer != null ? sequencer(seqObj) : seqObj.AddComponent<SceneSequencer>();
            Set(b.sequencer, "camera", b.camera);
            // The scene that SceneLoader is expected to reach after a victory, e.g.
            // flashback_survivor_3 from flashback_survivor_2.
            Set(b.sequencer, "nextSceneId", nextScene);
            Set(b.sequencer, "immediateStart", true);
            // Woken last, after the camera, the next scene id and immediateStart are set.
            seqObj.SetActive(true);
            return b;
        }

        [Fact]
        public void GridBattleMoveAttackAndVictoryLoadsTheNextScene()
        {
            // With the default enemyHealth of 1, the survivor's single hit is enough to win.
            Battle b = MakeBattle("flashback_survivor_2", "flashback_survivor_3");
            GameObject panelObj = new GameObject("UnitPanel");
            // The unit panel is wired while inactive. Each of the four text fields gets its own
            // TextMeshPro, and the other fields get bare transforms and a sprite renderer.
            panelObj.SetActive(false);
            panelObj.AddComponent<LerpPosition>();
            UnitPanel panel = panelObj.AddComponent<UnitPanel>();
            foreach (string text in new[] { "nameText", "descriptionText", "healthText", "damageText" })
            {
                Set(panel, text, new GameObject(text).AddComponent<TMPro.TextMeshPro>());
            }
            Set(panel, "portraits", new GameObject("Portraits").transform);
            Set(panel, "screenUI", new GameObject("ScreenUI").transform);
            Set(panel, "healthIcon", new GameObject("HealthIcon").AddComponent<SpriteRenderer>());
            panelObj.SetActive(true);
            // 120 frames give the sequencer time to start the battle before any click.
            Player.Run(120);
            Assert.True(b.units.BattleStarted);
            // The Errors() message is only built for the failure report. The same check closes
            // every test, so a logged error fails a test even when its other asserts pass.
            Assert.True(Player.Errors.Count == 0, Errors());

            // Clicking the survivor's own tile selects it and opens its move order.
            Click(At(0, 1));
            Assert.True(b.survivor.SelectingMoveSpace);
            // Three tiles to the right, exactly the survivor's move range of 3.
            Click(At(3, 1));
            Player.Run(120);
            // Assert.Same checks identity: the unit must hold the grid's own tile object, not just
            // a tile at the same coordinates.
            Assert.Same(b.grid.grid[3, 1], b.survivor.currentSpace);
            // Next to the enemy, the attack order opens by itself.
            Assert.True(b.survivor.SelectingAttackSpace);

            // The enemy under the pointer is shown in the unit panel; the click goes to its tile.
            Hover(At(4, 1));
            Assert.Equal("raider", GetField<TMPro.TextMeshPro>(panel, "nameText").text);
            // "1/1" is current health over maximum, taken from enemyHealth 1.
            Assert.Equal("1/1", GetField<TMPro.TextMeshPro>(panel, "healthText").text);
            Click(At(4, 1));
            // 300 frames cover the attack animation and the raider's death.
            Player.Run(300);

            Assert.True(b.enemy.IsDead);
            // A further 600 frames let the victory run through to the scene load.
            Player.Run(600);
            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal("flashback_survivor_3", SceneLoader.CurrentScene);
            // A finished battle records its own scene id (flashback_survivor_2) as a progress
            // flag, not the id of the next scene.
            Assert.Contains("flashback_survivor_2", GameData.SurvivorData.progressFlags);
        }

        [Fact]
        public void HoveringAnEnemyInReachPreviewsALethalHit()
        {
            Battle b = MakeBattle("flashback_survivor_2", "flashback_survivor_3");
            Player.Run(120);
            // Hovering the survivor's tile makes it the unit under examination, which the Confirm
            // press below acts on.
            Hover(At(0, 1));
            Assert.Same(b.survivor, b.units.examineUnit);

            Buttons.Press("Confirm");
            // Two frames let the Confirm press take effect before the raider's tile is hovered.
            Player.Run(2);
            // The raider is four tiles away, which this test treats as within the survivor's
            // reach.
            Hover(At(4, 1));

            UnitHealthBar bar = b.enemy.GetComponentInChildren<UnitHealthBar>();
            // The raider has 1 health and the survivor deals 1 damage, so the hit is lethal. The
            // health bar then shows its lethal icon and hides its top layer.
            Assert.True(GetField<GameObject>(bar, "lethalIcon").activeInHierarchy);
            Assert.False(GetField<Transform>(bar, "topLayer").gameObject.activeSelf);
            Assert.True(Player.Errors.Count == 0, Errors());
        }

        [Fact]
        public void CameraPansWithTheMoveButtonsAndZoomsWithTheWheel()
        {
            Battle b = MakeBattle("flashback_survivor_2", "flashback_survivor_3");
            Player.Run(120);
            float startX = b.camera.transform.position.x;
            Camera camera = b.camera.GetComponent<Camera>();
            // xUnit's precision argument rounds both values to 2 decimal places before comparing
            // them.
            Assert.Equal(5f, camera.orthographicSize, 2);

            // The right-move button is held for 30 frames, then 60 more frames let the pan settle
            // after release.
            Buttons.Hold("MoveRight");
            Player.Run(30);
            Buttons.Release("MoveRight");
            Player.Run(60);
            // A negative wheel step zooms out: the orthographic size goes from 5 to 7, which is
            // checked to 1 decimal place below.
            Mouse.Scroll(-0.5f);
            Player.Run(120);

            // The x position is passed as the failure message, so a short pan shows how far the
            // camera got.
            Assert.True(b.camera.transform.position.x > startX + 3f, b.camera.transform.position.ToString());
            Assert.True(b.camera.UsedMoveControls);
            Assert.Equal(7f, camera.orthographicSize, 1);
            Assert.True(Player.Errors.Count == 0, Errors());
        }

        [Fact]
        public void CameraFollowsTheActingEnemyOnTheEnemyTurn()
        {
            // With 3 health the raider survives the survivor's 1-damage hit and takes its own
            // turn.
            Battle b = MakeBattle("flashback_survivor_2", "flashback_survivor_3", enemyHealth: 3);
            UnityEngine.UI.Button reverse, confirmButton;
            // A TurnTracker is built with its reverse and confirm buttons, though this test
            // presses neither.
            Tracker(out reverse, out confirmButton);
            Player.Run(120);
            Click(At(0, 1));
            Click(At(3, 1));
            Player.Run(120);
            // The player pans the camera well away to the left.
            Buttons.Hold("MoveLeft");
            Player.Run(60);
            Buttons.Release("MoveLeft");
            Player.Run(60);
            // Proof that the camera really left the raider's side before the enemy turn, so the
            // later check can't pass on a camera that never moved.
            Assert.True(b.camera.transform.position.x < -1f, b.camera.transform.position.ToString());

            // Hitting the raider ends the turn; the raider then acts with the camera on it.
            Click(At(4, 1));
            // The smallest distance between the camera's x and 4, the raider's column, seen during
            // any enemy-turn frame. It starts at MaxValue, so it stays huge if no enemy turn is
            // seen.
            float closest = float.MaxValue;
            bool sawEnemyActing = false;
            // The test steps single frames, 600 in all, so it can sample the camera while the
            // raider acts rather than only at the end.
            for (int i = 0; i < 600; i++)
            {
                Player.Frame();
                // The |= keeps the flag true once the raider has been the active enemy in any
                // frame.
                sawEnemyActing |= b.units.activeEnemy == b.enemy;
                if (b.units.IsEnemyTurn)
                {
                    closest = Mathf.Min(closest, Mathf.Abs(b.camera.transform.position.x - 4f));
                }
            }

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.True(sawEnemyActing);
            // The camera must come within 0.25 units of x 4 during the enemy turn, even though it
            // had been panned below x -1.
            Assert.True(closest < 0.25f, closest.ToString());
        }

        [Fact]
        public void CheatPanelKeepsAtMostTwoCheatsAndEvictsTheOldest()
        {
            // Scene 5 is one where the cheat interface shows at start, which the test checks after
            // 180 frames.
            Battle b = MakeBattle("flashback_survivor_5", "flashback_survivor_6");
            GameObject canvas = GetField<GameObject>(b.cheats, "buttonsCanvas");
            // Three buttons in this order: SelectChar1 drives the first, InfiniteSpeed, as the
            // MoveRange check after the first press shows.
            foreach (CheatType type in new[] { CheatType.InfiniteSpeed, CheatType.InfiniteDamage, CheatType.InfiniteRange })
            {
                GameObject obj = new GameObject(type.ToString());
                obj.transform.SetParent(canvas.transform);
                obj.AddComponent<UnityEngine.UI.Image>();
                new GameObject("Label").transform.SetParent(obj.transform);
                // Each button gets a child named Label carrying a TextMeshProUGUI.
                obj.transform.Find("Label").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                obj.AddComponent<CheatButton>().cheatType = type;
            }
            Player.Run(180);
            Assert.True(GetField<GameObject>(b.cheats, "interfaceParent").activeSelf);

            Buttons.Press("SelectChar1");
            Player.Run(2);
            // 9999 stands in for unlimited movement in the unit's stats.
            Assert.Equal(9999, b.survivor.stats.MoveRange);
            Buttons.Press("SelectChar2");
            Player.Run(2);
            Buttons.Press("SelectChar3");
            // Three cheats are turned on in order. The third pushes out the first, leaving Damage
            // and Range active.
            Player.Run(120);

            Assert.False(b.cheats.CheatIsActive(CheatType.InfiniteSpeed));
            Assert.True(b.cheats.CheatIsActive(CheatType.InfiniteDamage));
            Assert.True(b.cheats.CheatIsActive(CheatType.InfiniteRange));
            // With Infinite Speed evicted, the move range returns to the survivor's base of 3.
            Assert.Equal(3, b.survivor.stats.MoveRange);
            Assert.Equal(9999, b.survivor.stats.AttackDamage);
            // The damage cheat raises only the survivor's damage; the raider keeps its 1.
            Assert.Equal(1, b.enemy.stats.AttackDamage);

            // With cheats disabled (hardcore mode) a press does nothing.
            b.cheats.SetCheatsDisabled(true);
            // Pressed after SetCheatsDisabled(true), so Infinite Speed must stay off even though a
            // slot is free.
            Buttons.Press("SelectChar1");
            Player.Run(2);
            Assert.False(b.cheats.CheatIsActive(CheatType.InfiniteSpeed));
            Assert.True(Player.Errors.Count == 0, Errors());
        }

        [Fact]
        public void SceneTwoUnlocksInfiniteMovementAtCombatStart()
        {
            // Scene 2 uses its own sequencer, with empty speaker lists so that no speaker objects
            // are needed.
            Battle b = MakeBattle("flashback_survivor_2", "flashback_survivor_3", sequencer: obj =>
            {
                Scene2Sequencer scene = obj.AddComponent<Scene2Sequencer>();
                Set(scene, "speakerIds", new List<string>());
                Set(scene, "raiderDoorSpeakerIds", new List<string>());
                return scene;
            });
            Tracker(out UnityEngine.UI.Button reverse, out UnityEngine.UI.Button confirmButton);
            GameObject canvas = GetField<GameObject>(b.cheats, "buttonsCanvas");
            // Under interfaceParent, the buttons are active in the hierarchy only while the
            // interface itself is.
            canvas.transform.SetParent(GetField<GameObject>(b.cheats, "interfaceParent").transform);
            foreach (CheatType type in new[] { CheatType.ExcessiveGore, CheatType.InfiniteSpeed, CheatType.MineFoot })
            {
                GameObject obj = new GameObject(type.ToString());
                obj.transform.SetParent(canvas.transform);
                obj.AddComponent<UnityEngine.UI.Image>();
                new GameObject("Label").transform.SetParent(obj.transform);
                obj.transform.Find("Label").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                obj.AddComponent<CheatButton>().cheatType = type;
            }
            // The pop-up's button tells the panel it was clicked.
            GameObject popUp = GetField<GameObject>(b.cheats, "newCheatUI");
            // Moved under the cheats object, keeping its local transform because of the false
            // argument.
            popUp.transform.SetParent(b.cheats.transform, false);
            // A 2x1 collider so a click at the pop-up's position hits it.
            popUp.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            SendMessageUpInteractable dismiss = popUp.AddComponent<SendMessageUpInteractable>();
            Set(dismiss, "messageSuffix", "NewCheatButton");
            // Priority 100 lets this click win over anything else under the pointer.
            Set(dismiss, "interactionPriority", 100);

            // 400 frames take the scene to combat start, where the pop-up appears.
            Player.Run(400);
            Assert.True(popUp.activeSelf);
            // The pop-up names InfiniteSpeed as "Infinite Movement". MineFoot's button stays
            // hidden, and the cheat is not yet on while the pop-up is open.
            Assert.Equal("Infinite Movement", GetField<TMPro.TextMeshPro>(b.cheats, "newCheatUIText").text);
            Assert.False(b.cheats.GetCheatButton(CheatType.MineFoot).gameObject.activeSelf);
            Assert.False(b.cheats.CheatIsActive(CheatType.InfiniteSpeed));

            // Clicking the pop-up closes it and switches the new cheat on.
            Click(popUp.transform.position);
            Player.Run(120);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.False(popUp.activeSelf);
            Assert.True(b.cheats.CheatIsActive(CheatType.InfiniteSpeed));
            // The survivor's move range becomes 9999 once Infinite Movement is on.
            Assert.Equal(9999, b.survivor.stats.MoveRange);
        }

        [Fact]
        public void MapBattleStartsAtTheNodeAndTurnsIntoTheReverseBattle()
        {
            // The castle object serves both as the sequencer's castle and, through its transform,
            // as the castle marker.
            GameObject castle = new GameObject("Castle");
            Battle b = MakeBattle("flashback_survivor_map_battle", "flashback_survivor_map", enemyHealth: 3, sequencer: obj =>
            {
                MapBattleSequencer scene = obj.AddComponent<MapBattleSequencer>();
                // The speaker id "survivor" matches nothing named in this scene; the speaker is
                // the HumanDialogue added to the survivor below.
                Set(scene, "speakerIds", new List<string> { "survivor" });
                // The map node, at world (1,1) with a 0.5x0.5 collider. A click on it reports to
                // the sequencer's object.
                SendMessageUpInteractable node = new GameObject("Node").AddComponent<SendMessageUpInteractable>();
                node.transform.position = new Vector3(1f, 1f, 0f);
                node.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
                node.messageTarget = obj;
                Set(scene, "node", node);
                Set(scene, "castle", castle);
                Set(scene, "castleMarker", castle.transform);
                return scene;
            });
            Tracker(out UnityEngine.UI.Button reverse, out UnityEngine.UI.Button confirmButton);
            // The survivor speaks for itself in this scene: the speaker sits on the unit.
            HumanDialogue rust = b.survivor.gameObject.AddComponent<HumanDialogue>();
            rust.face = new GameObject("Face").AddComponent<CharacterFace>();
            rust.mouth = new GameObject("Mouth").AddComponent<CharacterMouth>();
            rust.face.mouth = rust.mouth;
            Set(b.sequencer, "rust", rust);
            // Both reverse prefabs are the battle's own units, so the reverse battle has objects
            // to copy.
            Set(b.sequencer, "reverseSurvivorPrefab", b.survivor);
            Set(b.sequencer, "reverseRaiderPrefab", b.enemy);
            Player.Run(60);
            // After 60 frames the battle has still not started; it waits for the node to be
            // clicked.
            Assert.False(b.units.BattleStarted);

            // A world position, not a tile: it hits the node's collider at (1,1).
            Click(new Vector2(1f, 1f));
            Player.Run(400);
            Assert.True(b.units.BattleStarted);
            // The survivor is selected at tile (1,1), not at its start (0,1): the map battle
            // starts it on the node's tile.
            Click(At(1, 1));
            Click(At(3, 1));
            Player.Run(120);
            // The raider has 3 health, so this 1-damage hit doesn't win the battle.
            Click(At(4, 1));
            Player.Run(900);

            Assert.True(Player.Errors.Count == 0, Errors());
            // The scene that loads is the reverse battle, not nextScene (flashback_survivor_map)
            // as in a plain victory.
            Assert.Equal("flashback_survivor_reverse_battle", SceneLoader.CurrentScene);
        }

        /// <summary>A speaking part under the unit, named by its actor id.</summary>
        private static HumanDialogue Speaker(Unit unit, string id)
        {
            // The object's name is the actor id. The hardcore test passes the same string,
            // "Survivor", in its speakerIds.
            GameObject obj = new GameObject(id);
            // Parented under the unit without moving it, so the speaker sits at the unit's
            // position.
            obj.transform.SetParent(unit.transform, false);
            HumanDialogue speaker = obj.AddComponent<HumanDialogue>();
            GameObject face = new GameObject("Face");
            face.transform.SetParent(obj.transform);
            speaker.face = face.AddComponent<CharacterFace>();
            GameObject mouth = new GameObject("Mouth");
            mouth.transform.SetParent(obj.transform);
            speaker.mouth = mouth.AddComponent<CharacterMouth>();
            // The face is linked to the same mouth the speaker holds.
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }

        [Fact]
        public void HardcoreSceneRunsItsSequenceToTheNextScene()
        {
            GameObject edges = new GameObject("HardcoreEdges");
            // The hardcore edges start inactive; the sequencer's run is expected to switch them
            // on.
            edges.SetActive(false);
            Battle b = MakeBattle("flashback_survivor_8", "flashback_survivor_9", sequencer: obj =>
            {
                Scene8Sequencer scene = obj.AddComponent<Scene8Sequencer>();
                Set(scene, "speakerIds", new List<string> { "Survivor" });
                Set(scene, "hardcoreModeEdges", edges);
                return scene;
            });
            Tracker(out UnityEngine.UI.Button reverse, out UnityEngine.UI.Button confirmButton);
            Speaker(b.survivor, "Survivor");
            // 400 frames run the scene's opening, which starts hardcore mode and records the
            // HardcoreModeStarted flag.
            Player.Run(400);
            Assert.True(edges.activeSelf);
            Assert.Contains("HardcoreModeStarted", GameData.SurvivorData.progressFlags);

            // With the default 1-health raider, the move to (3,1) and the attack on (4,1) win in
            // one turn.
            Click(At(0, 1));
            Click(At(3, 1));
            Player.Run(120);
            Click(At(4, 1));
            Player.Run(600);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal("flashback_survivor_9", SceneLoader.CurrentScene);
            // As in the plain battle, the finished scene's own id is recorded.
            Assert.Contains("flashback_survivor_8", GameData.SurvivorData.progressFlags);
        }

        [Fact]
        public void ShootingModFiresAtAHoveredCoinAndCollectsIt()
        {
            // A platformer scene rather than a grid battle, so it builds its own ground, camera
            // and cursor instead of using MakeBattle.
            Player.OpenScene("flashback_survivor_swk");
            GameObject ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            // Ground 80 units wide whose top lies at y 0 (centred at -0.5, 1 high).
            ground.AddComponent<BoxCollider2D>().size = new Vector2(80f, 1f);
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.orthographic = true;
            camera.orthographicSize = 5f;
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Cursor cursor = AddCursor();

            GameObject body = new GameObject("Player");
            body.transform.position = new Vector3(-2f, 1f, 0f);
            body.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            // ~0 sets every bit of the mask, so the controller collides with every layer,
            // including the ground's.
            body.AddComponent<Prime31.CharacterController2D>().platformMask = ~0;
            body.AddComponent<Animator>();
            FlashbackPlatformer.PlatformerController player = body.AddComponent<FlashbackPlatformer.PlatformerController>();
            GameObject hand = new GameObject("LeftHand");
            hand.transform.SetParent(body.transform);
            hand.AddComponent<SpriteRenderer>();
            Set(player, "leftHand", hand.AddComponent<CharacterHand>());
            GameObject armObj = new GameObject("Arm");
            armObj.transform.SetParent(body.transform, false);
            SurvivorArmRotationSolver arm = armObj.AddComponent<SurvivorArmRotationSolver>();
            arm.root = body.transform;
            // The arm solver gets 3 joint configurations of 3 joints each.
            for (int i = 0; i < 3; i++)
            {
                SurvivorArmRotationSolver.JointsConfig config = new SurvivorArmRotationSolver.JointsConfig();
                for (int j = 0; j < 3; j++)
                {
                    config.joints.Add(new SurvivorArmRotationSolver.JointInfo { joint = new GameObject("Joint" + j).transform });
                }
                arm.joints.Add(config);
            }
            arm.flare1 = new GameObject("Flare1").AddComponent<SpriteRenderer>();
            arm.flare2 = new GameObject("Flare2").AddComponent<SpriteRenderer>();

            GameObject reticle = new GameObject("Reticle");
            reticle.AddComponent<LerpAlpha>();
            reticle.AddComponent<LerpScale>();
            reticle.AddComponent<SWKModReticle>();

            GameObject coin = new GameObject("Coin");
            coin.transform.position = new Vector3(3f, 3f, 0f);
            coin.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            // The coin is both a platformer Coin and shootable, so a shot collects it.
            coin.AddComponent<FlashbackPlatformer.Coin>();
            coin.AddComponent<CoinShootable>();
            Player.Run(10);

            Hover(new Vector2(3f, 3f));
            // While the pointer is over the coin, the player's jump is locked.
            Assert.True(player.jumpLocked);
            Buttons.Press("Confirm");
            // Three frames are enough for the shot to hit and the coin to be counted.
            Player.Run(3);

            Assert.Equal(1, player.CoinCount);
            // Unity's == reports a destroyed object as null, so this checks that the collected
            // coin was destroyed.
            Assert.True(coin == null);
            Assert.True(arm.flare1.enabled);
            Assert.True(Player.Errors.Count == 0, Errors());
        }

        [Fact]
        public void MapWalksAlongNodesToAnEncounterAndLoadsIt()
        {
            MapStart();
            // Three nodes in a row at x -2, 0 and 2 with ids 1 to 3. Only C names an encounter
            // scene.
            MapNode a = Node("A", 1, new Vector2(-2f, 0f), "");
            MapNode b = Node("B", 2, new Vector2(0f, 0f), "");
            MapNode c = Node("C", 3, new Vector2(2f, 0f), "flashback_survivor_3");
            // The links run both ways, and A and C are not linked to each other, so a walk from A
            // to C must pass B.
            a.connectedNodes.Add(b);
            b.connectedNodes.Add(a);
            b.connectedNodes.Add(c);
            c.connectedNodes.Add(b);

            // a is passed first, then the list of nodes (a, b, c). The walker is at A after the
            // first 60 frames.
            PlayerMapMovement walker = MapScene(a, a, b, c);
            Player.Run(60);
            Assert.Same(a, walker.CurrentNode);

            // World (2,0) is node C's position.
            Click(new Vector2(2f, 0f));
            Player.Run(60);
            Assert.Same(c, walker.CurrentNode);
            Assert.Equal(3, GameData.SurvivorData.overworldNodeId);
            // Walking from x -2 to x 2 leaves the walker facing right. The id 3 and the facing are
            // stored in GameData.SurvivorData.
            Assert.Equal(Facing.Right, GameData.SurvivorData.overworldFacing);
            // 240 more frames let the walker's arrival load C's encounter scene.
            Player.Run(240);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal("flashback_survivor_3", SceneLoader.CurrentScene);
        }

        /// <summary>A shop slot or panel button: a SendMessageUpInteractable reporting to the panel, with the named parts.</summary>
        private static SendMessageUpInteractable PanelButton(string name, Vector2 pos, GameObject panel, params string[] parts)
        {
            // Parented under the panel, so the button shows and hides with it.
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(panel.transform);
            obj.transform.position = pos;
            // A 1x1 collider centred on pos, so a click at pos hits this button.
            obj.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            obj.AddComponent<SpriteRenderer>();
            obj.AddComponent<MaterialSwapper>();
            obj.AddComponent<RecursiveRendererSort>();
            SendMessageUpInteractable button = obj.AddComponent<SendMessageUpInteractable>();
            button.messageTarget = panel;
            // Hover on and hover off are both reported to the panel, along with clicks.
            button.sendHoverOnMessage = true;
            button.sendHoverOffMessage = true;
            foreach (string part in parts)
            {
                GameObject child = new GameObject(part);
                child.transform.SetParent(obj.transform, false);
                // Parts named "ScrapText" or "text" get a TextMeshPro; any other part gets a
                // SpriteRenderer.
                if (part == "ScrapText" || part == "text")
                {
                    child.AddComponent<TMPro.TextMeshPro>();
                }
                else
                {
                    child.AddComponent<SpriteRenderer>();
                }
            }
            return button;
        }

        [Fact]
        public void MapShopSellsAnUpgradeForScrap()
        {
            MapStart();
            // 5 scrap against an upgrade costing 3 leaves 2 after the purchase.
            GameData.SurvivorData.scrap = 5;
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            MapNode a = Node("A", 1, new Vector2(-2f, -3f), "");
            // The shop node sits at (0,-3), two units right of A.
            ShopMapNode shopNode = Node<ShopMapNode>("Shop", 2, new Vector2(0f, -3f), "");
            a.connectedNodes.Add(shopNode);
            shopNode.connectedNodes.Add(a);

            UpgradeData armour = ScriptableObject.CreateInstance<UpgradeData>();
            // The asset name ("SurvivorHealth") is set apart from the name shown ("Armour").
            armour.name = "SurvivorHealth";
            armour.displayedName = "Armour";
            armour.description = "More health";
            armour.scrapCost = 3;
            GameObject shopObj = new GameObject("ScrapShop");
            // Inactive while its mechanic, dialogue id, previous node and inventory are wired.
            shopObj.SetActive(false);
            shopObj.AddComponent<Animator>();
            MapScrapShop shop = shopObj.AddComponent<MapScrapShop>();
            GameObject mechanic = new GameObject("Mechanic");
            mechanic.transform.SetParent(shopObj.transform);
            Set(shop, "mechanic", mechanic.AddComponent<FlashbackSorceress.OverworldDialogue>());
            Set(shop, "dialogueId", "survivor_shop");
            Set(shop, "previousNode", a);
            // An empty UpgradeData just so the glasses field is filled; it isn't in the inventory.
            Set(shop, "glassesUpgrade", ScriptableObject.CreateInstance<UpgradeData>());
            Set(shop, "inventory", new List<UpgradeData> { armour });
            shopObj.SetActive(true);
            Set(shopNode, "shop", shop);

            GameObject panelObj = new GameObject("ScrapShopPanel");
            panelObj.SetActive(false);
            panelObj.AddComponent<Animator>();
            ScrapShopPanel panel = panelObj.AddComponent<ScrapShopPanel>();
            // The one shop slot carries a scrap price label, ScrapText, which must show "x3" for
            // the armour.
            SendMessageUpInteractable slot = PanelButton("Slot1", new Vector2(-2f, 2f), panelObj, "icon", "delimiter", "scrap_icon", "ScrapText");
            SendMessageUpInteractable owned = PanelButton("Owned1", new Vector2(-2f, -1f), panelObj, "icon");
            SendMessageUpInteractable buy = PanelButton("Buy", new Vector2(2f, 2f), panelObj, "text");
            Set(panel, "infoScreen", new GameObject("Info"));
            Set(panel, "nameText", new GameObject("Name").AddComponent<TMPro.TextMeshPro>());
            Set(panel, "descriptionText", new GameObject("Description").AddComponent<TMPro.TextMeshPro>());
            Set(panel, "shopInteractables", new List<InteractableObject> { slot });
            Set(panel, "ownedInteractables", new List<InteractableObject> { owned });
            Set(panel, "backButton", PanelButton("Back", new Vector2(2f, -1f), panelObj));
            Set(panel, "buyButton", buy);
            // The scrap counter is wired while inactive, then handed to the shop panel.
            GameObject scrapObj = new GameObject("ScrapPanel");
            scrapObj.SetActive(false);
            ScrapPanel scrap = scrapObj.AddComponent<ScrapPanel>();
            Set(scrap, "icon", new GameObject("ScrapIcon").AddComponent<SpriteRenderer>());
            Set(scrap, "text", new GameObject("ScrapCount").AddComponent<TMPro.TextMeshPro>());
            Set(scrap, "panel", new GameObject("ScrapSlide").AddComponent<SecondaryPosition>());
            scrapObj.SetActive(true);
            Set(panel, "scrapPanel", scrap);
            panelObj.SetActive(true);

            PlayerMapMovement walker = MapScene(a, a, shopNode);
            Player.Run(60);
            // The panel was activated when built, yet is hidden after the first frames until the
            // shop node is reached.
            Assert.False(panelObj.activeSelf);

            // World (0,-3) is the shop node.
            Click(new Vector2(0f, -3f));
            Player.Run(180);
            Assert.Same(shopNode, walker.CurrentNode);
            Assert.True(panelObj.activeSelf);
            Assert.Equal("x3", slot.transform.Find("ScrapText").GetComponent<TMPro.TextMeshPro>().text);

            // Selecting the slot at (-2,2) and then pressing Buy at (2,2) buys the armour: 5 - 3 =
            // 2 scrap.
            Click(new Vector2(-2f, 2f));
            Click(new Vector2(2f, 2f));
            Player.Run(120);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal(2, GameData.SurvivorData.scrap);
            Assert.Contains(armour, GameData.SurvivorData.Upgrades);
            // Once bought, the slot's price label is hidden.
            Assert.False(slot.transform.Find("ScrapText").gameObject.activeSelf);
        }

        /// <summary>
        /// An upgrade choice button: a 2x2 clickable area reporting to target, with sprite parts
        /// "upgrade" and "border" and text parts "name" and "description". It has no parent and
        /// sends no hover messages, unlike PanelButton.
        /// </summary>
        private static SendMessageUpInteractable UpgradeButton(string name, Vector2 pos, GameObject target)
        {
            GameObject obj = new GameObject(name);
            obj.transform.position = pos;
            obj.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            SendMessageUpInteractable button = obj.AddComponent<SendMessageUpInteractable>();
            button.messageTarget = target;
            foreach (string part in new[] { "upgrade", "border" })
            {
                GameObject child = new GameObject(part);
                child.transform.SetParent(obj.transform, false);
                child.AddComponent<SpriteRenderer>();
            }
            foreach (string part in new[] { "name", "description" })
            {
                GameObject child = new GameObject(part);
                child.transform.SetParent(obj.transform, false);
                child.AddComponent<TMPro.TextMeshPro>();
            }
            return button;
        }

        [Fact]
        public void PurgatoryChosenUpgradeIsKeptAndTheBossRushLoads()
        {
            // The purgatory scene has no grid battle, so camera, cursor, dialogue handler and
            // speaker are built by hand.
            Player.OpenScene("flashback_survivor_purgatory");
            SceneLoader.Initialize();
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.orthographic = true;
            camera.transform.position = new Vector3(0f, 0f, -10f);
            // Adds the screen effects to the camera; the scene reads them back below with
            // GetComponent<ScreenEffects>.
            Effects(camera.gameObject);
            Cursor cursor = AddCursor();
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;

            // The speaker's face and mouth are built the same way as in Speaker.
            GameObject rustObj = new GameObject("rust");
            HumanDialogue rust = rustObj.AddComponent<HumanDialogue>();
            GameObject face = new GameObject("Face");
            face.transform.SetParent(rustObj.transform);
            rust.face = face.AddComponent<CharacterFace>();
            GameObject mouth = new GameObject("Mouth");
            mouth.transform.SetParent(rustObj.transform);
            rust.mouth = mouth.AddComponent<CharacterMouth>();
            rust.face.mouth = rust.mouth;

            GameObject sceneObj = new GameObject("Purgatory");
            // Inactive while the two upgrade buttons, their upgrades, the speaker and the
            // transition parts are wired.
            sceneObj.SetActive(false);
            PurgatoryScene scene = sceneObj.AddComponent<PurgatoryScene>();
            UpgradeData speed = ScriptableObject.CreateInstance<UpgradeData>();
            speed.name = "SurvivorMovement";
            UpgradeData damage = ScriptableObject.CreateInstance<UpgradeData>();
            damage.name = "SurvivorDamage";
            Set(scene, "effects", camera.GetComponent<ScreenEffects>());
            // Button 1 at (-3,0) offers SurvivorMovement; button 2 at (3,0) offers SurvivorDamage.
            Set(scene, "upgradeInteractable1", UpgradeButton("Upgrade1", new Vector2(-3f, 0f), sceneObj));
            SendMessageUpInteractable second = UpgradeButton("Upgrade2", new Vector2(3f, 0f), sceneObj);
            Set(scene, "upgradeInteractable2", second);
            Set(scene, "upgrade1", speed);
            Set(scene, "upgrade2", damage);
            Set(scene, "rust", rust);
            Set(scene, "transitionAnim", camera.gameObject.AddComponent<Animation>());
            Set(scene, "modWindow", new GameObject("ModWindow").AddComponent<AutoScrollText>());
            sceneObj.SetActive(true);

            Player.Run(60);
            // This first click on button 2 records nothing yet, as the next line checks.
            Click(new Vector2(3f, 0f));
            Assert.Empty(GameData.SurvivorData.upgradeRefs);
            // Confirm is pressed up to 40 times, 30 frames apart (at most 1200 frames), until
            // button 2 is active in the hierarchy again.
            for (int i = 0; i < 40 && !second.gameObject.activeInHierarchy; i++)
            {
                Buttons.Press("Confirm");
                Player.Run(30);
            }
            // Now the click on button 2 is taken as the choice.
            Click(new Vector2(3f, 0f));
            Player.Run(180);

            Assert.True(Player.Errors.Count == 0, Errors());
            // Only SurvivorDamage is kept, checked by the file names in upgradeRefs, and
            // flashback_survivor_5 is loaded.
            Assert.Equal(new[] { "SurvivorDamage" }, GameData.SurvivorData.upgradeRefs.ConvertAll(r => r.fileName));
            Assert.Equal("flashback_survivor_5", SceneLoader.CurrentScene);
        }

        /// <summary>The survivor attacks the raider once, ends the turn and is killed by it.</summary>
        private static void DieOnTheFirstTurn(Battle b)
        {
            // Meant for the rewind battles: the survivor at (0,1) selects itself and clicks the
            // raider at (1,1). With 1 health, the survivor is killed on the raider's turn within
            // the 600 frames.
            Click(At(0, 1));
            Click(At(1, 1));
            Player.Run(600);
        }

        [Fact]
        public void RewindAfterADeathRestoresTheTurnsUnitsAndScrap()
        {
            // 3 raider health against 1 damage means the hit can't kill. 1 survivor health with
            // the raider pinned next to it means the survivor dies on the first enemy turn.
            Battle b = MakeBattle("flashback_survivor_5", "flashback_survivor_6", enemyHealth: 3, survivorHealth: 1, enemyX: 1, enemyMove: 0);
            UnityEngine.UI.Button reverse, confirmButton;
            TurnTracker tracker = Tracker(out reverse, out confirmButton);
            GameData.SurvivorData.scrap = 7;
            Player.Run(120);
            // The tracker has already stored one past turn, the first turn's start, which a rewind
            // returns to.
            Assert.Single(tracker.PastTurns);

            // The survivor hits the raider once, the turn ends and the raider kills the survivor.
            Click(At(0, 1));
            Click(At(1, 1));
            Player.Run(60);
            // One hit: 3 - 1 = 2.
            Assert.Equal(2, b.enemy.stats.currentHealth);
            // Scrap changed during the turn; the rewind must bring back the 7 held at the turn's
            // start.
            GameData.SurvivorData.scrap = 0;
            Player.Run(600);
            Assert.True(b.survivor.IsDead);
            // The survivor's death puts the tracker into its reversing state.
            Assert.True(tracker.Reversing);

            // The reverse button rewinds, and after 10 frames the confirm button accepts the
            // rewound turn.
            reverse.onClick.Invoke();
            Player.Run(10);
            confirmButton.onClick.Invoke();
            Player.Run(60);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.False(tracker.Reversing);
            // The team is read back from the manager after the rewind rather than through
            // b.survivor.
            Unit survivor = b.units.team[0];
            Assert.False(survivor.IsDead);
            Assert.Same(b.grid.grid[0, 1], survivor.currentSpace);
            // The raider's health is back to its full 3, and scrap is back to 7.
            Assert.Equal(3, b.units.enemyTeam[0].stats.currentHealth);
            Assert.Equal(7, GameData.SurvivorData.scrap);
            Assert.False(b.units.IsEnemyTurn);
        }

        /// <summary>The skull spawner of a rewind scene with the skull prefab it copies.</summary>
        private static void SkullSpawnerAt(Vector3 position)
        {
            // The skull prefab the spawner copies, standing idle out of sight.
            GameObject template = new GameObject("SkullTemplate");
            template.SetActive(false);
            template.transform.position = new Vector3(50f, 50f, 0f);
            // The 0.8x0.8 collider keeps the template clickable once copied.
            template.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            template.AddComponent<LerpPosition>();
            template.AddComponent<RecursiveSortingOrder>();
            GameObject art = new GameObject("Art");
            art.transform.SetParent(template.transform, false);
            art.AddComponent<SpriteRenderer>();
            Animator animator = art.AddComponent<Animator>();
            art.AddComponent<MaterialSwapper>();
            SurvivorAnimationController skullAnim = art.AddComponent<SurvivorAnimationController>();
            // The animation controller reports the end of a skull attack with the message
            // "OnSkullAttackComplete".
            Set(skullAnim, "attackCompleteMessage", "OnSkullAttackComplete");
            SkullUnit skullPrefab = template.AddComponent<SkullUnit>();
            skullPrefab.anim = skullAnim;
            skullPrefab.stats = new UnitStats(true, true, "skull", "skull", 3, 1, 1, 1, 0, 1, new List<StatusEffect>(), 0, 0);
            Set(skullPrefab, "scaler", template.AddComponent<LerpScale>());
            Set(skullPrefab, "animator", animator);
            // The template goes active at (50,50), far from the grid and the spawner.
            template.SetActive(true);
            GameObject spawnerObj = new GameObject("SkullSpawner");
            spawnerObj.SetActive(false);
            spawnerObj.transform.position = position;
            // A 1x1 collider at the given position, so the tests' click at (4,3.5) hits the
            // spawner when it is placed there.
            spawnerObj.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            SkullSpawner spawner = spawnerObj.AddComponent<SkullSpawner>();
            Set(spawner, "skullPrefab", skullPrefab);
            Set(spawner, "glitchedSkull", new GameObject("GlitchedSkull"));
            GameObject rays = new GameObject("Rays");
            rays.AddComponent<AutoRotate>();
            Set(spawner, "lightRays", rays);
            spawnerObj.SetActive(true);
        }

        /// <summary>Dies on the first turn, rewinds and drops the skull on the given tile.</summary>
        private static SkullUnit PlaceSkull(Battle b, UnityEngine.UI.Button reverse, Vector2 tile)
        {
            // The survivor dies and the rewind starts; the 10 frames after reverse match the other
            // rewind tests.
            DieOnTheFirstTurn(b);
            reverse.onClick.Invoke();
            Player.Run(10);
            // (4,3.5) is where the skull tests place the spawner; clicking it picks up a skull.
            Hover(new Vector2(4f, 3.5f));
            Click(new Vector2(4f, 3.5f));
            // The skull trails the cursor; it is dropped once it has caught up.
            Hover(tile, 90);
            // Confirm drops the skull on the hovered tile.
            Buttons.Press("Confirm");
            Player.Run(2);
            // List.Find returns null when no SkullUnit joined, and casting null gives null, so a
            // missing skull shows up as a null in the caller.
            return (SkullUnit)b.units.team.Find(u => u is SkullUnit);
        }

        [Fact]
        public void RewindRestoresTheTurnsMinesGasAndMusicPosition()
        {
            Battle b = MakeBattle("flashback_survivor_5", "flashback_survivor_6", enemyHealth: 3, survivorHealth: 1, enemyX: 1, enemyMove: 0);
            UnityEngine.UI.Button reverse, confirmButton;
            Tracker(out reverse, out confirmButton);
            // One mine at (2,0) and gas at (2,2) are in place before the first turn is recorded.
            b.grid.SetMines(new List<Vector2> { new Vector2(2, 0) });
            b.grid.SpawnPoisonGas(new List<Vector2> { new Vector2(2, 2) }, true);
            Player.Run(120);

            // During the turn a mine is laid and the gas clears; then the survivor dies.
            b.grid.SetMines(new List<Vector2> { new Vector2(2, 0), new Vector2(3, 0) });
            b.grid.ClearPoisonGas(true);
            DieOnTheFirstTurn(b);
            // The music position stored with the first past turn.
            float recorded = TurnTracker.instance.PastTurns[0].loopTimeNormalized;
            // By the survivor's death the music has moved more than 0.2 of the loop away from that
            // position.
            Assert.True(Mathf.Abs(AudioController.Instance.LoopTimeNormalized - recorded) > 0.2f);
            reverse.onClick.Invoke();
            // A single frame after reverse is enough for the music to jump back.
            Player.Frame();
            // The music jumps back to where it was at the turn's start (the placeholder loop is 1 s).
            float restored = AudioController.Instance.LoopTimeNormalized;
            Assert.True(Mathf.Abs(restored - recorded) < 0.05f, recorded + " " + restored);
            // Together with the frame above, this makes the same 10 frames before confirming as
            // the other rewind tests.
            Player.Run(9);
            confirmButton.onClick.Invoke();
            Player.Run(60);

            Assert.True(Player.Errors.Count == 0, Errors());
            // The mine added during the turn at (3,0) is gone and the cleared gas at (2,2) is
            // back.
            Assert.Equal(new List<Vector2> { new Vector2(2, 0) }, b.grid.GetMineLocations());
            Assert.Equal(new List<Vector2> { new Vector2(2, 2) }, b.grid.GetGasLocations());
        }

        [Fact]
        public void SkullPlacedDuringARewindJoinsTheTeamOnTheChosenTile()
        {
            Battle b = MakeBattle("flashback_survivor_5", "flashback_survivor_6", enemyHealth: 3, survivorHealth: 1, enemyX: 1, enemyMove: 0);
            UnityEngine.UI.Button reverse, confirmButton;
            TurnTracker tracker = Tracker(out reverse, out confirmButton);
            // The spawner sits at (4,3.5), the point that the clicks below target.
            SkullSpawnerAt(new Vector3(4f, 3.5f, 0f));
            Player.Run(120);
            DieOnTheFirstTurn(b);
            Assert.True(tracker.Reversing);

            reverse.onClick.Invoke();
            Player.Run(10);
            Hover(new Vector2(4f, 3.5f));
            Click(new Vector2(4f, 3.5f));
            // The skull trails the cursor; it is dropped once it has caught up.
            Hover(At(2, 1), 90);
            Buttons.Press("Confirm");
            Player.Run(2);
            SkullUnit skull = (SkullUnit)b.units.team.Find(u => u is SkullUnit);
            // The placed skull counts as a unit, stands on the grid's own (2,1) tile and is listed
            // in the team.
            Assert.True(skull.IsUnit);
            Assert.Same(b.grid.grid[2, 1], skull.currentSpace);
            Assert.Contains(skull, b.units.team);
            Assert.True(Player.Errors.Count == 0, Errors());
        }

        [Fact]
        public void SkullAttackKillsTheTargetOutrightAndIsSpent()
        {
            Battle b = MakeBattle("flashback_survivor_5", "flashback_survivor_6", enemyHealth: 3, survivorHealth: 1, enemyX: 1, enemyMove: 0);
            UnityEngine.UI.Button reverse, confirmButton;
            TurnTracker tracker = Tracker(out reverse, out confirmButton);
            SkullSpawnerAt(new Vector3(4f, 3.5f, 0f));
            Player.Run(120);
            // The skull goes on (2,1), next to the raider at (1,1).
            SkullUnit skull = PlaceSkull(b, reverse, At(2, 1));
            confirmButton.onClick.Invoke();
            Player.Run(120);
            // Read after the rewind is confirmed, from the manager's list.
            Unit raider = b.units.enemyTeam[0];

            Click(At(2, 1));
            // The skull is selected at (2,1) and then attacks the raider's tile at (1,1).
            Click(At(1, 1));
            Player.Run(120);

            Assert.True(Player.Errors.Count == 0, Errors());
            // A 1-damage hit on a 3-health raider: only the skull's outright kill removes it.
            Assert.Empty(b.units.enemyTeam);
            // The raider's tile is freed along with its removal from the enemy team.
            Assert.Null(b.grid.grid[1, 1].occupyingUnit);
            Assert.False(raider.enabled);
            // The skull dies with it (Die leaves health alone, so IsDead stays false) and is spent.
            Assert.False(skull.enabled);
            Assert.DoesNotContain(skull, b.units.team);
            // The tracker reports the skull as used, so it counts as spent.
            Assert.True(tracker.SkullAlreadyUsed(true), "skull not marked used");
        }

    }
}
