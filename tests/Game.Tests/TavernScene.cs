/*
 * Builds the tavern scene for tests out of plain GameObjects: characters with a body, hand, face
 * and eyes, a main camera, and a walkable first floor under a world manager. WalkableTavern
 * records each character's placement in the save file and moves the extra characters into the
 * floor. It then passes every character, the camera and the world to TavernServices, which adds
 * the selector, camera effects, door hint, dialogue handler and flashback manager. Characters,
 * camera, world, selector and hints are built inactive so their references can be wired before any
 * of their components wakes. TavernServices activates them last.
 */
using System.Collections.Generic;
using SaveLoad;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Game.Tests
{
    /// <summary>The tavern scene's objects as the tavern and story tests build them.</summary>
    public abstract partial class StandInTest
    {
        /// <summary>
        /// Creates a named object under parent and places it at (x, y, 0) relative to that parent.
        /// For example, Child(body, "Hand", 0.5f) sits half a unit right of the body.
        /// </summary>
        protected static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = new Vector3(x, y, 0f);
            return child;
        }

        /// <summary>A character as the tavern holds one: body collider, animated body with a hand, a face with blinking eyes.</summary>
        protected static Character MakeCharacter(Character.Type type, bool barkeep = false)
        {
            // The object is deactivated before any component is added, so none of them wakes until
            // every reference below is set. The caller activates it later, and TavernServices does
            // so for each character it is given.
            GameObject go = new GameObject(barkeep ? "Barkeep" : type.ToString());
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 4f);
            Character character = go.AddComponent<Character>();
            character.type = type;
            go.AddComponent<CharacterInteractable>();
            // The barkeep flag picks both the dialogue and the animation controller subclasses,
            // names the object Barkeep instead of the type, and leaves out CharacterOverlapEffect.
            HumanDialogue dialogue = barkeep ? go.AddComponent<BarkeepDialogue>() : go.AddComponent<CharacterDialogue>();
            GameObject body = Child(go, "Body");
            body.AddComponent<Animator>();
            body.AddComponent<LerpScale>();
            CharacterAnimationController anim = barkeep ? body.AddComponent<BarkeepAnimationController>() : body.AddComponent<CharacterAnimationController>();
            if (!barkeep)
            {
                go.AddComponent<CharacterOverlapEffect>();
            }
            // The hand becomes the animation controller's left hand. The pick-up test expects held
            // items to be parented to this transform.
            anim.leftHand = Child(body, "Hand", 0.5f, 0f).AddComponent<CharacterHand>();
            GameObject face = Child(body, "Face", 0f, 1.5f);
            dialogue.face = face.AddComponent<CharacterFace>();
            face.AddComponent<HeadRotator>();
            GameObject eyes = Child(face, "Eyes");
            eyes.AddComponent<SpriteRenderer>();
            dialogue.face.eyes = eyes.AddComponent<CharacterEyes>();
            // headItemMarker and layerSorter are passed to Set by name, so these strings must
            // match members of CharacterFace and Character.
            Set(dialogue.face, "headItemMarker", Child(face, "ItemMarker").transform);
            Set(character, "layerSorter", body.AddComponent<RecursiveSortingOrder>());
            // The character and its Movement are given the same controller instance.
            character.animationController = anim;
            character.Movement.animController = anim;
            return character;
        }

        /// <summary>The scene's main camera, inactive until the scene wakes.</summary>
        protected static GameObject MainCamera()
        {
            GameObject cameraObject = new GameObject("Main Camera");
            // The object is left inactive at z -10 with the MainCamera tag. Camera.main only finds
            // an enabled camera with that tag, and ClickAt relies on that lookup.
            cameraObject.SetActive(false);
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            cameraObject.AddComponent<Camera>();
            return cameraObject;
        }

        /// <summary>
        /// The walkable tavern around the given inactive camera: a first floor (x -20..20) under the world manager,
        /// the given characters there at their x (the first one selected), the extras (the barkeep) where they were
        /// built, then the tavern's services (see <see cref="TavernServices"/>).
        /// </summary>
        protected static List<Character> WalkableTavern(GameObject cameraObject, Character[] extras, params (Character.Type type, float x)[] placements)
        {
            // Event state is reset first, so dialogue events left by an earlier test do not reach
            // this scene.
            EventManager.Initialize();
            EventManager.dialogueEvents.Clear();
            GameObject worldObject = new GameObject("World");
            worldObject.SetActive(false);
            WorldManager world = worldObject.AddComponent<WorldManager>();
            GameObject floorObject = Child(worldObject, "FIRST FLOOR");
            Room floor = floorObject.AddComponent<Room>();
            floor.type = Room.Type.FirstFloor;
            floor.leftBound = Child(floorObject, "LeftBound", -20f).transform;
            floor.rightBound = Child(floorObject, "RightBound", 20f).transform;
            floor.floorHeightMarker = Child(floorObject, "Floor").transform;
            world.rooms = new List<Room> { floor };
            // placements[0] becomes the active character, so at least one placement must be given.
            // An empty array throws IndexOutOfRangeException here.
            SaveManager.saveFile.activeCharacter = placements[0].type;
            List<Character> characters = new List<Character>();
            foreach (var placement in placements)
            {
                characters.Add(MakeCharacter(placement.type));
                // Characters are not moved here. Each one's x goes into the save file as a
                // RoomPlacement on FIRST FLOOR with y 0, and the scene places them from it once it
                // wakes.
                SaveManager.saveFile.characterRoomPlacements.Add(new RoomPlacement { character = placement.type, roomName = "FIRST FLOOR", position = new Vector2(placement.x, 0f) });
            }
            // A null extras array counts as none. Extras skip the save: currentRoom is set
            // directly and SetParent keeps their world position, so they stay where they were
            // built.
            foreach (Character extra in extras ?? new Character[0])
            {
                extra.currentRoom = floor;
                extra.transform.SetParent(floor.transform, true);
                characters.Add(extra);
            }
            TavernServices(characters, cameraObject, worldObject);
            return characters;
        }

        /// <summary>
        /// The character selector, the camera's effects (fade screen) and follower, the door hint, the dialogue
        /// handler and the flashback manager; then the characters, camera and world are woken in scene order.
        /// </summary>
        protected static void TavernServices(List<Character> characters, GameObject cameraObject, GameObject worldObject)
        {
            GameObject selectorObject = new GameObject("CharacterSelector");
            selectorObject.SetActive(false);
            CharacterSelector selector = selectorObject.AddComponent<CharacterSelector>();
            // The selector gets its own copy of the list, so later changes to the returned list do
            // not reach it.
            Set(selector, "characters", new List<Character>(characters));
            GameObject pointer = Child(selectorObject, "SelectionPointer");
            pointer.AddComponent<Animator>();
            Set(selector, "selectionPointer", pointer.transform);
            Set(selector, "portraits", new GameObject("Portraits").AddComponent<CharacterSelectionPortraits>());

            // Deactivated again in case the caller passed an active camera, so the components
            // added below do not wake before their members are set.
            cameraObject.SetActive(false);
            ScreenEffects effects = cameraObject.AddComponent<ScreenEffects>();
            cameraObject.AddComponent<ColorCorrectionCurves>().enabled = false;
            GameObject fade = Child(cameraObject, "Fade");
            fade.AddComponent<SpriteRenderer>();
            // The Fade child's LinearLerpAlpha becomes the fade screen. MakeTavern finds this
            // child by the name Fade to read the alpha of its SpriteRenderer.
            Set(effects, "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            Set(cameraObject.AddComponent<TavernCameraController>(), "lightCamera", Child(cameraObject, "LightCamera").AddComponent<Camera>());

            GameObject hints = new GameObject("ControlsHints");
            hints.SetActive(false);
            Set(hints.AddComponent<ControlsHintManager>(), "enterDoorHint", Child(hints, "EnterDoorHint").AddComponent<ControlsHint>());
            // These two objects are created active, so they wake at once, before everything woken
            // below.
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            new GameObject("FlashbackManager").AddComponent<FlashbackManager>();

            // Wake order is the characters first, then the selector that lists them, then the
            // camera and world, and the hints last.
            foreach (Character character in characters)
            {
                character.gameObject.SetActive(true);
            }
            selectorObject.SetActive(true);
            cameraObject.SetActive(true);
            worldObject.SetActive(true);
            hints.SetActive(true);
        }
    }
}
