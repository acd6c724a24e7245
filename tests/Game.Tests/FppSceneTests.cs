/*
 * Builds programming-puzzle scenes object by object in code, plays them frame by frame through the
 * Player, Mouse and Buttons helpers, and asserts how each puzzle sequencer responds. Shared
 * builders lay down the two cameras, the tools, the code panel with its blocks and slots, the game
 * screen at y 100 and the sequencer. Each test opens a named scene, calls the builders it needs,
 * then drags blocks into slots and presses buttons. Many builders keep a new object inactive until
 * its references are set, so its components' Awake and OnEnable see them filled. The two fighter
 * tests share one builder and read private state of the sequencer, forum post and health bars by
 * reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackFPP;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test builds its scene from scratch after a Player.OpenScene call. Each one ends by
    /// asserting that Player recorded no errors, and joins those errors into the failure message.
    /// </summary>
    public class FppSceneTests : FppTest
    {
        /// <summary>
        /// What every programming puzzle scene holds: the puzzle root, the code camera (size 5 at the
        /// origin) with its effects and the Cursor, and the in-screen game camera at y 100.
        /// </summary>
        private static void CodeCameras()
        {
            // The puzzle root comes first; every test's end condition reads
            // PuzzleScene.instance.Completed.
            new GameObject("Puzzle").AddComponent<PuzzleScene>();
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            // The MainCamera tag is what Unity's Camera.main lookup finds, so this is the camera
            // that lookup returns.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            GameObject fade = Sprite("Fade", camera.transform);
            // The fade sprite is a child of the camera, so it follows the camera; its
            // LinearLerpAlpha is handed to ScreenEffects as fadeScreen.
            Set(camera.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            camera.gameObject.AddComponent<OLDTVScreen>();
            camera.gameObject.AddComponent<FPPCodeCameraController>();
            AddCursor();

            GameObject gameCamera = new GameObject("GameCamera");
            // Held inactive while its camera, screen filter and controller are added, so
            // FPPGameCameraController wakes with backgroundAnim already set. The y of 100 matches
            // the height at which every in-screen entity and fighter below is placed.
            gameCamera.SetActive(false);
            gameCamera.transform.position = new Vector3(0f, 100f, -10f);
            gameCamera.AddComponent<Camera>();
            gameCamera.AddComponent<OLDTVScreen>();
            Animation background = new GameObject("Background").AddComponent<Animation>();
            // The background Animation carries a child sprite named mask.
            Sprite("mask", background.transform);
            Set(gameCamera.AddComponent<FPPGameCameraController>(), "backgroundAnim", background);
            gameCamera.SetActive(true);
        }

        /// <summary>The game screen above y 0 holding the given entities, with the node panel, input listener and console.</summary>
        private static GamePanel Screen(params GameEntity[] entities)
        {
            GameObject screen = new GameObject("GamePanel");
            // Inactive until the end, so GamePanel wakes only after its references are filled and
            // the entities sit under it.
            screen.SetActive(false);
            GamePanel gamePanel = screen.AddComponent<GamePanel>();
            // Only the flash sprite becomes a child of the screen; the edge marker, loading and
            // pause objects are bare roots.
            Set(gamePanel, "panelEdgeMarker", new GameObject("Edge").transform);
            Set(gamePanel, "screenFlash", Sprite("Flash", screen.transform).AddComponent<LerpAlpha>());
            Set(gamePanel, "loadingUI", new GameObject("Loading"));
            Set(gamePanel, "pauseUI", new GameObject("PauseUI").AddComponent<Animator>());
            foreach (GameEntity entity in entities)
            {
                // SetParent keeps world position by default, so each entity stays where its
                // builder put it, usually at y 100.
                entity.transform.SetParent(screen.transform);
            }
            screen.SetActive(true);
            return gamePanel;
        }

        /// <summary>
        /// Creates the node panel, input listener and console used by the bomb, Sado, fight and
        /// fighter scenes. The console gets AutoScrollText and a TextMeshPro child before
        /// CodeConsole is added to it.
        /// </summary>
        private static void Tools()
        {
            new GameObject("NodesPanel").AddComponent<NodesPanel>();
            new GameObject("InputListener").AddComponent<InputListener>();
            GameObject console = new GameObject("Console");
            console.AddComponent<AutoScrollText>();
            new GameObject("ConsoleText").AddComponent<TMPro.TextMeshPro>().transform.SetParent(console.transform);
            console.AddComponent<CodeConsole>();
        }

        private static RecordingEntity Entity(string id, Vector3 position)
        {
            // The object name and the id are the same string; blocks address an entity by this id,
            // as the Sado block does with Sdo, whose recorded verbs the test then checks.
            RecordingEntity entity = new GameObject(id).AddComponent<RecordingEntity>();
            entity.id = id;
            entity.transform.position = position;
            return entity;
        }

        /// <summary>The code panel at y -3; its blocks and slots are added by the caller with <see cref="Block"/> and <see cref="Slot"/>.</summary>
        private static GameObject CodePanelObject()
        {
            GameObject panel = new GameObject("CodePanel");
            // Inactive until FinishPanel, so CodePanel and CodeBlocksManager are enabled only once
            // every block, slot and slot mode is parented under it.
            panel.SetActive(false);
            panel.transform.position = new Vector3(0f, -3f, 0f);
            Set(panel.AddComponent<CodePanel>(), "codeblockTransition", new GameObject("Transition"));
            return panel;
        }

        /// <summary>
        /// Builds a block at world (x, y) under the parent, with a 1.5 by 1.5 collider, edit and
        /// border sprites, an empty conditional icon list, and disconnected and default icon
        /// renderers.
        /// </summary>
        private static CodeBlock Block(Transform parent, string name, float x, float y, string entity, Verb verb)
        {
            GameObject blockObject = new GameObject(name);
            blockObject.transform.SetParent(parent);
            blockObject.transform.position = new Vector3(x, y, 0f);
            blockObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            Sprite("EditIcon", blockObject.transform);
            Sprite("Border", blockObject.transform);
            CodeBlock block = blockObject.AddComponent<CodeBlock>();
            Set(block, "icons", new List<CodeBlock.ConditionalIcon>());
            Set(block, "disconnectedIcon", Sprite("Disconnected", blockObject.transform).GetComponent<SpriteRenderer>());
            Set(block, "defaultIcon", Sprite("Icon", blockObject.transform).GetComponent<SpriteRenderer>());
            // The block is set to fixed instructions and given exactly one, which sends the verb
            // to the entity id. That is why callers can reach it as fixedInstructions[0].
            block.useFixedInstructions = true;
            block.fixedInstructions.Add(new CodeInstruction { entity = new CodeEntity { id = entity }, verb = verb });
            return block;
        }

        /// <summary>
        /// Builds a slot at world (x, y) bound to the given MappedButton with input type Down; the
        /// fight test later switches its walk slot to Hold.
        /// </summary>
        private static CodeSlot Slot(Transform parent, string name, float x, float y, MappedButton button)
        {
            GameObject slotObject = new GameObject(name);
            slotObject.transform.SetParent(parent);
            slotObject.transform.position = new Vector3(x, y, 0f);
            slotObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            Sprite("Border", slotObject.transform);
            CodeSlot slot = slotObject.AddComponent<CodeSlot>();
            Set(slot, "mappedButton", button);
            Set(slot, "inputType", InputType.Down);
            return slot;
        }

        private static void FinishPanel(GameObject panel, params GameObject[] slotModes)
        {
            // The child objects become the manager's slot modes in the order given. The fight
            // test's walk mode comes first and is the one it expects shown at the start. With no
            // arguments the list is empty, as in the Sado and fighter scenes.
            Set(panel.AddComponent<CodeBlocksManager>(), "slotModes", new List<GameObject>(slotModes));
            // Activating the panel here wakes CodePanel and the manager together, after all blocks
            // and slots are in place.
            panel.SetActive(true);
        }

        private static T Sequencer<T>(System.Action<T> fields) where T : CodePuzzleSequencer
        {
            GameObject sequencerObject = new GameObject("Sequencer");
            // The sequencer object stays inactive until its fields are filled, so T wakes with its
            // references set.
            sequencerObject.SetActive(false);
            T sequencer = sequencerObject.AddComponent<T>();
            // The empty list is created before the callback runs, so a callback may add sequences
            // to it, as the fighter scene adds its fight sequence.
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>();
            fields(sequencer);
            sequencerObject.SetActive(true);
            return sequencer;
        }

        [Fact]
        public void BombWithEveryVisibleSlotFilledLocksTheBlocksAndCompletesTwoSecondsLater()
        {
            Player.OpenScene("fpp_scene6_bomb");
            // The bomb scene's director object carries FPPScene6.
            new GameObject("Director").AddComponent<FPPScene6>();
            CodeCameras();
            Tools();
            GameObject panel = CodePanelObject();
            // Both cut blocks target the entity id bomb: red with Punch at x -3 and blue with Jump
            // at x -1, on the panel row at y -3.
            CodeBlock red = Block(panel.transform, "CutRed", -3f, -3f, "bomb", Verb.Punch);
            CodeBlock blue = Block(panel.transform, "CutBlue", -1f, -3f, "bomb", Verb.Jump);
            // Mode0 holds the two wire slots the test fills. Mode1 holds a third slot that stays
            // empty, so the test expects the filled Mode0 slots to be enough.
            GameObject mode = new GameObject("Mode0");
            mode.transform.SetParent(panel.transform);
            GameObject hidden = new GameObject("Mode1");
            hidden.transform.SetParent(panel.transform);
            CodeSlot first = Slot(mode.transform, "Wire1", 1f, -3f, MappedButton.AI);
            CodeSlot second = Slot(mode.transform, "Wire2", 3f, -3f, MappedButton.AI);
            Slot(hidden.transform, "Unused", 3f, 0f, MappedButton.AI);
            FinishPanel(panel, mode, hidden);
            GameObject close = new GameObject("CloseButton");
            // The bomb icon sprite has no parent, and only its renderer is handed to the
            // sequencer.
            SpriteRenderer icon = Sprite("BombIcon", null).GetComponent<SpriteRenderer>();
            Sequencer<BombPuzzleSequencer>(s =>
            {
                Set(s, "closeButton", close);
                Set(s, "bombIcon", icon);
            });
            // Waits up to 600 frames for the code panel to show, then 30 more frames before the
            // first drag.
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf, 600));
            Player.Run(30);

            // With one wire filled, the close button must stay up and the red block must keep its
            // collider.
            DragBlock(red, first);
            Player.Run(30);
            Assert.True(close.activeSelf);
            Assert.True(red.GetComponent<BoxCollider2D>().enabled);

            // One frame after the second wire is filled, the close button is hidden and the red
            // block's and second slot's colliders are off.
            DragBlock(blue, second);
            Player.Run(1);
            Assert.False(close.activeSelf);
            Assert.False(red.GetComponent<BoxCollider2D>().enabled);
            Assert.False(second.GetComponent<BoxCollider2D>().enabled);
            // Not complete 61 frames after the drop (1 + 60), but complete within the next 90, so
            // completion lands between frame 62 and frame 151 after the second drop.
            Player.Run(60);
            Assert.False(PuzzleScene.instance.Completed);
            Assert.True(Player.RunUntil(() => PuzzleScene.instance.Completed, 90));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        /// <summary>A fighter of the in-screen game, held inactive: the sequencers read only where it stands.</summary>
        private static FlashbackFighter.ExternallyControlledFighter StandingFighter(string name, float x)
        {
            GameObject fighter = new GameObject(name);
            // The fighter is never activated in the Sado test, so its
            // ExternallyControlledFighter's Awake does not run there; only its x and y of 100 are
            // set.
            fighter.SetActive(false);
            fighter.transform.position = new Vector3(x, 100f, 0f);
            return fighter.AddComponent<FlashbackFighter.ExternallyControlledFighter>();
        }

        [Fact]
        public void SadoPunchingTheDummyUpCloseGlitchesTheScreenAndCompletesTheScene()
        {
            Player.OpenScene("fpp_sado");
            CodeCameras();
            Tools();
            // The recording entity Sdo sits at x -4, the same x as the Sado fighter, and is
            // reparented under the game screen by Screen.
            RecordingEntity sadoEntity = Entity("Sdo", new Vector3(-4f, 100f, 0f));
            GamePanel game = Screen(sadoEntity);
            FlashbackFighter.ExternallyControlledFighter sado = StandingFighter("Sado", -4f);
            // The dummy stands at x 0, so the first press comes from 4 units away.
            FlashbackFighter.ExternallyControlledFighter dummy = StandingFighter("Dummy", 0f);
            GameObject panel = CodePanelObject();
            CodeBlock punch = Block(panel.transform, "Punch", -3f, -3f, "Sdo", Verb.Punch);
            // The punch block's slot answers the Confirm button.
            CodeSlot slot = Slot(panel.transform, "Button A", 3f, -3f, MappedButton.Confirm);
            FinishPanel(panel);
            GameObject regularArm = new GameObject("Arm");
            GameObject specterArm = new GameObject("SpecterArm");
            // The regular arm starts shown and the specter arm hidden; the test expects them to
            // swap on the close-range punch.
            specterArm.SetActive(false);
            Animation head = new GameObject("GiantHead").AddComponent<Animation>();
            Sequencer<SadoPuzzleSequencer>(s =>
            {
                Set(s, "sado", sado);
                Set(s, "dummy", dummy);
                Set(s, "regularArm", regularArm);
                Set(s, "specterArm", specterArm);
                Set(s, "giantHeadAnim", head);
            });
            // Both the code panel and the game screen must be up; the wait is capped at 600
            // frames, followed by 60 more frames.
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && game.gameObject.activeSelf, 600));
            Player.Run(60);
            DragBlock(punch, slot);
            // Puts the cursor up on the game screen, as LookAtGame does, before any button press.
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);

            // The first press, from 4 units away, must record exactly one Punch on the entity,
            // keep the regular arm and leave the scene incomplete.
            Buttons.Press("Confirm");
            Player.Run(60);
            Assert.Equal(new[] { Verb.Punch }, sadoEntity.verbs);
            Assert.True(regularArm.activeSelf);
            Assert.False(PuzzleScene.instance.Completed);

            // Only the fighter's transform is moved, closing the gap to the dummy from 4 to 2
            // units; the entity stays at -4.
            sado.transform.position = new Vector3(-2f, 100f, 0f);
            Buttons.Press("Confirm");
            // Two frames after the close punch the arms have swapped, the game is paused and the
            // code camera's OLDTVScreen static is at 0.5, yet the scene is not complete until up
            // to 75 frames later.
            Player.Run(2);
            Assert.False(regularArm.activeSelf);
            Assert.True(specterArm.activeSelf);
            Assert.True(game.Paused);
            Assert.Equal(0.5f, FPPCodeCameraController.instance.GetComponent<OLDTVScreen>().staticMagnetude);
            Assert.False(PuzzleScene.instance.Completed);
            Assert.True(Player.RunUntil(() => PuzzleScene.instance.Completed, 75));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void ContractScrolledToItsFootBySwipingTheBarIsSignedByClickingTheSignBox()
        {
            Player.OpenScene("fpp_contract");
            CodeCameras();
            // The contract scene needs the voice log manager but none of the code panel tools.
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            GameObject loading = new GameObject("GameworksLoading");
            GameworksLoadingUI loadingUI = loading.AddComponent<GameworksLoadingUI>();
            // The loading UI gets a total length of 1 and a single loading item; its anim and text
            // are fresh components.
            Set(loadingUI, "totalLength", 1f);
            Set(loadingUI, "anim", loading.AddComponent<Animator>());
            Set(loadingUI, "text", new GameObject("LoadingText").AddComponent<TMPro.TextMeshPro>());
            loadingUI.loadingItems.Add("Loading contract");
            // The signature sprite has no parent; the test expects it hidden before signing and
            // shown after.
            SpriteRenderer signature = Sprite("Signature", null).GetComponent<SpriteRenderer>();
            TMPro.TextMeshPro doc = new GameObject("Doc").AddComponent<TMPro.TextMeshPro>();
            doc.text = "Fee: 2,500,000";

            GameObject sequencerObject = new GameObject("Sequencer");
            // Sequencer<T> isn't used here: the page, sign box and scroll bar are made children of
            // this object while it is inactive, and the sequencer is added last with its fields
            // set before activation.
            sequencerObject.SetActive(false);
            GameObject page = new GameObject("Page");
            page.transform.SetParent(sequencerObject.transform);
            GameObject signBox = Sprite("SignBox", page.transform);
            // The sign box lies 6 below the page's origin with a 3 by 1 collider. The sequencer
            // object is at the world origin, so when the page has scrolled to y 6 the box sits at
            // world y 0, where the test clicks.
            signBox.transform.localPosition = new Vector3(0f, -6f, 0f);
            signBox.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
            Set(signBox.AddComponent<SendMessageUpInteractable>(), "messageSuffix", "SignBox");
            GameObject bar = Sprite("Scrollbar", sequencerObject.transform);
            // The bar starts at local (4, 2), its top, with a 1 by 1 collider; the drag begins at
            // Pixel(4, 2) on it.
            bar.transform.localPosition = new Vector3(4f, 2f, 0f);
            bar.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            ScrollbarInteractable scrollbar = bar.AddComponent<ScrollbarInteractable>();
            // The bar travels from y 2 down to y -2. The test drags it to -2 and expects the page
            // at 6, so the bar's bottom pairs with pageMinY even though that is the larger number,
            // and the top pairs with pageMaxY 0.
            Set(scrollbar, "barMaxY", 2f);
            Set(scrollbar, "barMinY", -2f);
            Set(scrollbar, "scrollingPage", page.transform);
            Set(scrollbar, "pageMaxY", 0f);
            Set(scrollbar, "pageMinY", 6f);
            ContractPuzzleSequencer sequencer = sequencerObject.AddComponent<ContractPuzzleSequencer>();
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>();
            Set(sequencer, "signature", signature);
            Set(sequencer, "scrollBar", bar);
            Set(sequencer, "documentPage", page);
            Set(sequencer, "loadingUI", loadingUI);
            Set(sequencer, "doc", doc);
            sequencerObject.SetActive(true);
            // Two frames in the page is still hidden; the test then waits up to 900 frames for the
            // bar and page to show.
            Player.Run(2);
            Assert.False(page.activeSelf);
            Assert.True(Player.RunUntil(() => bar.activeSelf && page.activeSelf, 900));

            // Hovers over the bar for 3 frames, holds Confirm for one frame, then lowers the
            // cursor 0.1 a frame for 40 frames: 2 - 40 × 0.1 = -2, the bar's lower bound.
            Mouse.Position = Pixel(4f, 2f);
            Player.Run(3);
            Buttons.Hold("Confirm");
            Player.Run(1);
            for (int step = 1; step <= 40; step++)
            {
                Mouse.Position = Pixel(4f, 2f - step * 0.1f);
                Player.Run(1);
            }
            // After release, bar and page must rest at -2 and 6 to two decimal places, and the
            // signature must still be hidden.
            Buttons.Release("Confirm");
            Player.Run(2);
            Assert.Equal(-2f, bar.transform.localPosition.y, 2);
            Assert.Equal(6f, page.transform.localPosition.y, 2);
            Assert.False(signature.enabled);

            // Clicks at world (0, 0), where the scrolled sign box now sits.
            Mouse.Position = Pixel(0f, 0f);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
            // Signing shows the signature and hides the sign box's sprite; the scene must then
            // complete within 300 frames.
            Assert.True(signature.enabled);
            Assert.False(signBox.GetComponent<SpriteRenderer>().enabled);
            Assert.True(Player.RunUntil(() => PuzzleScene.instance.Completed, 300));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void GridEnemyStandsOnItsFloorTileStepsUpAndHitsAndThePlayersShotEndsTheTurn()
        {
            Player.OpenScene("flashback_firstpersonprotagonist_4");
            SceneLoader.Initialize();
            FirstPersonController player = Rig();
            // The rig stands at z 2, one tile in from z 0 by the spacing worked out from the
            // enemy's tiles below.
            player.transform.position = new Vector3(0f, 0f, 2f);
            FlashbackSurvivor.GridManager grid = FloorGrid(5);

            // The player unit follows the rig's transform; its shotgun animator is added before
            // the unit is activated.
            PlayerUnit3D unit = GridUnit<PlayerUnit3D>("player", player.transform, player.transform.position, true, 2, 3);
            Set(unit, "shotgunAnim", unit.gameObject.AddComponent<Animator>());
            unit.gameObject.SetActive(true);
            // The drone has no follow transform and starts at z 8. Its box collider and
            // Unit3DInteractable are added before activation, and the test later expects Cursor3D
            // to report this interactable.
            EnemyUnit3D enemy = GridUnit<EnemyUnit3D>("drone", null, new Vector3(0f, 0f, 8f), false, 1, 1);
            enemy.gameObject.AddComponent<BoxCollider>().size = new Vector3(1.5f, 3f, 2.4f);
            enemy.gameObject.AddComponent<Unit3DInteractable>();
            enemy.gameObject.SetActive(true);
            FlashbackSurvivor.UnitManager units = GridUnits(unit, enemy);
            Player.Run(3);
            // After 3 frames the enemy is on tile [0, 4] at z 8. With tile [0, 3] at z 6 asserted
            // below, tiles along that axis lie 2 apart on z, at index × 2.
            Assert.Same(grid.grid[0, 4], enemy.currentSpace);
            Assert.Equal(8f, enemy.transform.position.z, 2);

            // Confirm must start the player moving within 60 frames. Up to 1200 frames are then
            // allowed for the enemy's turn to end with it one tile up on [0, 3], the player at
            // health 2, and the turn handed back.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => unit.Moving, 60));
            Assert.True(Player.RunUntil(() => enemy.currentSpace == grid.grid[0, 3] && unit.stats.currentHealth == 2 && !units.IsEnemyTurn, 1200), string.Join("\n", Player.Errors));
            // One step up from z 8 leaves the enemy at z 6, to one decimal place.
            Assert.Equal(6f, enemy.transform.position.z, 1);
            Player.Run(30);
            // After 30 frames the cursor must rest on the enemy's interactable, so the next
            // Confirm targets it.
            Assert.Same(enemy.GetComponent<Unit3DInteractable>(), Cursor3D.instance.CurrentInteractable);

            // The shot must kill the enemy within 600 frames, and the player's orders must
            // complete within 300 more.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => enemy.IsDead, 600));
            Assert.True(Player.RunUntil(() => unit.CompletedOrders, 300));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void WalkingIntoTheBrawlerSwitchesTheSlotsToFightModeUntilItIsPunchedOut()
        {
            Player.OpenScene("fpp_puzzle_fight");
            CodeCameras();
            Tools();
            GameObject ground = new GameObject("Ground");
            // The ground is 1 tall and centred at y 99.5, so its top is at y 100.
            ground.transform.position = new Vector3(0f, 99.5f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(80f, 1f);
            GameObject body = new GameObject("Willie");
            body.SetActive(false);
            // Willie's 2-tall collider centred at y 101 puts his feet at y 100 on the ground. The
            // body stays inactive until the controller's references are set, and the ~0 platform
            // mask collides with every layer.
            body.transform.position = new Vector3(-2f, 101f, 0f);
            body.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            body.AddComponent<Prime31.CharacterController2D>().platformMask = ~0;
            body.AddComponent<Animator>();
            FlashbackPlatformer.PlatformerController controller = body.AddComponent<FlashbackPlatformer.PlatformerController>();
            // With inputControlled off, the test moves Willie only through the MoveRight slot and
            // its block.
            Set(controller, "inputControlled", false);
            GameObject hand = Sprite("LeftHand", body.transform);
            Set(controller, "leftHand", hand.AddComponent<CharacterHand>());
            // The PlatformerEntity is a separate object with id player, which both blocks target;
            // it points at the body's controller.
            PlatformerEntity willie = new GameObject("PlayerEntity").AddComponent<PlatformerEntity>();
            willie.id = "player";
            Set(willie, "isMainCharacter", true);
            Set(willie, "controller", controller);
            body.SetActive(true);
            // The brawler entity groonda stands at x 2, 4 units right of Willie, with its fighter
            // child at the same spot.
            RecordingEntity brawlerEntity = Entity("groonda", new Vector3(2f, 100f, 0f));
            GameObject brawler = new GameObject("Groonda");
            brawler.transform.SetParent(brawlerEntity.transform);
            brawler.transform.position = new Vector3(2f, 100f, 0f);
            GameObject bodyBox = new GameObject("Body");
            bodyBox.transform.SetParent(brawler.transform);
            // The trigger body box spans y 100 to 102, the same height as Willie, so walking right
            // brings the two into contact.
            bodyBox.transform.position = new Vector3(2f, 101f, 0f);
            BoxCollider2D bodyCollider = bodyBox.AddComponent<BoxCollider2D>();
            bodyCollider.size = new Vector2(1f, 2f);
            bodyCollider.isTrigger = true;
            Set(bodyBox.AddComponent<FlashbackPlatformer.EnemyCollider>(), "isHead", false);
            FlashbackPlatformer.FightableEnemy enemy = brawler.AddComponent<FlashbackPlatformer.FightableEnemy>();
            Set(enemy, "bodyCollider", bodyCollider);
            // The head collider is the same body box.
            Set(enemy, "headCollider", bodyCollider);
            Set(enemy, "anim", brawler.AddComponent<Animator>());
            Set(enemy, "turnOffColliderAfterFight", true);
            Sprite("CombatUIButton", null).AddComponent<FlashbackPlatformer.CombatUIButton>();
            // Only the PlatformerEntity and the brawler entity go under the screen; Willie's body
            // stays a root object.
            GamePanel game = Screen(willie, brawlerEntity);

            GameObject panel = CodePanelObject();
            GameObject walkMode = new GameObject("WalkSlots");
            walkMode.transform.SetParent(panel.transform);
            GameObject fightMode = new GameObject("FightSlots");
            fightMode.transform.SetParent(panel.transform);
            CodeBlock walk = Block(panel.transform, "MoveRight", -3f, -3f, "player", Verb.MoveHorizontal);
            // intPrimative is set to 1 on the block's only instruction.
            walk.fixedInstructions[0].intPrimative = 1;
            CodeSlot walkSlot = Slot(walkMode.transform, "Right", 3f, -3f, MappedButton.MoveRight);
            // The walk slot reacts while the button is held, so holding MoveRight keeps Willie
            // walking.
            Set(walkSlot, "inputType", InputType.Hold);
            CodeBlock punch = Block(panel.transform, "Punch", -1f, -3f, "player", Verb.Punch);
            // The punch block is handed to the sequencer as punchBlock; the test never drags it
            // into this fight-mode slot.
            Slot(fightMode.transform, "Button A", 1f, -3f, MappedButton.Confirm);
            FinishPanel(panel, walkMode, fightMode);
            GameObject fightUI = new GameObject("FightUI");
            GameObject robe = new GameObject("Robe");
            // The robe sits at x 4 and the butler starts hidden; the test expects the butler shown
            // and the robe hidden after the fight.
            robe.transform.position = new Vector3(4f, 100f, 0f);
            GameObject butler = new GameObject("RobedButler");
            butler.SetActive(false);
            new GameObject("ButlerArt").AddComponent<Animator>().transform.SetParent(butler.transform);
            Sequencer<FightModePuzzleSequencer>(s =>
            {
                Set(s, "punchBlock", punch);
                Set(s, "fightUI", fightUI);
                Set(s, "robe", robe);
                Set(s, "robedButler", butler);
            });
            // Before contact, the walk mode must be shown and the fight mode hidden.
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && game.gameObject.activeSelf, 600));
            Player.Run(60);
            Assert.True(walkMode.activeSelf);
            Assert.False(fightMode.activeSelf);
            DragBlock(walk, walkSlot);
            // The drop must have seated the walk block in the walk slot.
            Assert.Same(walk, walkSlot.Block);
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);

            Buttons.Hold("MoveRight");
            // Holds MoveRight for up to 300 frames until the enemy is fighting; a failure reports
            // where Willie ended up.
            Assert.True(Player.RunUntil(() => enemy.Fighting, 300), "willie at " + body.transform.position);
            Buttons.Release("MoveRight");
            // Two frames after release the slot modes must have swapped, with the fight UI still
            // hidden.
            Player.Run(2);
            Assert.False(walkMode.activeSelf);
            Assert.True(fightMode.activeSelf);
            Assert.False(fightUI.activeSelf);

            // Five Confirm presses, 6 frames apart, make 30 frames of fighting; the test expects
            // the brawler out and the walk mode back.
            for (int i = 0; i < 5; i++)
            {
                Buttons.Press("Confirm");
                Player.Run(6);
            }
            Assert.False(enemy.Fighting);
            Assert.True(walkMode.activeSelf);
            Assert.False(fightMode.activeSelf);
            Assert.True(butler.activeSelf && !robe.activeSelf);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        /// <summary>A fighter entity of the in-screen game at x, holding its fighter (body, markers, stats) at its local origin.</summary>
        private static T FighterOnScreen<T>(string id, float x, float health, bool active = true) where T : FighterEntity
        {
            GameObject entityObject = new GameObject(id);
            // The entity stays inactive until the caller activates it, so the fighter and entity
            // wake only after all fields below are set.
            entityObject.SetActive(false);
            entityObject.transform.position = new Vector3(x, 100f, 0f);
            GameObject root = new GameObject(id + "Fighter");
            // Passing false to SetParent puts the fighter root at the entity's local origin, which
            // is world (x, 100). The active flag lets Shinobee and Irving start hidden.
            root.SetActive(active);
            root.transform.SetParent(entityObject.transform, false);
            GameObject body = new GameObject("Body");
            body.transform.SetParent(root.transform, false);
            Animator anim = body.AddComponent<Animator>();
            body.AddComponent<FlashbackFighter.HittableCharacterAnimationController>();
            Sprite("Sprite", body.transform);
            root.AddComponent<LerpPosition>();
            // The fighter sits on the root, beside the LerpPosition; its animator is on the Body
            // child.
            FlashbackFighter.ExternallyControlledFighter fighter = root.AddComponent<FlashbackFighter.ExternallyControlledFighter>();
            fighter.anim = anim;
            // The hand, foot and block markers all point at the one Body transform.
            fighter.handHitMarker = fighter.footHitMarker = fighter.blockMarker = body.transform;
            // Every fighter gets base attack damage 10, move speed 3 and attack range 3; only
            // maxHealth differs between them.
            fighter.damageStats = new FlashbackFighter.DamageStats { BaseAttackDamage = 10f };
            fighter.moveSpeed = 3f;
            fighter.attackRange = 3f;
            Set(fighter, "maxHealth", health);
            // The entity goes on the outer object and is tied to the fighter through its id and
            // controller.
            T entity = entityObject.AddComponent<T>();
            entity.id = id;
            entity.controller = fighter;
            return entity;
        }

        /// <summary>
        /// Adds a T to a new, active object with the given name.
        /// </summary>
        private static T Make<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        /// <summary>
        /// Builds the same single instruction that Block gives a block, for the instruction
        /// senders' lists.
        /// </summary>
        private static CodeInstruction Instruction(string entity, Verb verb)
        {
            return new CodeInstruction { entity = new CodeEntity { id = entity }, verb = verb };
        }

        /// <summary>What the fighter programming scene holds, built by <see cref="FighterScene"/>.</summary>
        private class FighterSceneObjects
        {
            public SteambotEntity willie;
            public FighterEntity shinobi, shinobee, irving;
            /// <summary>
            /// block2 holds the Block verb; the sequencer receives punch as block1 and ultimate as
            /// block3.
            /// </summary>
            public CodeBlock punch, block2, taunt, opponentPunch, ultimate;
            /// <summary>
            /// slot answers Confirm, slot2 MoveLeft, slot3 EnterDoor, and aiSlot the AI button.
            /// </summary>
            public CodeSlot slot, slot2, aiSlot, slot3;
            public GamePanel game;
            public FPPForumPost post;
            public LerpPosition positioner;
            public FighterPuzzleSequencer sequencer;
            public Transform endMarker;
        }

        /// <summary>
        /// The fighter programming scene: the steambot Willie against Shinobi, then Shinobee and Irving (hidden),
        /// the code panel (Willie's punch, block, taunt and ultimate blocks with their slots, and the opponent's
        /// punch with the AI slot that the opponents' instruction senders react to), the health bars, the forum
        /// post and the sequencer with its four goals.
        /// </summary>
        private static FighterSceneObjects FighterScene()
        {
            Player.OpenScene("fpp_fighter");
            CodeCameras();
            Tools();
            // The dialogue handler is set neither to zoom nor to move during dialogue.
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            GameObject healthBars = new GameObject("HealthBars");
            // Inactive until its three bars, opponent name and portraits are set, so HealthBarUI
            // wakes with them.
            healthBars.SetActive(false);
            FlashbackFighter.HealthBarUI bars = healthBars.AddComponent<FlashbackFighter.HealthBarUI>();
            // Each bar name is both the object's name and the HealthBarUI field it fills, and each
            // bar gets its own top layer.
            foreach (string bar in new[] { "playerHealthBar", "opponentHealthBar", "opponentManaBar" })
            {
                LayeredHealthBar layered = Make<LayeredHealthBar>(bar);
                Set(layered, "topLayer", new GameObject(bar + "Top").transform);
                Set(bars, bar, layered);
            }
            Set(bars, "opponentName", Make<TMPro.TextMeshPro>("OpponentName"));
            Set(bars, "opponentPortraits", new GameObject("Portraits").transform);
            healthBars.SetActive(true);
            // Calls GameObject's non-public static CreatePrefab by reflection, fills the
            // HitEffect's anim and two particle systems, then stores the object in HitEffect's
            // private static loadedPrefab field.
            GameObject effect = (GameObject)typeof(GameObject).GetMethod("CreatePrefab", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "HitEffect" });
            FlashbackFighter.HitEffect hit = effect.AddComponent<FlashbackFighter.HitEffect>();
            Set(hit, "anim", effect.AddComponent<Animator>());
            Set(hit, "particles", effect.AddComponent<ParticleSystem>());
            Set(hit, "breakParticles", effect.AddComponent<ParticleSystem>());
            typeof(FlashbackFighter.HitEffect).GetField("loadedPrefab", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, effect);

            FighterSceneObjects s = new FighterSceneObjects();
            // Health is 30 for Willie, 10 for Shinobi, 30 for Shinobee and 100 for Irving.
            // Shinobee's and Irving's fighter roots start inactive, and the tests expect the
            // sequencer to bring each in later.
            s.willie = FighterOnScreen<SteambotEntity>("willie", -1f, 30f);
            s.shinobi = FighterOnScreen<FighterEntity>("shinobi", 1f, 10f);
            s.shinobee = FighterOnScreen<FighterEntity>("shinobee", 1f, 30f, false);
            s.irving = FighterOnScreen<FighterEntity>("irving", 1f, 100f, false);
            // Irving's HumanDialogue sits on his fighter's Body, the animator's object, at its
            // local origin.
            Make<HumanDialogue>("Irving").transform.SetParent(s.irving.controller.anim.transform, false);
            foreach (FighterEntity opponent in new[] { s.shinobi, s.shinobee, s.irving })
            {
                // Every opponent faces Willie's fighter, while Willie starts facing Shinobi; the
                // later test expects Willie's opponent to move on to Shinobee.
                opponent.opponent = s.willie.controller;
            }
            s.willie.opponent = s.shinobi.controller;
            GameObject panel = CodePanelObject();
            s.punch = Block(panel.transform, "Punch", -3f, -3f, "willie", Verb.Punch);
            s.slot = Slot(panel.transform, "Button A", 3f, -3f, MappedButton.Confirm);
            s.block2 = Block(panel.transform, "Block", -1f, -3f, "willie", Verb.Block);
            s.slot2 = Slot(panel.transform, "Button B", 1f, -3f, MappedButton.MoveLeft);
            // Block and its MoveLeft slot start hidden; the later test expects both shown once the
            // WillieBlock phase begins.
            s.block2.gameObject.SetActive(false);
            s.slot2.gameObject.SetActive(false);
            // Taunt is on the upper row at y -1.2 and shown from the start; Ultimate and its
            // EnterDoor slot start hidden.
            s.taunt = Block(panel.transform, "Taunt", -6f, -1.2f, "willie", Verb.Taunt);
            s.ultimate = Block(panel.transform, "Ultimate", -3f, -1.2f, "willie", Verb.Ultimate);
            s.slot3 = Slot(panel.transform, "Button C", 3f, -1.2f, MappedButton.EnterDoor);
            s.ultimate.gameObject.SetActive(false);
            s.slot3.gameObject.SetActive(false);
            // The opponent's punch targets the id shinobi and is meant for the AI slot at x 6.
            s.opponentPunch = Block(panel.transform, "OpponentPunch", -6f, -3f, "shinobi", Verb.Punch);
            s.aiSlot = Slot(panel.transform, "AISlot", 6f, -3f, MappedButton.AI);
            GameObject aiObject = new GameObject("AI");
            // The AI object stays inactive until its timer text and its single AI slot are set;
            // Willie's entity is then pointed at it as slotAI.
            aiObject.SetActive(false);
            aiObject.AddComponent<SpriteRenderer>();
            aiObject.AddComponent<AnimatingSprite>();
            CodeSlotAI ai = aiObject.AddComponent<CodeSlotAI>();
            Set(ai, "timerText", aiObject.AddComponent<TextMesh>());
            Set(ai, "aiSlots", new List<CodeSlot> { s.aiSlot });
            aiObject.SetActive(true);
            Set(s.willie, "slotAI", ai);
            FinishPanel(panel);
            // Shinobi gets a sender with a Block instruction and Shinobee one with a Punch
            // instruction, each addressed to its own id and tied to the same slot AI. Irving gets
            // none.
            foreach ((FighterEntity receiver, Verb verb) in new[] { (s.shinobi, Verb.Block), (s.shinobee, Verb.Punch) })
            {
                FighterInstructionSender sender = receiver.gameObject.AddComponent<FighterInstructionSender>();
                Set(sender, "aiToReactTo", ai);
                Set(sender, "receiver", receiver);
                Set(sender, "instructions", new List<CodeInstruction> { Instruction(receiver.id, verb) });
            }
            // The entities were held inactive by FighterOnScreen and wake here, after the AI and
            // senders are attached, and before Screen puts them under the game panel.
            foreach (FighterEntity fighter in new FighterEntity[] { s.willie, s.shinobi, s.shinobee, s.irving })
            {
                fighter.gameObject.SetActive(true);
            }
            s.game = Screen(s.willie, s.shinobi, s.shinobee, s.irving);

            GameObject postObject = new GameObject("ForumPost");
            // The post stays inactive until its positioner, avatar renderer and four texts are
            // set. Each text object's name matches the FPPForumPost field it fills.
            postObject.SetActive(false);
            s.post = postObject.AddComponent<FPPForumPost>();
            s.positioner = new GameObject("Post").AddComponent<LerpPosition>();
            s.positioner.transform.SetParent(postObject.transform);
            Set(s.post, "positioner", s.positioner);
            Set(s.post, "usernameSR", Sprite("Avatar", s.positioner.transform).GetComponent<SpriteRenderer>());
            foreach (string text in new[] { "usernameText", "commentText", "objectiveText", "postsText" })
            {
                Set(s.post, text, Make<TMPro.TextMeshPro>(text));
            }
            postObject.SetActive(true);

            s.endMarker = new GameObject("EndMarker").transform;
            // The end marker is at x 0 on the game screen's height; the ultimate test expects
            // Willie's charge to carry him past it.
            s.endMarker.position = new Vector3(0f, 100f, 0f);
            s.sequencer = Sequencer<FighterPuzzleSequencer>(q =>
            {
                Set(q, "endUltimateMarker", s.endMarker);
                Set(q, "playerFighter", s.willie);
                Set(q, "fighter1", s.shinobi);
                Set(q, "fighter2", s.shinobee);
                Set(q, "fighter3", s.irving);
                Set(q, "block1", s.punch);
                Set(q, "block2", s.block2);
                Set(q, "slot2", s.slot2);
                Set(q, "block3", s.ultimate);
                Set(q, "slot3", s.slot3);
                // The posts' objectives appear in this order, as the tests' DismissPost calls
                // expect, starting with Make Willie lose after Shinobi's knockout.
                Set(q, "forumPosts", new List<ForumPostInfo>
                {
                    new ForumPostInfo { username = "gitgud", posts = 12, comment = "too easy", objective = "Make Willie lose" },
                    new ForumPostInfo { username = "blocky", posts = 3, comment = "no blocks?", objective = "Make Willie block" },
                    new ForumPostInfo { username = "rude", posts = 40, comment = "so rude", objective = "Make Willie taunt" },
                    new ForumPostInfo { username = "steamy", posts = 7, comment = "ultimate when", objective = "Use the ultimate" },
                });
                // Added to the list Sequencer created, this sequence runs the CommenceFight
                // coroutine once the intro completes.
                q.sequences.Add(new CodePuzzleSequencer.Sequence
                {
                    id = "fight",
                    trigger = CodePuzzleSequencer.TriggerType.OnIntroComplete,
                    result = CodePuzzleSequencer.Result.CustomCoroutine,
                    coroutineId = "CommenceFight",
                });
            });
            return s;
        }

        private static string Phase(FighterSceneObjects s)
        {
            // Reads the sequencer's private phase field by reflection and returns it as text,
            // which the tests compare with names such as MakeWillieLose.
            return typeof(FighterPuzzleSequencer).GetField("phase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.sequencer).ToString();
        }

        private static string Objective(FighterSceneObjects s)
        {
            // Reads the text of the post's private objectiveText field.
            return ((TMPro.TextMeshPro)typeof(FPPForumPost).GetField("objectiveText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.post)).text;
        }

        private static string OpponentName()
        {
            // Reads the opponent name text from the HealthBarUI instance; the tests expect it in
            // capitals, such as SHINOBEE.
            return ((TMPro.TextMeshPro)typeof(FlashbackFighter.HealthBarUI).GetField("opponentName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(FlashbackFighter.HealthBarUI.instance)).text;
        }

        /// <summary>Waits for the goal's forum post to pause the game, checks its objective and dismisses it with Confirm.</summary>
        private static void DismissPost(FighterSceneObjects s, string objective)
        {
            // Allows 600 frames for the post to show and pause the game, then waits 120 frames
            // before Confirm. Up to 120 more frames are allowed for the game to unpause, then 2
            // frames to settle.
            Assert.True(Player.RunUntil(() => s.positioner.gameObject.activeSelf && s.game.Paused, 600), string.Join("\n", Player.Errors));
            Assert.Equal(objective, Objective(s));
            Player.Run(120);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !s.game.Paused, 120));
            Player.Run(2);
        }

        /// <summary>Moves the cursor up onto the game screen so the game runs.</summary>
        private static void LookAtGame()
        {
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);
        }

        /// <summary>Presses the button every 20 frames until the fighter is knocked out.</summary>
        private static void PressUntilKnockedOut(string button, FighterEntity fighter)
        {
            // At most 40 presses, 20 frames apart, so up to 800 frames; the loop stops early once
            // the fighter is down.
            for (int i = 0; i < 40 && !fighter.controller.KnockedOut; i++)
            {
                Buttons.Press(button);
                Player.Run(20);
            }
            Assert.True(fighter.controller.KnockedOut, fighter.id + " still up\n" + string.Join("\n", Player.Errors));
        }

        [Fact]
        public void FighterSceneGivesThePunchBlockAndAKnockoutOfTheOpponentPostsTheNextGoalDismissedByConfirm()
        {
            FighterSceneObjects s = FighterScene();
            // One frame in, the punch block is still hidden; the test expects it within 900 frames
            // and pausing allowed within 120 more.
            Player.Run(1);
            Assert.False(s.punch.gameObject.activeSelf);
            Assert.True(Player.RunUntil(() => s.punch.gameObject.activeSelf, 900), string.Join("\n", Player.Errors));
            Assert.True(Player.RunUntil(() => s.game.CanPause, 120));
            DragBlock(s.punch, s.slot);
            // The drop must have seated the punch block in the Confirm slot.
            Assert.Same(s.punch, s.slot.Block);
            LookAtGame();

            PressUntilKnockedOut("Confirm", s.shinobi);
            DismissPost(s, "Make Willie lose");
            // After the first post is dismissed, its positioner sits at local y 1.7. Shinobi is up
            // again, Block is still hidden and the phase has moved to MakeWillieLose.
            Assert.Equal(1.7f, s.positioner.LocalPosition.y, 2);
            Assert.False(s.shinobi.controller.KnockedOut);
            Assert.True(s.shinobi.controller.gameObject.activeSelf);
            Assert.False(s.block2.gameObject.activeSelf);
            Assert.Equal("MakeWillieLose", Phase(s));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void FighterSceneLaterGoalsLoseThenBlockThenTauntThenTheUltimateChargeEndsTheScene()
        {
            FighterSceneObjects s = FighterScene();
            Player.Run(1);
            // The same start as the first fighter test, with both waits joined under one
            // 1100-frame cap.
            Assert.True(Player.RunUntil(() => s.punch.gameObject.activeSelf && s.game.CanPause, 1100));
            DragBlock(s.punch, s.slot);
            LookAtGame();
            PressUntilKnockedOut("Confirm", s.shinobi);
            DismissPost(s, "Make Willie lose");

            // Make Willie lose: the opponent's punch goes into the AI slot, whose timer then knocks Willie out.
            DragBlock(s.opponentPunch, s.aiSlot);
            LookAtGame();
            // The AI slot's timer must knock Willie out within 900 frames.
            Assert.True(Player.RunUntil(() => s.willie.controller.KnockedOut, 900), string.Join("\n", Player.Errors));
            DismissPost(s, "Make Willie block");
            // In the WillieBlock phase, Shinobi's fighter is hidden and Shinobee's shown, and both
            // Willie and the health bar have switched to Shinobee.
            Assert.Equal("WillieBlock", Phase(s));
            Assert.True(s.block2.gameObject.activeSelf && s.slot2.gameObject.activeSelf);
            Assert.False(s.shinobi.controller.gameObject.activeSelf);
            Assert.True(s.shinobee.controller.gameObject.activeSelf);
            Assert.Same(s.shinobee.controller, s.willie.opponent);
            Assert.Equal("SHINOBEE", OpponentName());

            // Willie block: Willie blocks (MoveLeft) and punches Shinobee out while its sender strikes back.
            DragBlock(s.block2, s.slot2);
            LookAtGame();
            // Two frames after MoveLeft, Willie must be blocking.
            Buttons.Press("MoveLeft");
            Player.Run(2);
            Assert.True(s.willie.controller.Blocking);
            PressUntilKnockedOut("Confirm", s.shinobee);
            // Blocking must have kept Willie up while Shinobee went down.
            Assert.False(s.willie.controller.KnockedOut);
            DismissPost(s, "Make Willie taunt");
            Assert.Equal("WillieTaunt", Phase(s));

            // Willie taunt: the taunt takes the block's slot and drops the guard, so Shinobee knocks Willie out.
            DragBlock(s.block2, new Vector3(-1f, -1.2f, 0f));
            DragBlock(s.taunt, s.slot2);
            Assert.Same(s.taunt, s.slot2.Block);
            LookAtGame();
            // MoveLeft now runs the taunt, so Willie is not blocking; the knockout is allowed up
            // to 1800 frames.
            Buttons.Press("MoveLeft");
            Player.Run(2);
            Assert.False(s.willie.controller.Blocking);
            Assert.True(Player.RunUntil(() => s.willie.controller.KnockedOut, 1800), string.Join("\n", Player.Errors));
            DismissPost(s, "Use the ultimate");
            Assert.Equal("WillieUltimate", Phase(s));
            // In the WillieUltimate phase, Irving has replaced Shinobee and the Ultimate block and
            // its EnterDoor slot are shown.
            Assert.True(s.irving.controller.gameObject.activeSelf && !s.shinobee.controller.gameObject.activeSelf);
            Assert.True(s.ultimate.gameObject.activeSelf && s.slot3.gameObject.activeSelf);
            Assert.Equal("IRVING", OpponentName());

            // Willie ultimate: the charge (started by the animation's keyframe) carries Willie past the end marker.
            DragBlock(s.ultimate, s.slot3);
            Assert.Same(s.ultimate, s.slot3.Block);
            LookAtGame();
            // Two frames after EnterDoor, pausing and puzzles must both be off.
            Buttons.Press("EnterDoor");
            Player.Run(2);
            Assert.False(s.game.CanPause);
            Assert.False(NodesPanel.instance.PuzzlesAllowed);
            // The keyframe message is sent straight to Willie's entity object.
            s.willie.SendMessage("OnUltimateKeyframe");
            // The phase must reach EndScene within 300 frames, with Willie's fighter hidden, and
            // the scene must complete within 900 more.
            Assert.True(Player.RunUntil(() => Phase(s) == "EndScene", 300), "willie at " + s.willie.controller.transform.position);
            Assert.False(s.willie.controller.gameObject.activeSelf);
            Assert.True(Player.RunUntil(() => PuzzleScene.instance.Completed, 900), string.Join("\n", Player.Errors));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    }
}
