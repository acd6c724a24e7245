/*
 * Builds first-person chapter scenes for tests out of bare GameObjects: a code-puzzle screen with
 * a draggable block and a button slot, a platformer level, a first-person rig, and a floor grid
 * with units for grid tactics. Most builders keep their root object inactive while they add
 * components and fill fields through Set, then activate it, so the components wake with those
 * fields already in place. The builders return the pieces the tests drive. DragBlock and Pixel
 * turn world points seen by the code camera into positions for the simulated mouse.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackFPP;
using FlashbackSorceress;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The first-person chapter's code-puzzle screens as the FPP tests build them (its RPG battle on the sorceress battle).</summary>
    public abstract class FppTest : SorceressTest
    {
            /// <summary>A game-screen entity that keeps the verbs it is sent.</summary>
        protected class RecordingEntity : GameEntity
        {
            /// <summary>
            /// Holds the verb of every instruction received, in arrival order. ProcessInstruction
            /// records the verb without passing it on to the base entity, so a test sees exactly
            /// which verbs a slot sent.
            /// </summary>
            public readonly List<Verb> verbs = new List<Verb>();

            public override void ProcessInstruction(CodeInstruction instruction)
            {
                verbs.Add(instruction.verb);
            }
        }

        /// <summary>
        /// A programming puzzle scene: the code camera with the Cursor, the game screen above y 0 with a
        /// "player" entity, and below it the code panel with a fixed "Jump" block at (-3,-3) and a
        /// Confirm slot "Button A" at (3,-3); the sequencer is added by the caller, last.
        /// </summary>
        protected static CodeBlock CodeScene(out CodeSlot slot, out RecordingEntity entity, System.Action<Transform> fillScreen = null, bool battleSlot = false)
        {
            // The code camera sits 10 units back on z at the origin, and Pixel relies on that
            // placement when it turns world points into mouse pixels.
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            // ScreenEffects gets its fade from a child sprite carrying a LinearLerpAlpha, assigned
            // before the camera's components run.
            GameObject fade = Sprite("Fade", camera.transform);
            Set(camera.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            camera.gameObject.AddComponent<FPPCodeCameraController>();
            AddCursor();

            GameObject gameCamera = new GameObject("GameCamera");
            // The game camera is held inactive until backgroundAnim is set, so its controller's
            // Awake and OnEnable already see that field. It sits at y 100, 10 units back from the
            // game screen, in the same way the code camera sits back from the origin.
            gameCamera.SetActive(false);
            gameCamera.transform.position = new Vector3(0f, 100f, -10f);
            gameCamera.AddComponent<Camera>();
            Animation background = new GameObject("Background").AddComponent<Animation>();
            Sprite("mask", background.transform);
            Set(gameCamera.AddComponent<FPPGameCameraController>(), "backgroundAnim", background);
            gameCamera.SetActive(true);

            GameObject screen = new GameObject("GamePanel");
            // The game screen is filled while it is inactive: first the player entity at y 100 in
            // front of the game camera, then whatever fillScreen adds, such as PlatformerLevel.
            // Only after that does any of it wake.
            screen.SetActive(false);
            GamePanel gamePanel = screen.AddComponent<GamePanel>();
            Set(gamePanel, "panelEdgeMarker", new GameObject("Edge").transform);
            Set(gamePanel, "screenFlash", Sprite("Flash", screen.transform).AddComponent<LerpAlpha>());
            Set(gamePanel, "loadingUI", new GameObject("Loading"));
            Set(gamePanel, "pauseUI", new GameObject("PauseUI").AddComponent<Animator>());
            entity = new GameObject("Player").AddComponent<RecordingEntity>();
            // This id matches the entity id in the block's fixed instruction below, and that
            // shared id is how the Jump reaches this entity in the tests.
            entity.id = "player";
            entity.transform.SetParent(screen.transform);
            entity.transform.position = new Vector3(0f, 100f, 0f);
            // A null fillScreen leaves the player entity alone on the screen.
            fillScreen?.Invoke(screen.transform);
            screen.SetActive(true);

            new GameObject("NodesPanel").AddComponent<NodesPanel>();
            new GameObject("InputListener").AddComponent<InputListener>();
            // The console's text sits on a child object, and the tests read it later through
            // GetComponentInChildren.
            GameObject console = new GameObject("Console");
            console.AddComponent<AutoScrollText>();
            new GameObject("ConsoleText").AddComponent<TMPro.TextMeshPro>().transform.SetParent(console.transform);
            console.AddComponent<CodeConsole>();

            GameObject panel = new GameObject("CodePanel");
            // The panel stays inactive until its block, slot and manager are in place. Its
            // children get world positions after parenting, so the block and slot end up at
            // (-3,-3) and (3,-3) whatever the panel's own position.
            panel.SetActive(false);
            panel.transform.SetParent(new GameObject("CodeScreen").transform);
            panel.transform.position = new Vector3(0f, -3f, 0f);
            GameObject transition = new GameObject("Transition");
            transition.AddComponent<LerpPosition>();
            transition.AddComponent<LerpScale>();
            Set(panel.AddComponent<CodePanel>(), "codeblockTransition", transition);
            GameObject blockObject = new GameObject("Jump");
            blockObject.transform.SetParent(panel.transform);
            blockObject.transform.position = new Vector3(-3f, -3f, 0f);
            // The 1.5 by 1.5 collider lets a mouse press at Pixel(-3,-3) land on the block.
            blockObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            Sprite("EditIcon", blockObject.transform);
            Sprite("Border", blockObject.transform);
            CodeBlock block = blockObject.AddComponent<CodeBlock>();
            // The icon list is given empty rather than left unset.
            Set(block, "icons", new System.Collections.Generic.List<CodeBlock.ConditionalIcon>());
            Set(block, "disconnectedIcon", Sprite("Disconnected", blockObject.transform).GetComponent<SpriteRenderer>());
            Set(block, "defaultIcon", Sprite("Icon", blockObject.transform).GetComponent<SpriteRenderer>());
            // With fixed instructions on, the block carries one Jump for the "player" entity from
            // the start. The nodes test turns this off so the instruction comes from a drawn line
            // instead.
            block.useFixedInstructions = true;
            block.fixedInstructions.Add(new CodeInstruction { entity = new CodeEntity { id = "player" }, verb = Verb.Jump });
            GameObject slotObject = new GameObject("Button A");
            slotObject.transform.SetParent(panel.transform);
            slotObject.transform.position = new Vector3(3f, -3f, 0f);
            slotObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            Sprite("Border", slotObject.transform);
            // battleSlot picks the BattleCodeSlot subclass, and a plain CodeSlot otherwise. Either
            // way the slot is mapped to Confirm on button down, so a Confirm press fires whatever
            // block the slot holds.
            slot = battleSlot ? slotObject.AddComponent<BattleCodeSlot>() : slotObject.AddComponent<CodeSlot>();
            Set(slot, "mappedButton", MappedButton.Confirm);
            Set(slot, "inputType", InputType.Down);
            // The blocks manager is added last, once the block and slot exist under the panel, and
            // then the whole panel wakes together.
            Set(panel.AddComponent<CodeBlocksManager>(), "slotModes", new System.Collections.Generic.List<GameObject>());
            panel.SetActive(true);
            return block;
        }

        /// <summary>Presses on the block, drags it with the mouse in small steps onto the slot and lets go.</summary>
        protected static void DragBlock(CodeBlock block, CodeSlot slot)
        {
            DragBlock(block, slot.transform.position);
        }

        /// <summary>Presses on the block, drags it with the mouse in small steps to the point and lets go.</summary>
        protected static void DragBlock(CodeBlock block, Vector3 to)
        {
            Vector3 from = block.transform.position;
            // The press starts on the block's own pixel so that the hold grabs the block.
            Mouse.Position = Pixel(from.x, from.y);
            Player.Run(2);
            Buttons.Hold("Confirm");
            Player.Run(1);
            // Thirty steps of 1/30 each end exactly on the target. From the block at (-3,-3) to
            // the slot at (3,-3), step 15 is (0,-3), which Pixel maps to (960, 216).
            for (int step = 1; step <= 30; step++)
            {
                Vector3 at = Vector3.Lerp(from, to, step / 30f);
                Mouse.Position = Pixel(at.x, at.y);
                Player.Run(1);
            }
            // Release happens at the target point. The two runs after it come before the caller's
            // asserts.
            Buttons.Release("Confirm");
            Player.Run(2);
        }

        /// <summary>Screen pixel of a world point seen by the code camera (size 5 at the origin).</summary>
        protected static Vector3 Pixel(float x, float y)
        {
            // 960 and 540 are the centre of a 1920 by 1080 screen. A size-5 orthographic camera
            // shows 10 units over 1080 pixels, so one unit is 108 pixels: Pixel(3,-3) gives (1284,
            // 216). This holds only while the camera stays at the origin.
            return new Vector3(960f + x * 108f, 540f + y * 108f, 0f);
        }

        /// <summary>
        /// Creates an empty named object with a SpriteRenderer. SetParent with false keeps its
        /// local pose under the parent, and a null parent leaves it at the root.
        /// </summary>
        protected static GameObject Sprite(string name, Transform parent)
        {
            GameObject sprite = new GameObject(name);
            sprite.transform.SetParent(parent, false);
            sprite.AddComponent<SpriteRenderer>();
            return sprite;
        }

        /// <summary>The platformer character "irving" on a floor of the game screen, driven from code, and the goal flag at x 3.</summary>
        protected static void PlatformerLevel(Transform screen)
        {
            GameObject floor = new GameObject("Floor");
            floor.transform.SetParent(screen);
            // The floor's top is at 98.5 + 0.5 = 99. Irving's 2-high collider is centred at y 100,
            // so his feet are at 99 and he starts standing on the floor.
            floor.transform.position = new Vector3(0f, 98.5f, 0f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(30f, 1f);
            GameObject body = new GameObject("Irving");
            body.SetActive(false);
            body.transform.SetParent(screen);
            body.transform.position = new Vector3(-2f, 100f, 0f);
            body.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            // ~0 sets every bit of the mask, so the controller collides with objects on any layer.
            body.AddComponent<Prime31.CharacterController2D>().platformMask = ~0;
            body.AddComponent<Animator>();
            FlashbackPlatformer.PlatformerController controller = body.AddComponent<FlashbackPlatformer.PlatformerController>();
            Set(controller, "inputControlled", false);
            PlatformerEntity entity = body.AddComponent<PlatformerEntity>();
            entity.id = "irving";
            // The entity is marked as the main character and given its controller before the body
            // wakes.
            Set(entity, "isMainCharacter", true);
            Set(entity, "controller", controller);
            body.SetActive(true);
            GameObject goal = new GameObject("Goal");
            goal.transform.SetParent(screen);
            goal.transform.position = new Vector3(3f, 100f, 0f);
            BoxCollider2D flag = goal.AddComponent<BoxCollider2D>();
            // The goal is a 1 by 3 trigger at x 3. Irving's collider spans x -2.5 to -1.5 and the
            // flag spans 2.5 to 3.5, so he has to move to reach it.
            flag.size = new Vector2(1f, 3f);
            flag.isTrigger = true;
            goal.AddComponent<GoalEntity>().id = "goal";
        }

        /// <summary>The first-person player with its perspective camera and the 3D cursor before it.</summary>
        protected static FirstPersonController Rig()
        {
            GameObject player = new GameObject("Player");
            // The player is built inactive so that FirstPersonController wakes with its view
            // already set.
            player.SetActive(false);
            player.AddComponent<CharacterController>();
            FirstPersonController controller = player.AddComponent<FirstPersonController>();
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.orthographic = false;
            camera.tag = "MainCamera";
            camera.transform.SetParent(player.transform);
            // The camera sits 0.6 above the player's origin. Tests put their targets at y 0.6 so
            // that those targets lie level with the view.
            camera.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            GameObject fade = Sprite("FadeScreen", camera.transform);
            Set(camera.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            camera.gameObject.AddComponent<FPPCameraController>();
            Set(controller, "view", camera.transform);
            GameObject cursor = new GameObject("Cursor3D");
            cursor.SetActive(false);
            cursor.transform.SetParent(camera.transform);
            // Cursor3D hangs 1 unit in front of the camera and moves with it. Its VisibleCursor is
            // a separate root object.
            cursor.transform.localPosition = new Vector3(0f, 0f, 1f);
            cursor.AddComponent<Cursor3D>().visibleCursor = new GameObject("VisibleCursor").AddComponent<VisibleCursor>();
            cursor.SetActive(true);
            player.SetActive(true);
            return controller;
        }

        /// <summary>
        /// Builds an inactive unit named id, with an Art child under parent, placed at the world
        /// position given; the caller activates it. friendly, move and health go into the stats,
        /// with id and health each passed at two positions.
        /// </summary>
        protected static T GridUnit<T>(string id, Transform parent, Vector3 position, bool friendly, int move, int health) where T : FlashbackSurvivor.Unit
        {
            GameObject body = new GameObject(id);
            body.SetActive(false);
            // SetParent with false is followed by a world position, so the unit lands at position
            // whatever the parent's pose.
            body.transform.SetParent(parent, false);
            body.transform.position = position;
            GameObject art = new GameObject("Art");
            art.transform.SetParent(body.transform, false);
            art.AddComponent<SpriteRenderer>();
            art.AddComponent<Animator>();
            art.AddComponent<MaterialSwapper>();
            T unit = body.AddComponent<T>();
            // The animation controller lives on the Art child, next to the Animator and
            // MaterialSwapper it sits with.
            unit.anim = art.AddComponent<FlashbackSurvivor.SurvivorAnimationController>();
            unit.stats = new FlashbackSurvivor.UnitStats(friendly, false, id, id, move, 1, 1, health, 0, health, new List<FlashbackSurvivor.StatusEffect>(), 0, 0);
            return unit;
        }

        /// <summary>
        /// The turn banner and a one-tile-wide floor grid of the given length along z (tiles 2 apart), as the
        /// chapter's grid-tactics room holds them.
        /// </summary>
        protected static FlashbackSurvivor.GridManager FloorGrid(int height)
        {
            GameObject banner = new GameObject("TurnBanner");
            banner.AddComponent<Animation>();
            Set(banner.AddComponent<FlashbackSurvivor.TurnBanner>(), "teamText", new GameObject("BannerText").AddComponent<TMPro.TextMeshPro>());
            GameObject root = new GameObject("Grid");
            // The grid root stays inactive until every tile is built, so GridBuilder and
            // GridManager wake with all tiles present and with width, height and spacing set.
            root.SetActive(false);
            root.AddComponent<FlashbackSurvivor.GridBuilder>();
            FlashbackSurvivor.GridManager grid = root.AddComponent<FlashbackSurvivor.GridManager>();
            grid.width = 1;
            grid.height = height;
            grid.spacing = 2f;
            for (int y = 0; y < height; y++)
            {
                // Tile y sits at z = y * 2, matching spacing 2: with height 4 the tiles are at z
                // 0, 2, 4 and 6. Each 2-deep collider reaches the edge of the next one, leaving no
                // gap between tiles.
                GameObject tile = new GameObject("[ 0, " + y + " ]");
                tile.transform.SetParent(root.transform);
                tile.transform.position = new Vector3(0f, 0f, y * 2f);
                tile.AddComponent<SpriteRenderer>();
                tile.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 2f);
                tile.AddComponent<FlashbackSurvivor.GridSpace>().y = y;
                tile.AddComponent<GridSpace3D>();
            }
            root.SetActive(true);
            return grid;
        }

        /// <summary>The unit manager of the grid room, with the player's team and the enemies.</summary>
        protected static FlashbackSurvivor.UnitManager GridUnits(PlayerUnit3D player, params FlashbackSurvivor.EnemyUnit[] enemies)
        {
            GameObject managerObj = new GameObject("UnitManager");
            // Both teams are set while the manager is inactive. It wakes with the player as its
            // only friendly unit, plus the given enemies, which may be none.
            managerObj.SetActive(false);
            FlashbackSurvivor.UnitManager units = managerObj.AddComponent<FlashbackSurvivor.UnitManager>();
            units.friendlyTeamName = "Player";
            units.enemyTeamName = "Enemy";
            units.team = new List<FlashbackSurvivor.Unit> { player };
            units.enemyTeam = new List<FlashbackSurvivor.EnemyUnit>(enemies);
            managerObj.SetActive(true);
            return units;
        }
    }
}
