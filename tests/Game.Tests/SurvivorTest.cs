/*
 * Builds the objects of the survivor battle and map scenes. Most objects are created inactive and
 * their private fields are wired by name through Set, so every reference is in place before Unity
 * wakes their components on activation. Battle tests call Begin to open a scene on a fresh save
 * with a camera rig, a grid and a cheat panel, while the unit manager is held inactive. They then
 * build units with MakeUnit and call Start, which hands the teams to the manager, wakes it and
 * adds the rewind tracker and the sequencer. Map tests call MapStart and then MapScene. Hover and
 * Click project world points through Camera.main, so a camera tagged MainCamera from Rig or
 * MapScene must exist first.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSurvivor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The survivor battle and map scenes' objects as the survivor tests build them.</summary>
    public abstract class SurvivorTest : StandInTest
    {
        /// <summary>
        /// World units between neighbouring tiles, shared by At, Grid and the tile colliders; at 1,
        /// grid cell (x, y) sits at world (x, y).
        /// </summary>
        private const float SPACING = 1f;

        /// <summary>The battle scene that Begin opens and Start wakes.</summary>
        protected GameObject managerObj;
        /// <summary>
        /// Added by Begin to the still-inactive managerObj; Start fills its two teams before the
        /// object is activated.
        /// </summary>
        protected UnitManager units;
        /// <summary>
        /// Built by Begin; its tile (x, y) is at At(x, y).
        /// </summary>
        protected GridManager grid;
        /// <summary>
        /// Built by Begin through Rig; Start hands it to the sequencer's camera field.
        /// </summary>
        protected SurvivorCameraController camera;

        /// <summary>Screen pixel of a world point for the camera at (0,0) with size 5.</summary>
        protected static Vector3 Screen(Vector2 world)
        {
            // Needs a camera tagged MainCamera; with Rig's camera at z -10 looking toward z 0,
            // world (0, 0) projects to the centre of the screen.
            return Camera.main.WorldToScreenPoint(new Vector3(world.x, world.y, 0f));
        }

        /// <summary>
        /// Moves the pointer onto a world point and then lets the given number of frames run, three
        /// by default, before returning.
        /// </summary>
        protected static void Hover(Vector2 world, int frames = 3)
        {
            Mouse.Position = Screen(world);
            Player.Run(frames);
        }

        /// <summary>
        /// Hovers first so the pointer rests on the target, then presses Confirm and runs two more
        /// frames before returning.
        /// </summary>
        protected static void Click(Vector2 world)
        {
            Hover(world);
            Buttons.Press("Confirm");
            Player.Run(2);
        }

        /// <summary>
        /// One logged error per line; returns an empty string when there are none.
        /// </summary>
        protected static string Errors()
        {
            return string.Join("\n", Player.Errors);
        }

        /// <summary>
        /// Gives the camera a ScreenEffects whose fade, glitch and wipe fields point at fresh
        /// objects, with the fade object carrying a SpriteRenderer beside its LinearLerpAlpha.
        /// </summary>
        protected static void Effects(GameObject camObj)
        {
            ScreenEffects effects = camObj.AddComponent<ScreenEffects>();
            GameObject fade = new GameObject("Fade");
            fade.AddComponent<SpriteRenderer>();
            Set(effects, "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            Set(effects, "glitchEffect", new GameObject("Glitch"));
            Set(effects, "wipeTransition", new GameObject("Wipe").AddComponent<Animation>());
        }

        /// <summary>
        /// Grid cell to world point, e.g. At(2, 3) is (2, 3) while SPACING is 1.
        /// </summary>
        protected static Vector2 At(int x, int y)
        {
            return new Vector2(x * SPACING, y * SPACING);
        }

        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class; if no class in the chain declares the field, it throws
        /// ArgumentException carrying the field name.
        /// </summary>
        protected static T GetField<T>(object target, string field)
        {
            System.Type type = target.GetType();
            while (type != null)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    return (T)info.GetValue(target);
                }
                type = type.BaseType;
            }
            throw new System.ArgumentException(field);
        }

        /// <summary>The overworld: the walking figure (a kinematic body, so triggers see it) on its start node, the map controller and the map camera; then the nodes wake.</summary>
        protected static PlayerMapMovement MapScene(MapNode start, params MapNode[] nodes)
        {
            // Kept inactive until the walker's start node, speed, animation and curve are set, so
            // it wakes already configured.
            GameObject playerObj = new GameObject("MapPlayer");
            playerObj.SetActive(false);
            playerObj.AddComponent<SpriteRenderer>();
            playerObj.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            playerObj.AddComponent<Rigidbody2D>().isKinematic = true;
            GameObject art = new GameObject("Art");
            art.transform.SetParent(playerObj.transform);
            Animator animator = art.AddComponent<Animator>();
            MultiDirectionalAnim anim = art.AddComponent<MultiDirectionalAnim>();
            // All three direction slots share one Animator on the child art object.
            Set(anim, "frontAnim", animator);
            Set(anim, "backAnim", animator);
            Set(anim, "sideAnim", animator);
            PlayerMapMovement walker = playerObj.AddComponent<PlayerMapMovement>();
            walker.startNode = start;
            walker.speed = 2f;
            Set(walker, "anim", anim);
            // A straight 0-to-1 curve, so smoothed progress equals raw progress.
            Set(walker, "motionSmoothCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            playerObj.SetActive(true);

            GameObject map = new GameObject("Map");
            map.AddComponent<MapController>();
            // The params array is copied into a new list; the nodes stay inactive until the end of
            // this method.
            map.AddComponent<MapNodeManager>().nodes = new List<MapNode>(nodes);

            // Built like Rig's camera, but orthographicSize is not set here, and it carries a
            // MapCameraController with mist and dust references instead of a
            // SurvivorCameraController.
            GameObject camObj = new GameObject("Main Camera");
            camObj.SetActive(false);
            Camera camera = camObj.AddComponent<Camera>();
            camera.orthographic = true;
            camObj.tag = "MainCamera";
            camObj.transform.position = new Vector3(0f, 0f, -10f);
            camObj.AddComponent<Animation>();
            Effects(camObj);
            camObj.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
            camObj.AddComponent<LerpChromaticAbberation>();
            MapCameraController mapCamera = camObj.AddComponent<MapCameraController>();
            foreach (string mist in new[] { "mist1", "mist2" })
            {
                // Each mist renderer gets a new material and goes into the MapCameraController
                // field that bears its name.
                MeshRenderer renderer = new GameObject(mist).AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material();
                Set(mapCamera, mist, renderer);
            }
            Set(mapCamera, "dustParticles", new GameObject("Dust").AddComponent<ParticleSystem>());
            camObj.SetActive(true);
            AddCursor();
            // Nodes are activated last, once the walker, map controller and camera already exist;
            // only the nodes passed in are woken, not start unless it is among them.
            foreach (MapNode node in nodes)
            {
                node.gameObject.SetActive(true);
            }
            return walker;
        }

        /// <summary>Opens the map scene on a fresh save (the save is static and outlives a test).</summary>
        protected static void MapStart()
        {
            Player.OpenScene("flashback_survivor_map");
            SceneLoader.Initialize();
            // Replaces whatever save an earlier test left in the static field.
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
        }

        protected static CheatsHandler CheatsPanel()
        {
            // Held inactive until every serialized reference below is assigned; interfaceParent is
            // a child of the panel.
            GameObject obj = new GameObject("Cheats");
            obj.SetActive(false);
            CheatsHandler cheats = obj.AddComponent<CheatsHandler>();
            GameObject parent = new GameObject("Interface");
            parent.transform.SetParent(obj.transform);
            Set(cheats, "interfaceParent", parent);
            Set(cheats, "text", new GameObject("Text").AddComponent<TMPro.TextMeshPro>());
            Set(cheats, "activeCheatsText", new GameObject("Active").AddComponent<TMPro.TextMeshPro>());
            Set(cheats, "glitchEffect", new GameObject("Glitch"));
            Set(cheats, "buttonsCanvas", new GameObject("Buttons"));
            Set(cheats, "missingCheatsText", new GameObject("Missing"));
            Set(cheats, "uiCollider", new GameObject("UICollider"));
            GameObject newUI = new GameObject("NewCheat");
            // newCheatUIPos is the LerpPosition on this same newCheatUI object.
            Set(cheats, "newCheatUI", newUI);
            Set(cheats, "newCheatUIPos", newUI.AddComponent<LerpPosition>());
            Set(cheats, "newCheatUIText", new GameObject("NewCheatText").AddComponent<TMPro.TextMeshPro>());
            obj.SetActive(true);
            return cheats;
        }

        /// <summary>A width x height grid of tiles named as GridBuilder.FindGrid looks them up.</summary>
        protected static GridManager Grid(int width, int height)
        {
            // Inactive while tiles are added, so GridBuilder and GridManager wake with all width x
            // height tiles already present.
            GameObject root = new GameObject("Grid");
            root.SetActive(false);
            root.AddComponent<GridBuilder>();
            GridManager grid = root.AddComponent<GridManager>();
            grid.width = width;
            grid.height = height;
            grid.spacing = SPACING;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Names follow the pattern "[ x, y ]", e.g. cell 2,3 becomes "[ 2, 3 ]".
                    GameObject tile = new GameObject("[ " + x + ", " + y + " ]");
                    tile.transform.SetParent(root.transform);
                    tile.transform.position = new Vector3(x * SPACING, y * SPACING, 0f);
                    tile.AddComponent<SpriteRenderer>();
                    // Collider size equals spacing, so neighbouring tiles touch without gaps or
                    // overlap.
                    tile.AddComponent<BoxCollider2D>().size = new Vector2(SPACING, SPACING);
                    GridSpace space = tile.AddComponent<GridSpace>();
                    space.x = x;
                    space.y = y;
                    space.pixelSpace = true;
                }
            }
            root.SetActive(true);
            return grid;
        }

        /// <summary>
        /// Uses id as both object name and unit id, and activates at once; unlike the other
        /// overload it adds no dialogue parts and takes no setup callback.
        /// </summary>
        protected static T MakeUnit<T>(string id, bool friendly, Vector2 pos, int move, int range, int damage, int health) where T : Unit
        {
            T unit = UnitBody<T>(id, id, friendly, pos, move, range, damage, health);
            unit.gameObject.SetActive(true);
            return unit;
        }

        /// <summary>A unit's body (collider, animated art) and stats, held inactive for the caller to finish.</summary>
        private static T UnitBody<T>(string name, string unitId, bool friendly, Vector2 pos, int move, int range, int damage, int health) where T : Unit
        {
            GameObject body = new GameObject(name);
            body.SetActive(false);
            body.transform.position = pos;
            body.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            GameObject art = new GameObject("Art");
            // worldPositionStays false keeps the art at the body's local origin, i.e. at pos.
            art.transform.SetParent(body.transform, false);
            art.AddComponent<SpriteRenderer>();
            art.AddComponent<Animator>();
            art.AddComponent<MaterialSwapper>();
            T unit = body.AddComponent<T>();
            unit.anim = art.AddComponent<SurvivorAnimationController>();
            // health is passed in two places, and each unit gets its own empty status-effect list.
            unit.stats = new UnitStats(friendly, false, unitId, unitId, move, range, damage, health, 0, health, new List<StatusEffect>(), 0, 0);
            return unit;
        }

        protected static MapNode Node(string name, int saveId, Vector2 pos, string eventId)
        {
            // Plain MapNode form of the generic builder below.
            return Node<MapNode>(name, saveId, pos, eventId);
        }

        /// <summary>
        /// Returns the node inactive with no connections; the caller links connectedNodes and wakes
        /// it, e.g. by passing it to MapScene.
        /// </summary>
        protected static T Node<T>(string name, int saveId, Vector2 pos, string eventId) where T : MapNode
        {
            GameObject obj = new GameObject(name);
            obj.SetActive(false);
            obj.transform.position = pos;
            obj.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            T node = obj.AddComponent<T>();
            node.saveLoadID = saveId;
            node.eventId = eventId;
            node.connectedNodes = new List<MapNode>();
            Set(node, "fill", new GameObject(name + "Fill").AddComponent<SpriteRenderer>());
            Set(node, "combatIcon", new GameObject(name + "Icon"));
            return node;
        }

        /// <summary>The camera rig, the game's Cursor and the scene-wide services of a battle scene.</summary>
        protected static SurvivorCameraController Rig()
        {
            GameObject camObj = new GameObject("Main Camera");
            camObj.SetActive(false);
            Camera camera = camObj.AddComponent<Camera>();
            camera.orthographic = true;
            // Size 5 at (0, 0, -10) is the camera state Screen's summary depends on.
            camera.orthographicSize = 5f;
            camObj.tag = "MainCamera";
            camObj.transform.position = new Vector3(0f, 0f, -10f);
            camObj.AddComponent<Animation>();
            Effects(camObj);
            camObj.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
            SurvivorCameraController rig = camObj.AddComponent<SurvivorCameraController>();
            // The rig's UIParent is a fresh empty transform.
            Set(rig, "UIParent", new GameObject("UI").transform);
            camObj.SetActive(true);

            Cursor cursor = AddCursor();

            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            // Both off, so dialogue does not zoom or move this camera.
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;

            GameObject banner = new GameObject("TurnBanner");
            banner.AddComponent<Animation>();
            TurnBanner turnBanner = banner.AddComponent<TurnBanner>();
            // The banner's teamText is a fresh TextMeshPro on a separate object.
            Set(turnBanner, "teamText", new GameObject("BannerText").AddComponent<TMPro.TextMeshPro>());
            return rig;
        }

        /// <summary>The rewind panel, with its reverse and confirm buttons wired as the scene wires them.</summary>
        protected static TurnTracker Tracker(out UnityEngine.UI.Button reverse, out UnityEngine.UI.Button confirmButton)
        {
            GameObject trackerObj = new GameObject("TurnTracker");
            trackerObj.SetActive(false);
            // Inactive until every reference is set, so the tracker wakes with its buttons, text
            // and reset button in place.
            TurnTracker tracker = trackerObj.AddComponent<TurnTracker>();
            Set(tracker, "interfaceParent", new GameObject("ReverseUI"));
            GameObject confirm = new GameObject("Confirm");
            confirm.AddComponent<UnityEngine.UI.Image>();
            confirmButton = confirm.AddComponent<UnityEngine.UI.Button>();
            GameObject confirmLabel = new GameObject("ConfirmText");
            // The confirm label is a child of the confirm button object.
            confirmLabel.transform.SetParent(confirm.transform);
            Set(tracker, "confirmText", confirmLabel.AddComponent<TMPro.TextMeshProUGUI>());
            reverse = new GameObject("Reverse").AddComponent<UnityEngine.UI.Button>();
            reverse.gameObject.AddComponent<UnityEngine.UI.Image>();
            UnityEngine.UI.Button forward = new GameObject("Forward").AddComponent<UnityEngine.UI.Button>();
            forward.gameObject.AddComponent<UnityEngine.UI.Image>();
            Set(tracker, "reverseButton", reverse);
            Set(tracker, "forwardButton", forward);
            Set(tracker, "glitchEffect", new GameObject("ReverseGlitch"));
            Set(tracker, "uiCollider", new GameObject("ReverseCollider"));
            GameObject reset = new GameObject("Reset");
            // At (20, 20) its default-size collider stays clear of every tile of a grid up to 20
            // by 20.
            reset.transform.position = new Vector3(20f, 20f, 0f);
            reset.AddComponent<BoxCollider2D>();
            reset.AddComponent<LerpPosition>();
            reset.AddComponent<RecursiveRendererSort>();
            // ResetTurnButton's position is the SecondaryPosition on the same object; the next
            // line fetches that same ResetTurnButton for the tracker.
            Set(reset.AddComponent<ResetTurnButton>(), "position", reset.AddComponent<SecondaryPosition>());
            Set(tracker, "resetTurnButton", reset.GetComponent<ResetTurnButton>());
            trackerObj.SetActive(true);
            // Listeners go on after activation; only reverse and confirm are wired, and the
            // forward button gets none.
            reverse.onClick.AddListener(tracker.OnReversePressed);
            confirmButton.onClick.AddListener(tracker.OnConfirmPressed);
            return tracker;
        }

        /// <summary>A unit named as its speaker id, speaking for itself (face and mouth below it).</summary>
        protected static T MakeUnit<T>(string name, string unitId, bool friendly, int x, int y, int move, int range, int damage, int health, System.Action<T> setup = null) where T : Unit
        {
            // Built inactive so the dialogue parts and the setup callback are in place before the
            // unit wakes.
            T unit = UnitBody<T>(name, unitId, friendly, new Vector2(x, y), move, range, damage, health);
            HumanDialogue speaker = unit.gameObject.AddComponent<HumanDialogue>();
            GameObject face = new GameObject("Face");
            // The face hangs under the art object the animation controller lives on, and the mouth
            // under the face.
            face.transform.SetParent(unit.anim.transform, false);
            speaker.face = face.AddComponent<CharacterFace>();
            GameObject mouth = new GameObject("Mouth");
            mouth.transform.SetParent(face.transform, false);
            speaker.mouth = mouth.AddComponent<CharacterMouth>();
            // Speaker and face share one mouth component.
            speaker.face.mouth = speaker.mouth;
            // Runs while the unit is still inactive, so changes it makes are seen when the unit
            // wakes.
            setup?.Invoke(unit);
            unit.gameObject.SetActive(true);
            return unit;
        }

        protected static TurnTracker Tracker()
        {
            // Same panel, with both buttons discarded.
            return Tracker(out _, out _);
        }

        /// <summary>Opens a battle scene on a fresh save: camera rig, Cursor, dialogue, banner, grid and cheat panel.</summary>
        protected void Begin(string scene, int width, int height)
        {
            Player.OpenScene(scene);
            SceneLoader.Initialize();
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            // Clears TurnTracker's private static preservedTurns so turns kept by an earlier test
            // do not carry into this one.
            typeof(TurnTracker).GetField("preservedTurns", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Made first so that its cancel check runs before the Cursor's click in a frame.
            managerObj = new GameObject("UnitManager");
            managerObj.SetActive(false);
            // Order: camera rig with Cursor and services, then grid, then cheat panel; the
            // UnitManager component is added last, onto the still-inactive object.
            camera = Rig();
            grid = Grid(width, height);
            CheatsPanel();
            units = managerObj.AddComponent<UnitManager>();
            units.friendlyTeamName = "Survivor";
            units.enemyTeamName = "Enemy";
        }

        /// <summary>Wakes the units and the scene's sequencer (the rewind tracker with them).</summary>
        protected T Start<T>(string nextScene, List<Unit> team, List<EnemyUnit> enemies, List<string> speakerIds, System.Action<T> setup = null) where T : SceneSequencer
        {
            // Teams are assigned before activation so the manager sees them when it wakes.
            units.team = team;
            units.enemyTeam = enemies;
            // Disabled before activation: Awake still runs when the object turns on, but Start and
            // Update wait until something enables the component.
            units.enabled = false;
            managerObj.SetActive(true);
            // The tracker is built only after the manager has woken.
            Tracker();
            GameObject seqObj = new GameObject("Sequencer");
            seqObj.SetActive(false);
            T sequencer = seqObj.AddComponent<T>();
            Set(sequencer, "camera", camera);
            Set(sequencer, "nextSceneId", nextScene);
            // immediateStart is set true here, along with the next scene id and speaker ids,
            // before the sequencer wakes.
            Set(sequencer, "immediateStart", true);
            Set(sequencer, "speakerIds", speakerIds);
            // The caller's setup runs before activation, so it can change any of these fields
            // first.
            setup?.Invoke(sequencer);
            seqObj.SetActive(true);
            return sequencer;
        }

        /// <summary>The end-turn button, off the grid.</summary>
        protected static void EndTurnButtonAt(Vector2 pos)
        {
            // Created inactive with a 1 by 1 collider and activated once its SecondaryPosition is
            // wired; pos should lie off the grid so its collider does not overlap a tile.
            GameObject obj = new GameObject("EndTurn");
            obj.SetActive(false);
            obj.transform.position = pos;
            obj.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            obj.AddComponent<RecursiveRendererSort>();
            obj.AddComponent<LerpPosition>();
            Set(obj.AddComponent<EndTurnButton>(), "position", obj.AddComponent<SecondaryPosition>());
            obj.SetActive(true);
        }
    }
}
