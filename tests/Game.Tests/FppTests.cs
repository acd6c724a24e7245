/*
 * Runs xUnit scenarios over the first-person chapter. Each test opens a scene with
 * Player.OpenScene and builds what it needs from the FppTest helpers and the small builders here.
 * It then drives the simulated mouse, buttons, axes and keys, advances with Player.Run or waits
 * with Player.RunUntil under a cap, and finally checks game state and that Player.Errors stayed
 * empty. Builders fill private fields through Set, or by reflection on private lists, before the
 * object is activated. The tests share static state such as Cursor3D.instance,
 * PuzzleScene.instance, CodePanel.instance and GameData.FPPData, so the tests that use saved data
 * first put a new SaveFile in SaveManager.saveFile.
 */
using System.Reflection;
using FlashbackFPP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class FppTests : FppTest
    {
        /// <summary>A 3D interactable that counts hovers and clicks.</summary>
        private class CountingInteractable3D : Interactable3D
        {
            public int enters;
            public int clicks;

            public override void OnCursorEnter()
            {
                enters++;
            }

            public override void OnCursorSelectStart()
            {
                clicks++;
            }
        }

        /// <summary>
        /// Creates a named object at a world position with a default BoxCollider, so it has a
        /// collider to be hovered and clicked, and adds T on top.
        /// </summary>
        private static T Box<T>(string name, Vector3 position) where T : Component
        {
            GameObject box = new GameObject(name);
            box.transform.position = position;
            box.AddComponent<BoxCollider>();
            return box.AddComponent<T>();
        }

        [Fact]
        public void WalkingUpToAnObjectHoversItAndConfirmClicksIt()
        {
            Player.OpenScene("fpp_scene1");
            FirstPersonController player = Rig();
            // At y 0.6 the terminal is level with the rig camera and 16 units straight ahead. The
            // first assert shows that nothing is hovered from there until the player walks.
            CountingInteractable3D target = Box<CountingInteractable3D>("Terminal", new Vector3(0f, 0.6f, 16f));
            Player.Run(3);
            Assert.Null(Cursor3D.instance.CurrentInteractable);

            // Holding Vertical at 1 walks the player forward until the cursor picks the terminal,
            // for at most 600 runs. The axis is zeroed before the click, so the press comes while
            // the player is standing still.
            Axes.Set("Vertical", 1f);
            Assert.True(Player.RunUntil(() => Cursor3D.instance.CurrentInteractable == target, 600));
            Axes.Set("Vertical", 0f);
            Buttons.Press("Confirm");
            Player.Run(2);

            // A z past 5 shows the hover came from walking, and the counts of 1 show a single
            // enter and a single click.
            Assert.True(player.transform.position.z > 5f);
            Assert.Equal(1, target.enters);
            Assert.Equal(1, target.clicks);
            Assert.Empty(Player.Errors);
        }

        /// <summary>A computer before the player whose one puzzle scene holds a PuzzleScene when it loads.</summary>
        private static ComputerScreen Computer(string puzzle)
        {
            // The computer sits 3 units ahead at camera height, so a Confirm press right after the
            // rig settles clicks it without any walking.
            ComputerScreen screen = Box<ComputerScreen>("Computer", new Vector3(0f, 0.6f, 3f));
            ((System.Collections.Generic.List<string>)typeof(ComputerScreen).GetField("puzzlesToLoad", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).Add(puzzle);
            // The private puzzlesToLoad list, reached by reflection above, now holds the one scene
            // name. cameraMoveCurve gets a straight curve from 0 to 1.
            Set(screen, "cameraMoveCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // When a scene with the puzzle's name loads, a PuzzleScene object is created;
            // SolveComputer and the tests wait for it through PuzzleScene.instance.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == puzzle)
                {
                    new GameObject("Puzzle").AddComponent<PuzzleScene>();
                }
            };
            return screen;
        }

        /// <summary>Clicks the computer, solves its puzzle and waits for the walk to come back.</summary>
        private static void SolveComputer(ComputerScreen screen)
        {
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => PuzzleScene.instance != null, 300));
            // SetPuzzleCompleted on the waiting PuzzleScene ends the puzzle. InPuzzle turning
            // false within 600 runs marks the return to walking.
            PuzzleScene.instance.SetPuzzleCompleted();
            Assert.True(Player.RunUntil(() => !screen.InPuzzle, 600));
        }

        [Fact]
        public void ComputerOpensItsPuzzleAndGivesWalkingBackWhenSolved()
        {
            Player.OpenScene("fpp_scene1");
            FirstPersonController player = Rig();
            new GameObject("Director").AddComponent<FPPScene>();
            ComputerScreen screen = Computer("fpp_puzzle1");
            Player.Run(3);

            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => PuzzleScene.instance != null, 300));
            // While the puzzle scene is loaded, both moving and looking are locked.
            Assert.True(player.MoveLocked);
            Assert.True(player.LookLocked);
            Assert.True(SceneManager.GetSceneByName("fpp_puzzle1").isLoaded);

            PuzzleScene.instance.SetPuzzleCompleted();
            Assert.True(Player.RunUntil(() => !screen.InPuzzle, 600));

            // Solving releases both locks and unloads the puzzle scene.
            Assert.False(player.MoveLocked);
            Assert.False(player.LookLocked);
            Assert.False(SceneManager.GetSceneByName("fpp_puzzle1").isLoaded);
            Assert.Empty(Player.Errors);
        }

        /// <summary>A room of two phases, each showing one object.</summary>
        private static FPPRoom Room(out GameObject first, out GameObject second)
        {
            GameObject roomObject = new GameObject("Room");
            roomObject.SetActive(false);
            FPPRoom room = roomObject.AddComponent<FPPRoom>();
            // Both folds get linear curves. The fold-up voice id set here is kept by one test and
            // emptied by another.
            Set(room, "foldUpCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(room, "foldDownCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(room, "onFoldUpVO", "fpp_room_unfolds");
            first = new GameObject("Desk");
            second = new GameObject("Bed");
            // roomPhases is private and reached by reflection. Phase 0 shows only the desk and
            // phase 1 only the bed, which is what the phase index asserts rely on.
            var phases = (System.Collections.Generic.List<FPPRoom.Phase>)typeof(FPPRoom).GetField("roomPhases", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(room);
            phases.Add(new FPPRoom.Phase { id = "desk", activeObjects = { first } });
            phases.Add(new FPPRoom.Phase { id = "bed", activeObjects = { second } });
            // The room wakes only once both phases are in its list.
            roomObject.SetActive(true);
            return room;
        }

        [Fact]
        public void SolvingAComputerMovesTheRoomOnAPhaseThatIsSavedAndRestored()
        {
            Player.OpenScene("fpp_scene1");
            SceneLoader.Initialize();
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            Rig();
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            GameObject desk, bed;
            FPPScene director = new GameObject("Director").AddComponent<FPPScene>();
            Set(director, "room", Room(out desk, out bed));
            ComputerScreen screen = Computer("fpp_puzzle1");
            // After 30 runs the director has reached the room. With the fold-up voice line set,
            // the cursor is off at that point and comes back on within 600 runs.
            Player.Run(30);
            Assert.True(GameData.FPPData.GetCurrentSceneState().reachedRoom);
            Assert.False(Cursor3D.instance.enabled);
            Assert.True(Player.RunUntil(() => Cursor3D.instance.enabled, 600));

            // Solving the computer moves the room to phase 1, which hides the desk and shows the
            // bed.
            SolveComputer(screen);
            Assert.True(Player.RunUntil(() => GameData.FPPData.GetCurrentSceneState().phaseIndex == 1, 300));
            Assert.False(desk.activeSelf);
            Assert.True(bed.activeSelf);

            // The in-memory save is replaced and then loaded back through LoadFromFile, so the
            // phase seen below has to come from that load.
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            SaveLoad.SaveManager.LoadFromFile();
            Player.OpenScene("fpp_scene1");
            Rig();
            director = new GameObject("Director").AddComponent<FPPScene>();
            Set(director, "room", Room(out desk, out bed));
            // The desk is switched on and the bed off, the opposite of phase 1, so the asserts
            // after 3 runs can pass only if the restored phase was applied.
            desk.SetActive(true);
            bed.SetActive(false);
            Player.Run(3);

            Assert.False(desk.activeSelf);
            Assert.True(bed.activeSelf);
            // The error list is joined into the failure message, so a failing run shows what was
            // logged.
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void ARoomFoldingUpWithNoVoiceLineLeavesTheCursorOn()
        {
            Player.OpenScene("fpp_scene1");
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            Rig();
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            GameObject desk, bed;
            FPPRoom room = Room(out desk, out bed);
            // With the fold-up voice id emptied, the cursor is on after 120 runs, unlike the
            // previous test, where it is off right after the room is reached.
            Set(room, "onFoldUpVO", "");
            Set(new GameObject("Director").AddComponent<FPPScene>(), "room", room);
            Player.Run(120);

            Assert.True(GameData.FPPData.GetCurrentSceneState().reachedRoom);
            Assert.True(Cursor3D.instance.enabled);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void EToggleShowsAndHidesTheSubtitlesOfThePlayingCommentary()
        {
            Player.OpenScene("fpp_scene1");
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            // Subtitles start off, so the first E press turns them on.
            GameData.FPPData.subtitlesEnabled = false;
            VoiceLogManager voice = new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            GameObject ui = new GameObject("CommentaryUI");
            // The commentary UI stays inactive until its two panels and its text are set.
            ui.SetActive(false);
            CommentaryUI commentary = ui.AddComponent<CommentaryUI>();
            LerpPosition panel = new GameObject("CommentaryPanel").AddComponent<LerpPosition>();
            LerpPosition subtitles = new GameObject("SubtitlesPanel").AddComponent<LerpPosition>();
            Set(commentary, "commentaryUIPanel", panel);
            Set(commentary, "subtitlesPanel", subtitles);
            TMPro.TextMeshPro text = new GameObject("Subtitle").AddComponent<TMPro.TextMeshPro>();
            Set(commentary, "subtitleText", text);
            ui.SetActive(true);
            // The scene's own voice line, with its subtitle file in the tests' Resources.
            voice.QueueVO("fpp_intro");
            Player.Run(3);
            // While the line plays with subtitles off, the subtitle panel's target y is -6.25. The
            // third argument to Assert.Equal is the number of decimal places compared.
            Assert.True(voice.IsPlaying);
            Assert.Equal(-6.25f, subtitles.intendedPos.y, 3);

            // E turns subtitles on. The flag lands in FPPData, the panel's target rises to -4.66
            // and the text shows the line's subtitle.
            Keys.Press(KeyCode.E);
            Player.Run(2);
            Assert.True(GameData.FPPData.subtitlesEnabled);
            Assert.Equal(-4.66f, subtitles.intendedPos.y, 3);
            Assert.Equal("Welcome to the cabin.", text.text);

            // A second E hides the subtitles again. While a line plays, the commentary panel's
            // target x is -8.265.
            Keys.Press(KeyCode.E);
            Player.Run(2);
            Assert.Equal(-6.25f, subtitles.intendedPos.y, 3);
            Assert.Equal(-8.265f, panel.intendedPos.x, 3);

            // Once the line ends, the commentary panel's target moves out to x -12.
            Assert.True(Player.RunUntil(() => !voice.IsPlaying, 300));
            Player.Run(2);
            Assert.Equal(-12f, panel.intendedPos.x, 3);

            // A voice line with no subtitle file shows none, even with subtitles on.
            Keys.Press(KeyCode.E);
            voice.QueueVO("fpp_outro");
            Player.Run(3);
            // The playing flag and the enabled flag are both checked first, so the -6.25 can only
            // come from the line having no subtitle.
            Assert.True(voice.IsPlaying && GameData.FPPData.subtitlesEnabled);
            Assert.Equal(-6.25f, subtitles.intendedPos.y, 3);
            Assert.Empty(Player.Errors);
        }

        /// <summary>The shotgun on the player's camera, with its crosshair ahead and the HUD.</summary>
        private static FpsController Shotgun(FirstPersonController player)
        {
            Transform camera = player.GetComponentInChildren<Camera>().transform;
            GameObject gun = new GameObject("Shotgun");
            // The gun is built inactive under the camera, with its crosshair 1 unit ahead, so
            // FpsController wakes with its crosshair, animator and impact set. The HUD is a
            // separate root object.
            gun.SetActive(false);
            gun.transform.SetParent(camera, false);
            FpsController shotgun = gun.AddComponent<FpsController>();
            GameObject crosshair = new GameObject("Crosshair");
            crosshair.transform.SetParent(gun.transform, false);
            crosshair.transform.localPosition = new Vector3(0f, 0f, 1f);
            Set(shotgun, "crosshair", crosshair.transform);
            Set(shotgun, "weaponAnim", gun.AddComponent<Animator>());
            Set(shotgun, "impactPrefab", new GameObject("Impact"));
            gun.SetActive(true);
            new GameObject("Hud").AddComponent<FpsHud>();
            return shotgun;
        }

        private static FpsEnemy Enemy(Vector3 position)
        {
            FpsEnemy enemy = Box<FpsEnemy>("Drone", position);
            // The layer is looked up by the name Enemy, so the project's layer settings must
            // define that layer.
            enemy.gameObject.layer = LayerMask.NameToLayer("Enemy");
            enemy.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            return enemy;
        }

        [Fact]
        public void ShotgunBlastKillsTheEnemyInSightsAndAnEmptyClipReloads()
        {
            Player.OpenScene("fpp_scene6");
            FpsController shotgun = Shotgun(Rig());
            // Eight units ahead at camera height puts the drone's centre on the line of sight.
            FpsEnemy enemy = Enemy(new Vector3(0f, 0.6f, 8f));
            Player.Run(2);
            Assert.True(shotgun.EnemyInSights);

            Buttons.Press("Confirm");
            Player.Run(2);
            // Unity's overloaded == reports a destroyed object as null, so this shows one blast
            // killed the drone. Ammo is 5 after one shot and 6 after the reload below, which means
            // a six-shell clip.
            Assert.True(enemy == null);
            Assert.Equal(5, shotgun.Ammo);

            // Five more shots empty the clip, from 5 down to 0. Each shot waits up to 60 runs for
            // CanShoot so that no press lands while the gun cannot fire. With no shells left,
            // CanShoot stays false until the reload brings Ammo back to 6.
            for (int shot = 0; shot < 5; shot++)
            {
                Assert.True(Player.RunUntil(() => shotgun.CanShoot, 60));
                Buttons.Press("Confirm");
                Player.Run(1);
            }
            Assert.False(shotgun.CanShoot);
            Assert.True(Player.RunUntil(() => shotgun.Ammo == 6, 60));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void EnemyHitsWearHealthThatRegeneratesAndTheLastOneReloadsTheScene()
        {
            Player.OpenScene("fpp_scene6");
            SceneLoader.Initialize();
            FpsController shotgun = Shotgun(Rig());
            // Three units ahead the drone attacks, and 70 runs wear health below 1.
            FpsEnemy enemy = Enemy(new Vector3(0f, 0.6f, 3f));
            Player.Run(70);
            Assert.True(shotgun.Health < 1f);
            // With the drone gone, 240 idle runs must raise health above the hurt value, which
            // shows regeneration.
            Object.Destroy(enemy.gameObject);
            float hurt = shotgun.Health;
            Player.Run(240);
            Assert.True(shotgun.Health > hurt);

            enemy = Enemy(new Vector3(0f, 0.6f, 3f));
            // A new drone attacking every 0.02 drains health quickly. The final hit reloads the
            // scene: LastScene becomes fpp_scene6, the shotgun is destroyed and fpp_scene6 is
            // current again.
            Set(enemy, "attackInterval", 0.02f);
            Assert.True(Player.RunUntil(() => SceneLoader.LastScene == "fpp_scene6", 600));
            Assert.True(shotgun == null);
            Assert.Equal("fpp_scene6", SceneLoader.CurrentScene);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        private static TarotCardInteractable Card(TarotCard card)
        {
            // The card is kept inactive until its value is set. Whether it shows is settled when
            // it is activated, as the test shows by building a second Sado card that starts
            // hidden.
            GameObject cardObject = new GameObject("Tarot_" + card);
            cardObject.SetActive(false);
            cardObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1.5f);
            TarotCardInteractable interactable = cardObject.AddComponent<TarotCardInteractable>();
            interactable.card = card;
            cardObject.SetActive(true);
            return interactable;
        }

        [Fact]
        public void ClickingATarotCardCollectsItOnceAndACollectedCardStaysGone()
        {
            Player.OpenScene("fpp_scene2");
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            // A camera at the origin with the 2D cursor: the mouse at (960, 540) is the screen
            // centre, Pixel(0,0), right over the card at the origin.
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            TarotCardInteractable sado = Card(TarotCard.Sado);
            Mouse.Position = new Vector3(960f, 540f, 0f);
            Player.Run(3);

            Buttons.Press("Confirm");
            Player.Run(3);

            // Collecting hides the card and records it once in collectedCards.
            Assert.False(sado.gameObject.activeSelf);
            Assert.Equal(new[] { TarotCard.Sado }, GameData.FPPData.collectedCards);
            // Cards built afterwards are checked with no run in between. A new Sado card is hidden
            // as soon as it is activated, while the uncollected Butler card stays shown.
            Assert.False(Card(TarotCard.Sado).gameObject.activeSelf);
            Assert.True(Card(TarotCard.Butler).gameObject.activeSelf);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    
        [Fact]
        public void ABlockDraggedIntoASlotRunsItsInstructionsOnTheGameWhenItsButtonIsPressed()
        {
            Player.OpenScene("fpp_puzzle1");
            RecordingEntity entity;
            CodeSlot slot;
            CodeBlock block = CodeScene(out slot, out entity);
            CodePuzzleSequencer sequencer = new GameObject("Sequencer").AddComponent<CodePuzzleSequencer>();
            sequencer.sequences = new System.Collections.Generic.List<CodePuzzleSequencer.Sequence>();
            // The test allows up to 600 runs for the code panel and the game entity to come up,
            // then 60 more before any input.
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && entity.gameObject.activeSelf, 600));
            Player.Run(60);

            DragBlock(block, slot);
            // The slot and the block point at each other, and the block snaps to the slot's
            // position.
            Assert.Same(block, slot.Block);
            Assert.Same(slot, block.Slot);
            Assert.Equal(slot.transform.position, block.transform.position);

            // Pixel(0,2) is away from the block and the slot at y -3. Pressing Confirm there fires
            // the Confirm-mapped slot, which sends its block's Jump to the player entity.
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);

            Assert.Equal(new[] { Verb.Jump }, entity.verbs);
            string console = CodeConsole.instance.GetComponentInChildren<TMPro.TextMeshPro>().text;
            // The console logs the assignment, and its second line holds the instruction's target
            // entity.
            Assert.Contains("script: jump assigned to button input: button a", console);
            Assert.Contains("player", console.Split('\n')[1]);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        private static CodePuzzleSequencer.Sequence Step(string id, CodePuzzleSequencer.TriggerType trigger, string coroutine)
        {
            // Every step runs a named coroutine. Only hint1 has no condition; every other step
            // waits for the previous event to complete.
            return new CodePuzzleSequencer.Sequence
            {
                id = id,
                trigger = trigger,
                result = CodePuzzleSequencer.Result.CustomCoroutine,
                coroutineId = coroutine,
                condition = id == "hint1" ? CodePuzzleSequencer.ConditionType.None : CodePuzzleSequencer.ConditionType.PreviousEventCompleted,
            };
        }

        [Fact]
        public void PuzzleOneShowsItsFirstHintAfterTheIntroAndTheButtonHintOnceTheBlockIsSlotted()
        {
            Player.OpenScene("fpp_puzzle1");
            RecordingEntity entity;
            CodeSlot slot;
            CodeBlock block = CodeScene(out slot, out entity);
            GameObject sequencerObject = new GameObject("Sequencer");
            // The sequencer stays inactive until its hints and sequences are set.
            sequencerObject.SetActive(false);
            Puzzle1Sequencer sequencer = sequencerObject.AddComponent<Puzzle1Sequencer>();
            // With a null parent the hints sit at the root, and all three start hidden.
            GameObject hint1 = Sprite("Hint1", null), hint2 = Sprite("Hint2", null), hint3 = Sprite("Hint3", null);
            hint1.SetActive(false);
            hint2.SetActive(false);
            hint3.SetActive(false);
            Set(sequencer, "hint1", hint1);
            Set(sequencer, "hint2", hint2);
            Set(sequencer, "hint3", hint3);
            // The slotted step fires when this particular block enters a slot, and it hides hint1.
            CodePuzzleSequencer.Sequence slotted = Step("slotted", CodePuzzleSequencer.TriggerType.BlockSlotted, "HideHint1");
            slotted.blockSlotted = block;
            sequencer.sequences = new System.Collections.Generic.List<CodePuzzleSequencer.Sequence>
            {
                Step("hint1", CodePuzzleSequencer.TriggerType.OnIntroComplete, "ShowHint1"),
                slotted,
                Step("hint2", CodePuzzleSequencer.TriggerType.OnStart, "ShowHint2"),
            };
            // The steps run in list order: hint1 after the intro, then slotted, then hint2. hint2
            // is triggered on start but waits for slotted to complete, as the assert that it is
            // still hidden after hint1 shows.
            sequencerObject.SetActive(true);

            Assert.True(Player.RunUntil(() => hint1.activeSelf, 900));
            Assert.False(hint2.activeSelf);

            DragBlock(block, slot);
            Assert.True(Player.RunUntil(() => hint2.activeSelf, 300));
            Assert.False(hint1.activeSelf);
            // Slotting the block also shows hint3.
            Assert.True(hint3.activeSelf);

            Mouse.Position = Pixel(0f, 2f);
            // While Confirm is held, hint2's sprite is off, and it comes back within 10 runs of
            // the release.
            Buttons.Hold("Confirm");
            Player.Run(3);
            Assert.False(hint2.GetComponent<SpriteRenderer>().enabled);
            Buttons.Release("Confirm");
            Player.Run(10);
            Assert.True(hint2.GetComponent<SpriteRenderer>().enabled);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
            /// <summary>
            /// Returns the node still inactive. NodeScene links its neighbours first and only then
            /// activates it, so each node wakes with its connections filled in.
            /// </summary>
            private static PuzzleNode Node(string name, Transform parent, float x, bool start = false, bool end = false)
        {
            GameObject node = new GameObject(name);
            node.SetActive(false);
            node.transform.SetParent(parent);
            node.transform.position = new Vector3(x, 0f, 0f);
            node.AddComponent<SpriteRenderer>();
            PuzzleNode puzzleNode = node.AddComponent<PuzzleNode>();
            puzzleNode.isStartNode = start;
            puzzleNode.isEndNode = end;
            puzzleNode.connectedNodes = new System.Collections.Generic.List<PuzzleNode>();
            return puzzleNode;
        }

        /// <summary>
        /// A code camera with the Cursor (unless a code scene has one), and a nodes panel at x 30 whose one
        /// puzzle has a "Jump" action box with its handle at x -2 of it, a row of nodes one unit apart, the
        /// "player" entity box at x 2 and the close button at (4, 3).
        /// </summary>
        private static NodesPanel NodeScene(Verb verb)
        {
            // A code scene built earlier already has a main camera with the Cursor, so these are
            // added only when Camera.main is null.
            if (Camera.main == null)
            {
                Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0f, 0f, -10f);
                camera.gameObject.AddComponent<FPPCodeCameraController>();
                AddCursor();
            }

            GameObject segment = new GameObject("SegmentPrefab");
            segment.AddComponent<MeshRenderer>();
            segment.AddComponent<PathSegment>();
            GameObject head = new GameObject("HeadPrefab");
            head.AddComponent<SpriteRenderer>();
            GameObject line = new GameObject("PathPrefab");
            line.AddComponent<PathPool>();
            PathRenderer renderer = line.AddComponent<PathRenderer>();
            renderer.segment = segment;
            renderer.headSpriteAsset = head;
            renderer.mat = new Material();
            // The prefab templates are moved to y -50, far below the panel's area around y 0.
            foreach (GameObject prefab in new[] { segment, head, line })
            {
                prefab.transform.position = new Vector3(0f, -50f, 0f);
            }

            GameObject root = new GameObject("CodeRoot");
            GameObject panelObject = new GameObject("NodesPanel");
            // The panel and everything under it stay inactive until the puzzle, nodes, boxes and
            // close button are built.
            panelObject.SetActive(false);
            panelObject.transform.SetParent(root.transform);
            GameObject puzzleObject = new GameObject("Puzzle");
            puzzleObject.transform.SetParent(panelObject.transform);
            NodesPuzzle puzzle = puzzleObject.AddComponent<NodesPuzzle>();
            puzzle.wipeAnimation = puzzleObject.AddComponent<Animation>();
            PathDrawer drawer = new GameObject("PathDrawer").AddComponent<PathDrawer>();
            drawer.transform.SetParent(puzzleObject.transform);
            Set(drawer, "pathRendererPrefab", line);
            Set(drawer, "gridBackgroundAnim", drawer.gameObject.AddComponent<Animation>());

            Transform manager = puzzleObject.transform;
            System.Collections.Generic.List<PuzzleNode> nodes = new System.Collections.Generic.List<PuzzleNode>();
            // Builds five nodes at x -2, -1, 0, 1 and 2, with the first as the start node and the
            // last as the end node. Each node is linked to its neighbours: Node0 to Node1, Node2
            // to Node1 and Node3, and so on.
            for (int i = 0; i < 5; i++)
            {
                nodes.Add(Node("Node" + i, manager, i - 2f, i == 0, i == 4));
            }
            for (int i = 0; i < 5; i++)
            {
                if (i > 0) nodes[i].connectedNodes.Add(nodes[i - 1]);
                if (i < 4) nodes[i].connectedNodes.Add(nodes[i + 1]);
                nodes[i].gameObject.SetActive(true);
            }
            puzzleObject.AddComponent<NodeManager>();

            GameObject action = new GameObject("JumpBox");
            action.transform.SetParent(puzzleObject.transform);
            // The action box sits at x -2 over the start node and the entity box at x 2 over the
            // end node, so a line drawn along the row joins them.
            action.transform.position = new Vector3(-2f, 0f, 0f);
            action.AddComponent<ActionBox>().verb = verb;
            GameObject handleObject = new GameObject("Handle");
            // The handle stays inactive until its sprite is set; its 0.8 by 0.8 collider is what
            // DrawLine presses on.
            handleObject.SetActive(false);
            handleObject.transform.SetParent(action.transform, false);
            handleObject.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            GameObject handleSprite = new GameObject("HandleSprite");
            handleSprite.transform.SetParent(handleObject.transform, false);
            Set(handleObject.AddComponent<HandleInteractable>(), "handle", handleSprite);
            handleObject.SetActive(true);

            GameObject entity = new GameObject("PlayerBox");
            entity.transform.SetParent(puzzleObject.transform);
            entity.transform.position = new Vector3(2f, 0f, 0f);
            entity.AddComponent<EntityBox>().entity = new CodeEntity { id = "player" };
            GameObject hook = new GameObject("Hook");
            hook.transform.SetParent(entity.transform, false);
            hook.AddComponent<EntityHook>();

            GameObject close = new GameObject("CloseButton");
            close.transform.SetParent(panelObject.transform);
            close.transform.position = new Vector3(4f, 3f, 0f);
            close.AddComponent<BoxCollider2D>();
            // The close button's interactable gets the suffix CloseButton. In the tests, pressing
            // it closes the panel.
            Set(close.AddComponent<SendMessageUpInteractable>(), "messageSuffix", "CloseButton");

            NodesPanel panel = panelObject.AddComponent<NodesPanel>();
            ((System.Collections.Generic.List<NodesPuzzle>)typeof(NodesPanel).GetField("orderedPuzzles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel)).Add(puzzle);
            // orderedPuzzles, reached by reflection, holds this one puzzle. Everything was placed
            // around the origin and the panel moves to x 30 only now, so children keep their
            // offsets: Node0 ends at x 28 and the close button at (34, 3).
            panelObject.transform.localPosition = new Vector3(30f, 0f, 0f);
            panelObject.SetActive(true);
            return panel;
        }

        /// <summary>A block the panel pairs its puzzle with; held inactive, so only its identity matters.</summary>
        private static CodeBlock UnslottedBlock()
        {
            GameObject blockObject = new GameObject("Block");
            blockObject.SetActive(false);
            return blockObject.AddComponent<CodeBlock>();
        }

        /// <summary>Presses on the handle at x -2 of the viewed panel and drags the line with the mouse to x, then lets go.</summary>
        private static void DrawLine(float toX)
        {
            Mouse.Position = Pixel(-2f, 0f);
            Player.Run(2);
            Buttons.Hold("Confirm");
            Player.Run(1);
            for (int step = 1; step <= 40; step++)
            {
                // Forty equal steps run from -2 to toX. For toX 2, step 20 is x 0, the middle
                // node.
                Mouse.Position = Pixel(Mathf.Lerp(-2f, toX, step / 40f), 0f);
                Player.Run(1);
            }
            Buttons.Release("Confirm");
            Player.Run(2);
        }

        [Fact]
        public void ALineDrawnFromAnActionHandleToAnEntityDefinesTheBlocksInstruction()
        {
            Player.OpenScene("fpp_puzzle1");
            RecordingEntity entity;
            CodeSlot slot;
            CodeBlock block = CodeScene(out slot, out entity);
            // With fixed instructions off, the block stays empty until a line is drawn.
            block.useFixedInstructions = false;
            NodesPanel panel = NodeScene(Verb.Jump);
            new GameObject("Sequencer").AddComponent<CodePuzzleSequencer>().sequences = new System.Collections.Generic.List<CodePuzzleSequencer.Sequence>();
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && entity.gameObject.activeSelf, 600));
            Player.Run(60);
            Assert.Empty(block.Instructions);

            // On the block's pixel, two Confirm presses five runs apart open its node puzzle in
            // this test.
            Mouse.Position = Pixel(-3f, -3f);
            Player.Run(2);
            Buttons.Press("Confirm");
            Player.Run(5);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => panel.Active, 120));
            // The path drawer returned by PathDrawer.Instance belongs to the puzzle now shown.
            Assert.Same(panel.CurrentPuzzle, PathDrawer.Instance.GetComponentInParent<NodesPuzzle>());
            // Drawing from the handle to x 2 ends on the entity box, and release stops the
            // drawing.
            DrawLine(2f);
            Assert.False(PathDrawer.Instance.IsDrawing);

            // (4,3) is the close button's offset. Closing completes the block, with the player as
            // its instruction's entity.
            Mouse.Position = Pixel(4f, 3f);
            Player.Run(2);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !panel.Active && block.Completed, 120));
            Assert.Equal("player", block.Instructions[0].entity.id);
            // Slotting the block and pressing Confirm then sends the drawn Jump, just as a fixed
            // instruction would.
            DragBlock(block, slot);
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.Equal(new[] { Verb.Jump }, entity.verbs);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void ALineLetGoShortOfTheEntityIsDiscarded()
        {
            Player.OpenScene("fpp_puzzle1");
            NodesPanel panel = NodeScene(Verb.Jump);
            CodeBlock block = UnslottedBlock();
            Player.Run(2);
            // ShowPuzzleForBlock opens the puzzle directly, without clicking a block.
            panel.ShowPuzzleForBlock(block);

            // Letting go at x 0, the middle node, is two units short of the entity box at x 2. The
            // block gets no instruction and no drawing is left in progress.
            DrawLine(0f);

            Assert.Empty(panel.GetInstructionsForBlock(block));
            Assert.False(PathDrawer.Instance.IsDrawing);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void ABlockOpenedOnceEveryPuzzleIsTakenLeavesThePanelClosed()
        {
            Player.OpenScene("fpp_puzzle1");
            NodesPanel panel = NodeScene(Verb.Jump);
            Player.Run(2);
            // The only puzzle goes to the first block. Closing it with the button at (4,3) leaves
            // no puzzle for a second block, so the panel stays inactive.
            panel.ShowPuzzleForBlock(UnslottedBlock());
            Mouse.Position = Pixel(4f, 3f);
            Player.Run(2);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !panel.Active, 120));

            panel.ShowPuzzleForBlock(UnslottedBlock());

            Assert.False(panel.Active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
            /// <summary>
            /// Builds an actor at local x under parent and activates it only when asked. A null
            /// parent leaves it at the root, as with the patron prefab.
            /// </summary>
            private static T Actor<T>(string name, Transform parent, float x, bool active = true) where T : Component
        {
            GameObject actor = new GameObject(name);
            actor.SetActive(false);
            actor.transform.SetParent(parent, false);
            actor.transform.localPosition = new Vector3(x, 0f, 0f);
            T component = actor.AddComponent<T>();
            actor.SetActive(active);
            return component;
        }

        [Fact]
        public void BarkeepServesTheFirstPatronAndTheMusicCuesBringIrvingAndTakeHimAway()
        {
            Player.OpenScene("fpp_scene7");
            RecordingEntity entity;
            CodeSlot slot;
            // CodeScene supplies the camera, the cursor and the Confirm slot. Its returned block
            // and outputs are not used further.
            CodeScene(out slot, out entity);
            Camera.main.gameObject.AddComponent<NoiseEffect>();
            Transform bar = new GameObject("Bartender").AddComponent<FlashbackBarkeep.BartenderGameManager>().transform;
            // The bar sits at y 100, the game screen's height, and its actors are placed along
            // local x.
            bar.position = new Vector3(0f, 100f, 0f);
            FlashbackBarkeep.Barkeep barkeep = Actor<FlashbackBarkeep.Barkeep>("Barkeep", bar, 0f);
            GameObject wheelchair = new GameObject("Wheelchair");
            wheelchair.SetActive(false);
            // The wheelchair starts hidden; the music cues toggle it together with Irving.
            Set(barkeep, "wheelchair", wheelchair);
            Transform spot = new GameObject("Spot").transform;
            spot.SetParent(bar, false);
            spot.localPosition = new Vector3(0.5f, 0f, 0f);
            FlashbackBarkeep.BarPatron first = Actor<FlashbackBarkeep.BarPatron>("FirstPatron", bar, 3f, false);
            // The first patron is given the counter spot 0.5 right of the barkeep. The spawner
            // uses the same spot through its private counterSpots list.
            first.SetCounterSpot(spot);
            FlashbackBarkeep.BarPatron irving = Actor<FlashbackBarkeep.BarPatron>("Irving", bar, -2f, false);
            FlashbackBarkeep.PatronSpawner spawner = Actor<FlashbackBarkeep.PatronSpawner>("Spawner", bar, 3f);
            // The spawner starts disabled; the test watches the sequence switch it on and off.
            spawner.enabled = false;
            Set(spawner, "patronPrefab", Actor<FlashbackBarkeep.BarPatron>("PatronPrefab", null, 0f, false));
            ((System.Collections.Generic.List<Transform>)typeof(FlashbackBarkeep.PatronSpawner).GetField("counterSpots", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spawner)).Add(spot);

            // A music track with two text events, Irving Appear and IrvingDisappear, is loaded
            // into the Koreographer under the event id FPP_Oh_Susannah. Their sample positions put
            // the appear event first.
            SonicBloom.Koreo.KoreographyTrack track = new SonicBloom.Koreo.KoreographyTrack { EventID = "FPP_Oh_Susannah" };
            track.AddEvent(new SonicBloom.Koreo.KoreographyEvent { StartSample = 13230, EndSample = 13230, Payload = new SonicBloom.Koreo.TextPayload { TextVal = "Irving Appear" } });
            track.AddEvent(new SonicBloom.Koreo.KoreographyEvent { StartSample = 30870, EndSample = 30870, Payload = new SonicBloom.Koreo.TextPayload { TextVal = "IrvingDisappear" } });
            SonicBloom.Koreo.Koreography music = new SonicBloom.Koreo.Koreography { name = "FPP_Oh_Susannah" };
            music.AddTrack(track);
            SonicBloom.Koreo.Koreographer.Instance.LoadKoreography(music);

            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            BarkeepFlashbackSequencer sequencer = sequencerObject.AddComponent<BarkeepFlashbackSequencer>();
            sequencer.sequences = new System.Collections.Generic.List<CodePuzzleSequencer.Sequence>();
            Set(sequencer, "initialPatron", first);
            Set(sequencer, "irving", irving);
            Set(sequencer, "barkeep", barkeep);
            Set(sequencer, "spawner", spawner);
            sequencerObject.SetActive(true);

            // The first patron appears and waits for a drink. Confirm serves it, the patron is
            // destroyed, and the spawner is enabled one run later.
            Assert.True(Player.RunUntil(() => first.gameObject.activeSelf, 300));
            Assert.True(Player.RunUntil(() => first.WaitingForDrink, 300));
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => first == null, 300));
            Player.Run(1);
            Assert.True(spawner.enabled);

            // The appear cue shows Irving and his wheelchair and pauses the spawner. The disappear
            // cue hides both and re-enables the spawner.
            Assert.True(Player.RunUntil(() => irving.gameObject.activeSelf, 300));
            Assert.True(wheelchair.activeSelf);
            Assert.False(spawner.enabled);
            Assert.True(Player.RunUntil(() => !irving.gameObject.activeSelf, 300));
            Assert.False(wheelchair.activeSelf);
            Assert.True(spawner.enabled);
            // The log line shows that the appear event reached the sequencer.
            Assert.Contains("Koreographer: IrvingAppear", Player.Log);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void OnThePlayersTurnClickingTheTileAheadWalksTheFirstPersonUnitOntoIt()
        {
            Player.OpenScene("flashback_firstpersonprotagonist_4");
            SceneLoader.Initialize();
            FirstPersonController player = Rig();
            // The rig starts at z 2, over tile 1 of a four-tile grid whose tiles sit at z 0, 2, 4
            // and 6.
            player.transform.position = new Vector3(0f, 0f, 2f);
            FlashbackSurvivor.GridManager grid = FloorGrid(4);
            // The unit is a child of the rig at the same spot: friendly, with move 2 and health 3.
            // It is activated before the manager is built.
            PlayerUnit3D unit = GridUnit<PlayerUnit3D>("player", player.transform, player.transform.position, true, 2, 3);
            unit.gameObject.SetActive(true);
            GridUnits(unit);
            Player.Run(3);
            // The unit stands on tile [0,1], and the 3D cursor already rests on the next tile,
            // [0,2] at z 4.
            Assert.Same(grid.grid[0, 1], unit.currentSpace);
            Assert.Same(grid.grid[0, 2].GetComponent<GridSpace3D>(), Cursor3D.instance.CurrentInteractable);

            Buttons.Press("Confirm");
            // Confirm on the hovered tile starts a move. Waiting for Moving to turn true and then
            // false brackets the whole walk.
            Assert.True(Player.RunUntil(() => unit.Moving, 60));
            Assert.True(Player.RunUntil(() => !unit.Moving, 600));

            Assert.Same(grid.grid[0, 2], unit.currentSpace);
            // The rig itself ends at z 4, tile 2 times spacing 2, checked to one decimal place, so
            // the walk carries the first-person player along with the unit.
            Assert.Equal(4f, player.transform.position.z, 1);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    }
}
