/*
 * Drives story scenes 1 to 4, the two side missions and the map's side nodes, one frame at a time,
 * as a player clicking tiles. MakeBattle builds each battle from nothing: the scene, a grid, a
 * cheats panel with one button per cheat type, two speaking friendlies, and enemies with 1 health.
 * The UnitManager and the sequencer are both created inactive and filled in by reflection before
 * activation; a caller's factory adds the sequencer and its scene-specific fields. Tests then act
 * through MoveAndAttack, or through the looping FightUntil and ShootUntil, and wait with RunUntil.
 * RunUntil never fails by itself, so every test asserts the outcome afterwards.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSurvivor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The survivor story scenes 1 to 4, the side missions and the side NPC nodes of the map.</summary>
    public class SurvivorStoryTests : SurvivorTest
    {
        /// <summary>
        /// Keeps the parts MakeBattle builds in one place, so tests can reach the camera, grid,
        /// manager, cheats and units.
        /// </summary>
        private class Battle
        {
            public SurvivorCameraController camera;
            public GridManager grid;
            public UnitManager units;
            public CheatsHandler cheats;
            public SceneSequencer sequencer;
            public Unit survivor;
            public Unit rocky;
            public List<EnemyUnit> enemies = new List<EnemyUnit>();
        }

        /// <summary>A battle scene: the survivor at (0,1) and Rocky at (0,0), both speaking, and 1-health enemies at the given tiles.</summary>
        private static Battle MakeBattle(string scene, string nextScene, int width, int height, System.Func<GameObject, SceneSequencer> sequencer, params Vector2[] enemyAt)
        {
            Player.OpenScene(scene);
            SceneLoader.Initialize();
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            // Clears TurnTracker's static preservedTurns through reflection, so turns saved during
            // an earlier test do not carry into this one.
            typeof(TurnTracker).GetField("preservedTurns", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Battle b = new Battle();
            GameObject managerObj = new GameObject("UnitManager");
            // The manager's object stays inactive until its teams are filled in, so Unity delays
            // its Awake and OnEnable until then.
            managerObj.SetActive(false);
            b.camera = Rig();
            b.grid = Grid(width, height);
            b.cheats = CheatsPanel();
            CheatButtons(b.cheats);
            b.units = managerObj.AddComponent<UnitManager>();
            b.units.friendlyTeamName = "Survivor";
            b.units.enemyTeamName = "Enemy";
            // Friendlies get 10 health. The survivor at (0,1) and Rocky at (0,0) are the tiles
            // that every test's clicks start from.
            b.survivor = MakeUnit<Unit>("Survivor", true, At(0, 1), 3, 1, 1, 10);
            b.rocky = MakeUnit<Unit>("Rocky", true, At(0, 0), 3, 1, 1, 10);
            Speak(b.survivor);
            Speak(b.rocky);
            foreach (Vector2 pos in enemyAt)
            {
                // Enemies get 1 health. Tests that need tougher enemies change it afterwards.
                b.enemies.Add(MakeUnit<EnemyUnit>("raider", false, pos, 0, 1, 1, 1));
            }
            b.units.team = new List<Unit> { b.survivor, b.rocky };
            // The enemy team is a copy of the list, so enemies added to b.enemies later must also
            // be added to enemyTeam by hand.
            b.units.enemyTeam = new List<EnemyUnit>(b.enemies);
            // The manager starts disabled. FightUntil and ShootUntil wait while it is disabled,
            // treating that as the battle not yet being ready.
            b.units.enabled = false;
            Tracker(out UnityEngine.UI.Button reverse, out UnityEngine.UI.Button confirm);
            managerObj.SetActive(true);

            GameObject seqObj = new GameObject("Sequencer");
            seqObj.SetActive(false);
            // The factory runs while the sequencer's object is inactive, so it can add the
            // sequencer plus any scene objects and fields before any of them wake.
            b.sequencer = sequencer(seqObj);
            Set(b.sequencer, "camera", b.camera);
            Set(b.sequencer, "nextSceneId", nextScene);
            // All four shared fields are set before SetActive(true), so the sequencer sees them
            // from its first callback.
            Set(b.sequencer, "immediateStart", true);
            Set(b.sequencer, "speakerIds", new List<string> { "Survivor", "Rocky" });
            seqObj.SetActive(true);
            return b;
        }

        /// <summary>The panel's buttons, one per cheat, on the panel's canvas.</summary>
        private static void CheatButtons(CheatsHandler cheats)
        {
            GameObject canvas = GetField<GameObject>(cheats, "buttonsCanvas");
            // The button canvas is moved under the panel's interface parent so the buttons belong
            // to the panel's UI.
            canvas.transform.SetParent(GetField<GameObject>(cheats, "interfaceParent").transform);
            // Makes one button per CheatType value, named after the enum member, with an Image and
            // a TextMeshPro label child.
            foreach (CheatType type in System.Enum.GetValues(typeof(CheatType)))
            {
                GameObject obj = new GameObject(type.ToString());
                obj.transform.SetParent(canvas.transform);
                obj.AddComponent<UnityEngine.UI.Image>();
                new GameObject("Label").transform.SetParent(obj.transform);
                // The label is created first and then found by name under its button, so its name
                // has to match "Label".
                obj.transform.Find("Label").gameObject.AddComponent<TMPro.TextMeshProUGUI>();
                obj.AddComponent<CheatButton>().cheatType = type;
            }
        }

        /// <summary>A speaking part on the unit itself (the sequencers find the unit from its speaker), named by the unit.</summary>
        private static HumanDialogue Speak(Component unit)
        {
            HumanDialogue speaker = unit.gameObject.AddComponent<HumanDialogue>();
            GameObject face = new GameObject("Face");
            // For a unit, the face goes under its animated object; for a plain object such as
            // CacheMaster, it goes under the object itself.
            Unit asUnit = unit.GetComponent<Unit>();
            face.transform.SetParent(asUnit != null ? asUnit.anim.transform : unit.transform, false);
            face.AddComponent<SpriteRenderer>();
            speaker.face = face.AddComponent<CharacterFace>();
            GameObject mouth = new GameObject("Mouth");
            // The mouth hangs off the root transform, while the face and the speaker both hold the
            // same mouth.
            mouth.transform.SetParent(unit.transform, false);
            speaker.mouth = mouth.AddComponent<CharacterMouth>();
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }

        /// <summary>The player selects the unit, walks it to the tile and attacks the target tile.</summary>
        private static void MoveAndAttack(Vector2 unit, Vector2 to, Vector2 target)
        {
            Click(unit);
            Click(to);
            // The 120 frames after the move click let the walk finish. The 240 frames after the
            // attack let the hit resolve.
            Player.Run(120);
            Click(target);
            Player.Run(240);
        }

        /// <summary>Runs frames until the condition holds or the frames run out.</summary>
        private static void RunUntil(System.Func<bool> done, int frames)
        {
            // The condition is checked before every frame, so a condition already true runs no
            // frames at all. Running out of frames returns quietly, which is why callers assert
            // afterwards.
            for (int i = 0; i < frames && !done(); i++)
            {
                Player.Frame();
            }
        }

        [Fact]
        public void SceneTwoEndsWithPartOneCompleteAndTheMapQueued()
        {
            // Starting from null means the wait below ends only when the scene queues the map.
            FlashbackManager.queuedScene = null;
            GameObject newsRip = null;
            Battle b = MakeBattle("flashback_survivor_2", "flashback_survivor_3", 5, 3, obj =>
            {
                Scene2Sequencer scene = obj.AddComponent<Scene2Sequencer>();
                // The scene needs a FlashbackManager in the scene for its queued-scene hand-off,
                // so the factory creates one.
                new GameObject("FlashbackManager").AddComponent<FlashbackManager>();
                GameObject butler = new GameObject("Butler");
                new GameObject("ButlerArt").transform.SetParent(butler.transform);
                // The butler's art child carries the Animator that the scene drives.
                butler.transform.GetChild(0).gameObject.AddComponent<Animator>();
                // The news rip starts hidden; the test expects the scene to show it by the end.
                newsRip = new GameObject("NewsRip");
                newsRip.SetActive(false);
                Camera back = new GameObject("BackCamera").AddComponent<Camera>();
                back.gameObject.SetActive(false);
                Set(scene, "raiderDoorSpeakerIds", new List<string>());
                // These are passed as transforms rather than units, so the face hangs off the
                // object's own transform.
                Set(scene, "cacheMaster", Speak(new GameObject("CacheMaster").transform));
                Set(scene, "butler", Speak(butler.transform));
                Set(scene, "environmentFadeAnim", new GameObject("EnvironmentFade").AddComponent<Animation>());
                Set(scene, "backCamera", back);
                Set(scene, "newsRip", newsRip);
                return scene;
            }, At(4, 1));
            // The scene's intro runs for 400 frames before the battle is checked as started.
            Player.Run(400);
            Assert.True(b.units.BattleStarted);

            MoveAndAttack(At(0, 1), At(3, 1), At(4, 1));
            RunUntil(() => FlashbackManager.queuedScene != null, 4000);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.True(b.enemies[0].IsDead);
            Assert.True(newsRip.activeSelf);
            Assert.Contains("Part1Complete", GameData.SurvivorData.progressFlags);
            Assert.Equal("flashback_survivor_map", FlashbackManager.queuedScene);
        }

        [Fact]
        public void SideMissionOnePaysTheRaidersScrapThenFiftyAfterTheBattle()
        {
            Unit wizarro = null;
            Battle b = MakeBattle("flashback_survivor_side1", "flashback_survivor_map", 5, 3, obj =>
            {
                SideMission1Sequencer scene = obj.AddComponent<SideMission1Sequencer>();
                // Wizarro is made inside the factory so he exists before the sequencer wakes. He
                // is not in the team list MakeBattle built, so he is added just below.
                wizarro = MakeUnit<Unit>("Wizarro", true, At(1, 2), 1, 1, 1, 5);
                wizarro.gameObject.AddComponent<RecursiveSortingOrder>();
                Set(scene, "wizarro", Speak(wizarro));
                return scene;
            }, At(4, 1));
            b.units.team.Add(wizarro);
            // The speaker list is replaced to add Wizarro, after MakeBattle set it to only the
            // survivor and Rocky.
            Set(b.sequencer, "speakerIds", new List<string> { "Survivor", "Rocky", "Wizarro" });
            ScrapPanelAt();
            GameData.SurvivorData.scrap = 5;
            // The raider drops 3 scrap when it falls.
            Set(b.enemies[0].stats, "minScrapDrop", 3);
            Set(b.enemies[0].stats, "maxScrapDrop", 3);
            b.enemies[0].gameObject.AddComponent<RecursiveSortingOrder>();
            // Chain shot on: the hit on the lone raider shows the chain effect.
            b.cheats.SetCheatActive(CheatType.ChainShot);
            Player.Run(400);
            Assert.True(b.units.BattleStarted);

            MoveAndAttack(At(0, 1), At(3, 1), At(4, 1));
            // With chain shot on, even a lone raider's hit must produce a particle burst of at
            // least 50 particles.
            Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.particleCount >= 50);
            RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_map", 1200);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal(58, GameData.SurvivorData.scrap);
            Assert.Equal("flashback_survivor_map", SceneLoader.CurrentScene);
            Assert.Contains("flashback_survivor_side1", GameData.SurvivorData.progressFlags);
        }

        [Fact]
        public void ChainShotHitsAnEnemyReachedThroughTwoNeighboursOnce()
        {
            // No enemies are passed to MakeBattle here; the four raiders are added below instead.
            Battle b = MakeBattle("flashback_survivor_5", "flashback_survivor_6", 5, 3, obj => obj.AddComponent<SceneSequencer>());
            // The struck raider has two neighbours, and the fourth raider stands beside both of them.
            foreach (Vector2 pos in new[] { At(2, 1), At(3, 1), At(2, 2), At(3, 2) })
            {
                // Each raider has 3 health. Because every one of them ends on 2, each took exactly
                // one hit.
                EnemyUnit raider = MakeUnit<EnemyUnit>("raider", false, pos, 0, 1, 1, 3);
                raider.gameObject.AddComponent<RecursiveSortingOrder>();
                b.enemies.Add(raider);
            }
            // Required because enemyTeam was copied from the empty list in MakeBattle.
            b.units.enemyTeam.AddRange(b.enemies);
            b.cheats.SetCheatActive(CheatType.ChainShot);
            Player.Run(400);
            Assert.True(b.units.BattleStarted);

            // The survivor steps to (1,1) and strikes (2,1), whose neighbours (3,1) and (2,2) both
            // touch (3,2). The chain reaches (3,2) by two routes, yet it must hit it only once.
            MoveAndAttack(At(0, 1), At(1, 1), At(2, 1));

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.All(b.enemies, e => Assert.Equal(2, e.stats.currentHealth));
        }

        private static ScrapPanel ScrapPanelAt()
        {
            GameObject obj = new GameObject("ScrapPanel");
            // The panel stays inactive until its icon, text and SecondaryPosition are assigned, so
            // it wakes with all of them.
            obj.SetActive(false);
            obj.AddComponent<BoxCollider2D>();
            ScrapPanel panel = obj.AddComponent<ScrapPanel>();
            Set(panel, "icon", new GameObject("ScrapIcon").AddComponent<SpriteRenderer>());
            Set(panel, "text", new GameObject("ScrapText").AddComponent<TMPro.TextMeshPro>());
            Set(panel, "panel", obj.AddComponent<SecondaryPosition>());
            obj.SetActive(true);
            return panel;
        }

        [Fact]
        public void SideMissionTwoPansOverTheFieldThenFightsToTheMap()
        {
            Battle b = MakeBattle("flashback_survivor_side2", "flashback_survivor_map", 5, 3, obj => obj.AddComponent<SideMission2Sequencer>(), At(4, 1));
            Player.Run(90);
            // After 90 frames the camera is still panning on the far left of the field and the
            // battle has not begun.
            Assert.True(b.camera.transform.position.x < -2f, b.camera.transform.position.ToString());
            Assert.False(b.units.BattleStarted);
            Player.Run(400);
            Assert.True(b.units.BattleStarted);

            MoveAndAttack(At(0, 1), At(3, 1), At(4, 1));
            RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_map", 1200);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal("flashback_survivor_map", SceneLoader.CurrentScene);
            Assert.Contains("flashback_survivor_side2", GameData.SurvivorData.progressFlags);
        }

        [Fact]
        public void SideNodesOpenTheGateHandOverTheHammerAndLoadThePonyMod()
        {
            MapStart();
            UpgradeData ticket = ScriptableObject.CreateInstance<UpgradeData>();
            ticket.name = "Ticket";
            ticket.type = UpgradeType.Ticket;
            GameData.SurvivorData.AddUpgrade(ticket);
            // Sets the Vallamir quest to stage 1, which Lamia's node moves to stage 2.
            GameData.GetSideQuestState("Vallamir").intVal = 1;
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            // Zoom and camera movement are turned off during dialogue, so the camera holds still
            // and click positions keep mapping to the same world points.
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;

            MapNode hub = Node("Hub", 1, new Vector2(0f, 0f), "");
            LoueyMapNode louey = Node<LoueyMapNode>("Louey", 2, new Vector2(2f, 0f), "");
            // PastGate is not linked to any node here; the test expects it to become reachable
            // only once Louey has opened the gate.
            MapNode pastGate = Node("PastGate", 3, new Vector2(4f, 0f), "");
            LamiaMapNode lamia = Node<LamiaMapNode>("Lamia", 4, new Vector2(-2f, 0f), "");
            PonyModNode pony = Node<PonyModNode>("Pony", 5, new Vector2(0f, 2f), "");
            // Each side node is linked to the hub both ways, so the walker can go hub to side and
            // back.
            foreach (MapNode side in new MapNode[] { louey, lamia, pony })
            {
                hub.connectedNodes.Add(side);
                side.connectedNodes.Add(hub);
            }
            GameObject fence = new GameObject("Fence");
            GameObject hammer = new GameObject("Hammer");
            Set(louey, "loueySpeaker", Speak(new GameObject("Louey").transform));
            Set(louey, "fence", fence);
            Set(louey, "pastGateNode", pastGate);
            Set(lamia, "lamiaSpeaker", Speak(new GameObject("Lamia").transform));
            Set(lamia, "hammer", hammer);

            GameObject seqObj = new GameObject("MapSequences");
            seqObj.SetActive(false);
            MapSequences sequences = seqObj.AddComponent<MapSequences>();
            AutoScrollText modWindow = new GameObject("ModWindow").AddComponent<AutoScrollText>();
            modWindow.gameObject.SetActive(false);
            Set(sequences, "modWindow", modWindow);
            // All eight story-node fields of the sequences point at the hub.
            foreach (string field in new[] { "part1StartNode", "part1EndNode", "part2StartNode", "part2EndNode", "aliensNode1", "bossRushStartNode", "bossRushEndNode", "hardcoreStartNode" })
            {
                Set(sequences, field, hub);
            }
            PlayerMapMovement walker = MapScene(hub, hub, louey, pastGate, lamia, pony);
            Set(sequences, "player", walker);
            seqObj.SetActive(true);
            // The map node manager is given these sequences, connecting them to the map's nodes.
            MapNodeManager.instance.mapSequences = sequences;
            Player.Run(60);

            // Louey, with the ticket held, opens the gate; the node past it can then be reached.
            Click(louey.transform.position);
            Player.Run(180);
            Assert.Contains("GateOpen", GameData.SurvivorData.progressFlags);
            Assert.False(fence.activeSelf);
            Click(pastGate.transform.position);
            Player.Run(120);
            Assert.Same(pastGate, walker.CurrentNode);

            // Lamia hands over the hammer: the quest goes to stage 2 and the hammer is gone.
            Click(louey.transform.position);
            Player.Run(120);
            Click(lamia.transform.position);
            Player.Run(240);
            Assert.Same(lamia, walker.CurrentNode);
            Assert.Equal(2, GameData.GetSideQuestState("Vallamir").intVal);
            Assert.False(hammer.activeSelf);

            // The pony node loads the friendly mod once its log has scrolled.
            Click(pony.transform.position);
            // The wait ends once the pony mod flag is set; the mod window must then have closed
            // again.
            RunUntil(() => GameData.SurvivorData.PonyMod, 900);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.True(GameData.SurvivorData.PonyMod);
            Assert.False(modWindow.gameObject.activeSelf);
        }

        [Fact]
        public void SceneOneTutorialLeadsTileByTileToTheSecondScene()
        {
            GameObject glow = null;
            Battle b = MakeBattle("flashback_survivor_1", "flashback_survivor_2", 5, 3, obj =>
            {
                Scene1Sequencer scene = obj.AddComponent<Scene1Sequencer>();
                GameObject mask = new GameObject("FocusMask");
                mask.AddComponent<SpriteRenderer>();
                mask.AddComponent<LerpScale>();
                Set(scene, "focusMask", mask.AddComponent<LinearLerpAlpha>());
                glow = new GameObject("TileGlow");
                glow.SetActive(false);
                Set(scene, "tileGlow", glow);
                Set(scene, "unitPanel", new GameObject("UnitPanel"));
                Set(scene, "endTurnButton", new GameObject("EndTurn"));
                return scene;
            }, At(3, 0));
            // The raider takes two hits and speaks the taunt.
            b.enemies[0].gameObject.name = "Raider";
            // With 2 health, the raider survives Rocky's hit and falls to the survivor's.
            b.enemies[0].stats.currentHealth = 2;
            Speak(b.enemies[0]);
            GridSpace[,] grid = b.grid.grid;
            Set(b.sequencer, "speakerIds", new List<string> { "Survivor", "Rocky", "Raider" });
            Set(b.sequencer, "tutorialSpace1", grid[0, 0]);
            Set(b.sequencer, "tutorialSpace2", grid[2, 0]);
            Set(b.sequencer, "tutorialSpace3", grid[3, 0]);
            Set(b.sequencer, "tutorialSpace4", grid[0, 1]);
            Set(b.sequencer, "tutorialSpace5", grid[3, 1]);
            // These are the attack tiles the tutorial steps through, listed in the order the
            // sequencer is given them.
            Set(b.sequencer, "tutorialAttackSpaces", new List<GridSpace> { grid[2, 1], grid[4, 1], grid[3, 2], grid[1, 1], grid[3, 0] });
            // The tile glow appears once the tutorial has reached its first step.
            RunUntil(() => glow.activeSelf, 900);
            // Only the first tile is open: the survivor can't be picked yet.
            Click(At(0, 1));
            Assert.False(b.survivor.SelectingMoveSpace);

            Click(At(0, 0));
            Assert.True(b.rocky.SelectingMoveSpace);
            // Each step waits until the tutorial re-enables its next tile. The route is Rocky from
            // (0,0) to (2,0) attacking (3,0), then the survivor from (0,1) to (3,1) attacking
            // (3,0).
            RunUntil(() => !grid[2, 0].Disabled, 300);
            Click(At(2, 0));
            RunUntil(() => !grid[3, 0].Disabled, 300);
            Click(At(3, 0));
            // The survivor can only be picked once its collider is back on and its tile (0,1) is
            // open again.
            RunUntil(() => b.survivor.GetComponent<Collider2D>().enabled && grid[0, 1].Disabled == false, 600);
            Click(At(0, 1));
            RunUntil(() => !grid[3, 1].Disabled, 300);
            Click(At(3, 1));
            RunUntil(() => !grid[3, 0].Disabled, 300);
            // A few frames let the attack tile take input before the final click.
            Player.Run(5);
            Click(At(3, 0));
            RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_2", 1800);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.True(b.enemies[0].IsDead);
            Assert.Equal("flashback_survivor_2", SceneLoader.CurrentScene);
            Assert.Contains("flashback_survivor_1", GameData.SurvivorData.progressFlags);
        }

        [Fact]
        public void SceneFourEndsWithTheSurvivorPossessedAndItsFlagSet()
        {
            AutoScrollText modWindow = null;
            Battle b = MakeBattle("flashback_survivor_4", "flashback_survivor_map", 7, 4, obj =>
            {
                Scene4Sequencer scene = obj.AddComponent<Scene4Sequencer>();
                GameObject caller = new GameObject("DroneCaller");
                Set(scene, "droneCaller", caller.AddComponent<Animator>());
                modWindow = new GameObject("ModWindow").AddComponent<AutoScrollText>();
                modWindow.gameObject.SetActive(false);
                Set(scene, "modWindow", modWindow);
                GameObject controller = new GameObject("MindController");
                controller.AddComponent<Animation>();
                new GameObject("Art").transform.SetParent(controller.transform);
                controller.transform.GetChild(0).gameObject.AddComponent<Animator>();
                Set(scene, "mindController", controller);
                return scene;
            }, At(1, 0), At(1, 1), At(2, 0));
            foreach (EnemyUnit rat in b.enemies)
            {
                Speak(rat);
            }
            // The sequencer is given the same list object as b.enemies, so both share one list.
            Set(b.sequencer, "radRats", b.enemies);
            RunUntil(() => b.units.BattleStarted, 1800);
            Assert.True(b.enemies.TrueForAll(rat => rat.stats.HasStatusEffect(StatusEffect.DronePossessed)));
            // The rats walked (2.2, 1.5) into the field before the fight.
            Assert.Same(b.grid.grid[3, 1], b.enemies[0].currentSpace);
            Assert.Same(b.grid.grid[3, 2], b.enemies[1].currentSpace);
            Assert.Same(b.grid.grid[4, 1], b.enemies[2].currentSpace);
            Player.Run(400);

            // Rocky kills the rat at (3,1) and the survivor kills the one at (3,2). After the
            // enemy turn, Rocky moves from (2,1) to (3,1) to strike (4,1).
            MoveAndAttack(At(0, 0), At(2, 1), At(3, 1));
            Player.Run(5);
            MoveAndAttack(At(0, 1), At(2, 2), At(3, 2));
            RunUntil(() => b.units.IsEnemyTurn, 600);
            RunUntil(() => !b.units.IsEnemyTurn, 1200);
            Player.Run(60);
            MoveAndAttack(At(2, 1), At(3, 1), At(4, 1));

            // The survivor's drone lands: the attach clip's keyframe reaches the drone.
            MindControlDrone drone = null;
            // The drone headed for the survivor is found as the one whose private attach callback
            // has been set. The assignment inside the lambda hands that drone out of the wait.
            RunUntil(() => (drone = System.Array.Find(Object.FindObjectsOfType<MindControlDrone>(), d => GetField<System.Action>(d, "onAttachCallback") != null)) != null, 1800);
            Assert.NotNull(drone);
            RunUntil(() => drone.GetComponentInChildren<Animator>().GetBool("attach"), 600);
            // SendMessage calls the drone's OnHitHeadKeyframe handler directly, in the way the
            // animation event would call it.
            drone.SendMessage("OnHitHeadKeyframe");
            Player.Run(5);
            Assert.True(b.survivor.anim.GetComponent<Animator>().GetBool("mindcontrolled"));
            RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_map", 600);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Contains("flashback_survivor_4", GameData.SurvivorData.progressFlags);
            Assert.Equal("flashback_survivor_map", SceneLoader.CurrentScene);
        }

        /// <summary>Each turn every ready friendly walks next to the first enemy left and attacks it, until done.</summary>
        private static void FightUntil(Battle b, System.Func<bool> done, int turns)
        {
            // Each turn allows 20 passes of this loop, so a cap of 2 turns means at most 40
            // passes.
            for (int i = 0; i < turns * 20 && !done(); i++)
            {
                Unit ready = b.units.team.Find(u => u != null && !u.IsDead && !u.CompletedOrders);
                EnemyUnit target = b.units.enemyTeam.Find(e => e != null && !e.IsDead);
                // While nothing can act, it waits 30 frames and checks again.
                if (b.units.IsEnemyTurn || ready == null || target == null || b.units.Paused || !b.units.enabled)
                {
                    Player.Run(30);
                    continue;
                }
                GridSpace from = ready.currentSpace;
                // Next to the target when it is within a walk, else one step (the range cheat reaches it).
                GridSpace to = b.grid.grid[target.currentSpace.x - 1, target.currentSpace.y];
                // If that tile is taken or further than MoveRange in Manhattan distance, the unit
                // steps one tile up instead, or down when the upper tile is off the grid or taken.
                // For example, from (0,1) toward a target at (10,0) with MoveRange 3: the distance
                // to (9,0) is 10, so the unit goes to (0,2).
                if (to.occupyingUnit != null || Mathf.Abs(to.x - from.x) + Mathf.Abs(to.y - from.y) > ready.stats.MoveRange)
                {
                    to = b.grid.grid[from.x, from.y + (from.y + 1 < b.grid.height && b.grid.grid[from.x, from.y + 1].occupyingUnit == null ? 1 : -1)];
                }
                // A unit that already moved and is waiting to attack skips the move and goes
                // straight to the attack click.
                if (!ready.SelectingAttackSpace)
                {
                    Click(from.transform.position);
                    Click(to.transform.position);
                    RunUntil(() => ready.SelectingAttackSpace, 200);
                }
                Player.Run(5);
                // The attack click goes to the target's tile even after a one-step move; that is
                // where the range cheat is needed to reach it.
                Click(target.currentSpace.transform.position);
                Player.Run(240);
            }
        }

        /// <summary>The player pans the camera with the move buttons until the point is in view.</summary>
        private static void PanTo(Battle b, Vector2 world)
        {
            System.Func<bool> inView = () =>
            {
                float x = b.camera.Target.x;
                // A point counts as in view when it lies within 7 world units either side of the
                // camera's target x.
                return world.x < x + 7f && world.x > x - 7f;
            };
            // The direction is chosen once, at the start: if the point is at x 9 and the camera
            // target at x 0, MoveRight is held.
            string button = world.x > b.camera.Target.x ? "MoveRight" : "MoveLeft";
            if (!inView())
            {
                Buttons.Hold(button);
                RunUntil(inView, 300);
                Buttons.Release(button);
            }
            // After the button is released, waits until the camera is within 0.05 of its target so
            // the click lands where expected.
            RunUntil(() => b.camera.WithinRangeOfTarget(0.05f), 300);
        }

        /// <summary>The end-turn button, low on the left of the battle camera's view.</summary>
        private static GameObject EndTurnButton(Battle b)
        {
            GameObject obj = new GameObject("EndTurn");
            obj.SetActive(false);
            obj.transform.SetParent(b.camera.transform, false);
            // The button is a child of the camera, so it moves with the view and sits in its lower
            // left corner.
            obj.transform.localPosition = new Vector3(-7f, -4f, 10f);
            obj.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            obj.AddComponent<RecursiveRendererSort>();
            obj.AddComponent<LerpPosition>();
            // The button's private position field is given the SecondaryPosition on the same
            // object.
            Set(obj.AddComponent<EndTurnButton>(), "position", obj.AddComponent<SecondaryPosition>());
            obj.SetActive(true);
            return obj;
        }

        /// <summary>
        /// With the range cheat on, each turn a friendly with an enemy in its row or column shoots it, one
        /// that hasn't walked steps toward the nearest enemy's row, and when none can do either the turn ends.
        /// </summary>
        private static void ShootUntil(Battle b, GameObject endTurn, System.Func<bool> done, int turns)
        {
            for (int i = 0; i < turns * 20 && !done(); i++)
            {
                List<EnemyUnit> left = b.units.enemyTeam.FindAll(e => e != null && !e.IsDead);
                List<Unit> ready = b.units.team.FindAll(u => u != null && !u.IsDead && !u.CompletedOrders);
                if (b.units.IsEnemyTurn || ready.Count == 0 || left.Count == 0 || b.units.Paused || !b.units.enabled)
                {
                    Player.Run(30);
                    continue;
                }
                // Picks the first living enemy that shares a row or a column with the unit.
                System.Func<Unit, EnemyUnit> inLine = u => left.Find(e => e.currentSpace.x == u.currentSpace.x || e.currentSpace.y == u.currentSpace.y);
                // Prefers a unit that has an enemy in line, and otherwise picks a unit still
                // waiting to move.
                Unit unit = ready.Find(u => inLine(u) != null) ?? ready.Find(u => u.WaitingOnMove);
                if (unit == null)
                {
                    Click(endTurn.transform.position);
                    Player.Run(60);
                    continue;
                }
                GridSpace from = unit.currentSpace;
                if (!unit.SelectingGridSpace)
                {
                    // Selects the unit only if it is not already selecting a space, so a unit that
                    // is mid-order isn't clicked twice.
                    Click(from.transform.position);
                }
                EnemyUnit target = inLine(unit);
                if (target == null)
                {
                    // Up or down its column toward the nearest enemy's row, as far as a walk goes.
                    left.Sort((p, q) => Mathf.Abs(p.currentSpace.y - from.y).CompareTo(Mathf.Abs(q.currentSpace.y - from.y)));
                    // The step is capped at MoveRange. For example, from row 1 toward an enemy in
                    // row 4 with MoveRange 2, the target row is 3.
                    int y = from.y + Mathf.Clamp(left[0].currentSpace.y - from.y, -unit.stats.MoveRange, unit.stats.MoveRange);
                    while (b.grid.grid[from.x, y].occupyingUnit != null)
                    {
                        // If the chosen row is taken, it moves one row back toward the unit's own
                        // row, so with the example above a taken row 3 becomes row 2.
                        y -= System.Math.Sign(y - from.y);
                    }
                    Click(b.grid.grid[from.x, y].transform.position);
                    // Waits for the move to resolve into any of the unit's next states, then
                    // starts the loop again to pick the next action.
                    RunUntil(() => unit.SelectingAttackSpace || unit.WaitingOnAttack || unit.CompletedOrders, 200);
                    continue;
                }
                // The field is wider than the view, so the camera is panned to the target before
                // its tile is clicked.
                PanTo(b, target.currentSpace.transform.position);
                Click(target.currentSpace.transform.position);
                Player.Run(240);
            }
        }

        /// <summary>The new-cheat pop-up's button, which tells the panel it was clicked.</summary>
        private static GameObject PopUp(CheatsHandler cheats)
        {
            GameObject popUp = GetField<GameObject>(cheats, "newCheatUI");
            // Hidden until a scene unlocks a cheat, as the scene holds it.
            popUp.SetActive(false);
            // The pop-up is moved under the cheats panel, so the SendMessageUpInteractable's
            // message travels up to the panel.
            popUp.transform.SetParent(cheats.transform, false);
            popUp.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            SendMessageUpInteractable dismiss = popUp.AddComponent<SendMessageUpInteractable>();
            Set(dismiss, "messageSuffix", "NewCheatButton");
            // The pop-up gets an interaction priority of 100 and a message suffix of
            // "NewCheatButton".
            Set(dismiss, "interactionPriority", 100);
            return popUp;
        }

        /// <summary>Waits for the pop-up to show and settle, checks its cheat, then clicks it away.</summary>
        private static void DismissPopUp(GameObject popUp, CheatsHandler cheats, string cheat)
        {
            RunUntil(() => popUp.activeSelf, 1800);
            Player.Run(60);
            // The pop-up's text must name the cheat just unlocked.
            Assert.Equal(cheat, GetField<TMPro.TextMeshPro>(cheats, "newCheatUIText").text);
            Click(popUp.transform.position);
            Player.Run(120);
        }

        [Fact]
        public void SceneThreePlaysBothWavesWithTheUnlockedCheatsToTheMap()
        {
            Battle b = MakeBattle("flashback_survivor_3", "flashback_survivor_map", 11, 6, obj =>
            {
                Scene3Sequencer scene = obj.AddComponent<Scene3Sequencer>();
                GameObject beam = new GameObject("TractorBeam");
                beam.SetActive(false);
                beam.AddComponent<Animator>();
                beam.AddComponent<RecursiveRendererSort>();
                beam.AddComponent<SurvivorBattleSortedObject>();
                Set(scene, "tractorBeam", beam);
                return scene;
            }, At(3, 0), At(3, 2), At(8, 0), At(8, 3));
            Set(b.sequencer, "raider1", b.enemies[0]);
            Set(b.sequencer, "raider2", b.enemies[1]);
            Set(b.sequencer, "crypton1", b.enemies[2]);
            Set(b.sequencer, "crypton2", b.enemies[3]);
            Set(b.sequencer, "startingSpace1", b.grid.grid[2, 2]);
            Set(b.sequencer, "startingSpace2", b.grid.grid[3, 1]);
            // The raiders are renamed to match their speaking parts in the opening.
            b.enemies[0].gameObject.name = "Raider1";
            b.enemies[1].gameObject.name = "Raider2";
            Speak(b.enemies[0]);
            Speak(b.enemies[1]);
            GameObject popUp = PopUp(b.cheats);
            GameObject endTurn = EndTurnButton(b);
            RunUntil(() => b.units.BattleStarted, 1800);
            // The aliens shot both raiders and took their places.
            Assert.True(b.enemies[0].IsDead && b.enemies[1].IsDead);
            // The first crypton now stands on startingSpace1 at (2,2), the tile the sequencer was
            // given.
            Assert.Same(b.grid.grid[2, 2], b.enemies[2].currentSpace);
            DismissPopUp(popUp, b.cheats, "Infinite Damage");
            Assert.True(b.cheats.CheatIsActive(CheatType.InfiniteDamage));
            Player.Run(60);

            // The fight, with infinite damage on, lasts until the sequencer's private wave2Spawned
            // flag turns true, capped at 2 turns.
            FightUntil(b, () => GetField<bool>(b.sequencer, "wave2Spawned"), 2);

            Assert.True(Player.Errors.Count == 0, Errors());
            // The battle goes on: four cryptons beamed onto their tiles.
            Assert.False(b.sequencer.CanEndBattle() && b.units.EnemyTeamDestroyed);
            Assert.Equal(4, b.units.enemyTeam.Count);
            Assert.True(b.units.enemyTeam.TrueForAll(e => e is CryptonEnemy));
            // The second wave has replaced the team: the first crypton is on (10,0) and the fourth
            // is on (9,4).
            Assert.Same(b.units.enemyTeam[0], b.grid.grid[10, 0].occupyingUnit);
            Assert.Same(b.units.enemyTeam[3], b.grid.grid[9, 4].occupyingUnit);
            Assert.Equal("flashback_survivor_3", SceneLoader.CurrentScene);

            // The range cheat unlocks: clicked away, it is switched on and reaches across the field.
            DismissPopUp(popUp, b.cheats, "Infinite Range");
            Assert.True(b.cheats.CheatIsActive(CheatType.InfiniteRange));
            // With the cheat active, the survivor's attack range reads 9999, which is why
            // ShootUntil only needs an enemy in the same row or column.
            Assert.Equal(9999, b.survivor.stats.AttackRange);
            ShootUntil(b, endTurn, () => b.units.EnemyTeamDestroyed, 4);
            RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_map", 3600);

            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Equal("flashback_survivor_map", SceneLoader.CurrentScene);
            Assert.Contains("flashback_survivor_3", GameData.SurvivorData.progressFlags);
        }
    }
}
