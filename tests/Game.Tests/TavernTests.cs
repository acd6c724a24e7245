/*
 * xUnit tests that build a fresh tavern, run frames through Player, drive input with Buttons and
 * Mouse, and check movement, selection, room changes, held items, dialogue, progress flags,
 * flashbacks and the save file. The constructor resets the static game state the tests write.
 * Dispose clears the switching flag and dialogue events before the inherited teardown. MakeTavern
 * wires two rooms, the save placements and the shared services, and returns a Tavern record the
 * tests query. Doors, slots and items are added afterwards: doors are activated by the test, items
 * by their maker, and slots are never deactivated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class TavernTests : StandInTest, IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this resets the save file, pause,
        /// switching flag, flashback queue and dialogue events before every test.
        /// </summary>
        public TavernTests()
        {
            SaveManager.saveFile = new SaveFile();
            InGameOptions.Paused = false;
            ScriptDefines.CHARACTER_SWITCHING_ENABLED = false;
            FlashbackManager.returningFromFlashback = false;
            FlashbackManager.queuedScene = null;
            EventManager.Initialize();
            EventManager.dialogueEvents.Clear();
        }

        /// <summary>
        /// Explicit implementation: it clears the switching flag and dialogue events, then calls
        /// the Dispose inherited from StandInTest.
        /// </summary>
        void IDisposable.Dispose()
        {
            ScriptDefines.CHARACTER_SWITCHING_ENABLED = false;
            EventManager.dialogueEvents.Clear();
            Dispose();
        }

        /// <summary>A room with its bounds markers and a floor marker at the given height.</summary>
        private static Room MakeRoom(string name, Room.Type type, float left, float right, float floorY, Room containing = null)
        {
            // Unlike Child, floorY sets the floor marker's local height, and containing is stored
            // as containingRoom. The guest room passes the first floor here.
            GameObject go = new GameObject(name);
            Room room = go.AddComponent<Room>();
            room.type = type;
            room.containingRoom = containing;
            room.leftBound = Child(go, "LeftBound", left).transform;
            room.rightBound = Child(go, "RightBound", right).transform;
            room.floorHeightMarker = Child(go, "Floor", 0f, floorY).transform;
            return room;
        }

        /// <summary>
        /// Holds what a test needs after MakeTavern. Get returns the first character of the given
        /// type, or null if there is none.
        /// </summary>
        private sealed class Tavern
        {
            public Room floor;
            public Room guestRoom;
            public List<Character> characters = new List<Character>();
            public CharacterSelector selector;
            public TavernCameraController camera;
            public SpriteRenderer fade;
            public WorldManager world;
            public DialogueHandler dialogue;

            public Character Get(Character.Type type)
            {
                return characters.Find(c => c.type == type);
            }
        }

        /// <summary>
        /// The tavern scene: a first floor (x -20..20, floor at 0) with a guest room behind it (x -10..16),
        /// under the world manager's object, the given characters placed by the save, the selector, the
        /// camera with its fade screen, the door hint and the dialogue handler; woken in the order
        /// the scene's script order gives.
        /// </summary>
        private static Tavern MakeTavern(Character.Type active, params (Character.Type type, string room, float x)[] placements)
        {
            Player.OpenScene("scene1");
            Tavern t = new Tavern();
            GameObject worldObject = new GameObject("World");
            worldObject.SetActive(false);
            t.world = worldObject.AddComponent<WorldManager>();
            t.floor = MakeRoom("FIRST FLOOR", Room.Type.FirstFloor, -20f, 20f, 0f);
            // The guest room lies inside the floor's bounds (-10..16 within -20..20) and names the
            // floor as its containing room. Both rooms are parented under the inactive world
            // object, so waking the world wakes them.
            t.guestRoom = MakeRoom("GUEST ROOM 1", Room.Type.GuestRoom1, -10f, 16f, 0f, t.floor);
            t.floor.transform.SetParent(t.world.transform);
            t.guestRoom.transform.SetParent(t.world.transform);
            t.world.rooms = new List<Room> { t.floor, t.guestRoom };
            // Unlike WalkableTavern, the active character is passed in separately and each
            // placement names its own room.
            SaveManager.saveFile.activeCharacter = active;
            foreach (var placement in placements)
            {
                t.characters.Add(MakeCharacter(placement.type));
                SaveManager.saveFile.characterRoomPlacements.Add(new RoomPlacement { character = placement.type, roomName = placement.room, position = new Vector2(placement.x, 0f) });
            }

            GameObject cameraObject = MainCamera();
            TavernServices(t.characters, cameraObject, worldObject);
            // TavernServices returns nothing, so its selector and dialogue handler are found
            // afterwards. FindObjectOfType only sees active objects, which they are by now.
            t.selector = UnityEngine.Object.FindObjectOfType<CharacterSelector>();
            t.camera = cameraObject.GetComponent<TavernCameraController>();
            t.fade = cameraObject.transform.Find("Fade").GetComponent<SpriteRenderer>();
            t.dialogue = UnityEngine.Object.FindObjectOfType<DialogueHandler>();
            return t;
        }

        /// <summary>A door trigger at x in the room, leading to the target room.</summary>
        private static DoorVolume MakeDoor(string name, Room room, float x, Room target)
        {
            // The door is a child of its room at x with a 2x4 trigger and the target room set. It
            // stays inactive so the test can link correspondingDoor before it wakes.
            GameObject go = Child(room.gameObject, name, x);
            go.SetActive(false);
            BoxCollider2D trigger = go.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(2f, 4f);
            trigger.isTrigger = true;
            DoorVolume door = go.AddComponent<DoorVolume>();
            Set(door, "room", target);
            return door;
        }

        /// <summary>The game's cursor on the main camera, with its visible pointer.</summary>
        /// <summary>Moves the mouse onto a world point and clicks there.</summary>
        private static void ClickAt(Vector3 world)
        {
            // Converts the world point through Camera.main, then runs two frames before pressing
            // Confirm and three frames after it.
            Mouse.Position = Camera.main.WorldToScreenPoint(world);
            Player.Run(2);
            Buttons.Press("Confirm");
            Player.Run(3);
        }

        private static ObjectSlot MakeSlot(Room room, string name, float x, float y)
        {
            // A slot with a 1x1 collider at (x, y) in the room, active as soon as it is made.
            GameObject go = Child(room.gameObject, name, x, y);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            return go.AddComponent<ObjectSlot>();
        }

        /// <summary>A hand item lying near (x, y): sprite, collider, the point it stands on, its grab particles.</summary>
        private static T MakeItem<T>(Room room, string name, float x, float y) where T : GrabbableObject
        {
            // Built inactive so the base point and grab particles are set before the item wakes.
            // The base point sits 0.25 below the item's centre. An item made near a slot at (3, 1)
            // is expected to settle at (3, 1.25), the slot's point plus that offset.
            GameObject go = Child(room.gameObject, name, x, y);
            go.SetActive(false);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            T item = go.AddComponent<T>();
            item.basePoint = Child(go, "Base", 0f, -0.25f).transform;
            Set(item, "grabParticles", Child(go, "GrabParticles").AddComponent<ParticleSystem>());
            go.SetActive(true);
            return item;
        }

        [Fact]
        public void WalkingMovesTheCharacterTheCameraFollowsAndSwitchingSelectsAnother()
        {
            // The constructor turns switching off, so this test turns it on before building the
            // scene.
            ScriptDefines.CHARACTER_SWITCHING_ENABLED = true;
            Tavern t = MakeTavern(Character.Type.Platformer, (Character.Type.Platformer, "FIRST FLOOR", 0f), (Character.Type.Fighter, "FIRST FLOOR", 6f));
            Character platformer = t.Get(Character.Type.Platformer);
            Character fighter = t.Get(Character.Type.Fighter);
            Player.Run(5);
            // After five frames each character stands at its saved x with y 2.25 and is parented
            // to the floor room.
            Assert.Equal(new Vector3(0f, 2.25f, 0f), platformer.transform.position);
            Assert.Equal(new Vector3(6f, 2.25f, 0f), fighter.transform.position);
            Assert.Same(t.floor.transform, fighter.transform.parent);

            // Holding right for 60 frames and then idling for 120 should leave the platformer
            // about 2 units right of its start. The camera should follow to x near 2 at y about
            // 4.4.
            Buttons.Hold("MoveRight");
            Player.Run(60);
            Buttons.Release("MoveRight");
            Player.Run(120);

            Assert.InRange(platformer.transform.position.x, 1.9f, 2.1f);
            Assert.InRange(t.camera.transform.position.x, 1.8f, 2.1f);
            Assert.InRange(t.camera.transform.position.y, 4.3f, 4.5f);

            // CycleSelection moves from the platformer to the fighter, and only the selected
            // character's Movement stays enabled. SelectChar1 selects the platformer again.
            Buttons.Press("CycleSelection");
            Player.Run(2);
            Assert.Same(fighter, t.selector.currentCharacter);
            Assert.True(fighter.Movement.enabled);
            Assert.False(platformer.Movement.enabled);

            Buttons.Press("SelectChar1");
            Player.Run(2);
            Assert.Same(platformer, t.selector.currentCharacter);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void EnterDoorTakesTheCharacterIntoTheRoomBehindWithAFadeAndSaves()
        {
            Tavern t = MakeTavern(Character.Type.Platformer, (Character.Type.Platformer, "FIRST FLOOR", 3f));
            DoorVolume outer = MakeDoor("GuestRoom1Door", t.floor, 3f, t.guestRoom);
            DoorVolume inner = MakeDoor("GuestRoom1InnerDoor", t.guestRoom, 3f, t.floor);
            // Each door names the other as its corresponding door before either is activated. Both
            // stand at x 3, where the platformer is placed.
            Set(outer, "correspondingDoor", inner);
            Set(inner, "correspondingDoor", outer);
            outer.gameObject.SetActive(true);
            inner.gameObject.SetActive(true);
            Character platformer = t.Get(Character.Type.Platformer);
            Player.Run(60);

            Buttons.Press("EnterDoor");
            Player.Run(2);
            // Two frames after EnterDoor the world is mid-transition. The test waits up to 600
            // frames for it to end, then 120 more for the fade.
            Assert.True(t.world.TransitioningRoom);
            Assert.True(Player.RunUntil(() => !t.world.TransitioningRoom, 600));
            Player.Run(120);

            Assert.Same(t.guestRoom, t.world.currentRoom);
            Assert.Same(t.guestRoom, platformer.currentRoom);
            // Only the current room stays active and the fade alpha drops close to 0. The save
            // read back from disk places the platformer in GUEST ROOM 1.
            Assert.False(t.floor.gameObject.activeSelf);
            Assert.True(t.guestRoom.gameObject.activeSelf);
            Assert.InRange(t.fade.color.a, 0f, 0.05f);
            SaveFile saved = JsonUtility.FromJson<SaveFile>(SaveManager.LoadJSONFromFile());
            Assert.Equal("GUEST ROOM 1", saved.characterRoomPlacements.Find(p => p.character == Character.Type.Platformer).roomName);

            // Entering again from the inner door returns to the floor and reverses which room is
            // active.
            Buttons.Press("EnterDoor");
            Assert.True(Player.RunUntil(() => t.world.currentRoom == t.floor && !t.world.TransitioningRoom, 600));
            Assert.True(t.floor.gameObject.activeSelf);
            Assert.False(t.guestRoom.gameObject.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void LoadingTheTavernKeepsTheSavedCharacterProgress()
        {
            // Progress is set before the scene is built, and loading the tavern is expected to
            // leave it at 3.
            GameData.SetCharacterProgression(Character.Type.Fighter, 3);

            MakeTavern(Character.Type.Fighter, (Character.Type.Fighter, "FIRST FLOOR", 0f));
            Player.Run(2);

            Assert.Equal(3, GameData.GetCharacterProgression(Character.Type.Fighter).progress);
        }

        [Fact]
        public void ClickingAnItemPicksItUpAndClickingAnEmptySlotPutsItDownThere()
        {
            Tavern t = MakeTavern(Character.Type.Platformer, (Character.Type.Platformer, "FIRST FLOOR", 0f));
            ObjectSlot shelf = MakeSlot(t.floor, "Shelf", 3f, 1f);
            ObjectSlot table = MakeSlot(t.floor, "Table", -3f, 1f);
            // The key is made near the shelf; after 120 frames it should sit in the shelf at (3,
            // 1.25). The ItemManager is added to the world object, which is already active.
            CellarChestKeyGrabbable key = MakeItem<CellarChestKeyGrabbable>(t.floor, "CellarChestKey", 3.2f, 1.3f);
            t.world.gameObject.AddComponent<ItemManager>();
            AddCursor();
            Character platformer = t.Get(Character.Type.Platformer);
            Player.Run(120);
            Assert.Same(key, shelf.currentObject);
            Assert.Equal(new Vector3(3f, 1.25f, 0f), key.transform.position);

            // Clicking the key puts it in the platformer's left hand, empties the shelf, and
            // records the platformer as the holder in the first item placement.
            ClickAt(key.transform.position);
            Assert.Same(key, platformer.heldObject);
            Assert.Same(platformer.animationController.leftHand.transform, key.transform.parent);
            Assert.Null(shelf.currentObject);
            Assert.Equal(Character.Type.Platformer, SaveManager.saveFile.itemPlacements[0].characterId);

            // Clicking the empty table puts the key there. The placement's holder becomes Other,
            // with FIRST FLOOR and (-3, 1.25): the table's point plus the 0.25 base offset.
            ClickAt(table.transform.position);
            Assert.Null(platformer.heldObject);
            Assert.Same(key, table.currentObject);
            Assert.Same(table.transform, key.transform.parent);
            ItemPlacement placement = SaveManager.saveFile.itemPlacements[0];
            Assert.Equal(Character.Type.Other, placement.characterId);
            Assert.Equal("FIRST FLOOR", placement.roomName);
            Assert.Equal(new Vector2(-3f, 1.25f), placement.position);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void WalkingIntoADialogueTriggerRunsItsDialogueSetsItsFlagAndStartsTheFlashback()
        {
            Tavern t = MakeTavern(Character.Type.Fighter, (Character.Type.Fighter, "FIRST FLOOR", 0f));
            AddCursor();
            // The barkeep is a bare DialogueSpeaker 7 units right. The trigger at x 3 lies between
            // it and the fighter at 0, so walking right reaches it.
            DialogueSpeaker barkeep = Child(t.floor.gameObject, "Barkeep", 7f, 2.25f).AddComponent<DialogueSpeaker>();
            GameObject volumeObject = Child(t.floor.gameObject, "FighterTrigger", 3f, 2f);
            volumeObject.SetActive(false);
            BoxCollider2D trigger = volumeObject.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(0.5f, 4f);
            trigger.isTrigger = true;
            TriggerDialogueVolume volume = volumeObject.AddComponent<TriggerDialogueVolume>();
            volume.otherSpeaker = barkeep;
            // The chained assignment sets all three options to true.
            volume.lockPlayerMovement = volume.unlockMovementAfter = volume.triggerFlashback = true;
            volume.triggerFlashbackType = Character.Type.Fighter;
            volumeObject.SetActive(true);
            // The event matches the Fighter and Barkeep actors, has a single Barkeep line, and
            // unlocks KeyInstructionsGiven when it runs.
            DialogueEvent talk = new DialogueEvent { id = "FighterMeetsBarkeep" };
            talk.conditions.actorIds.AddRange(new[] { "Fighter", "Barkeep" });
            talk.mainLines.Add(new DialogueEvent.Line("Barkeep", "[w:0.5]"));
            talk.results.mainProgressionUnlock = "KeyInstructionsGiven";
            EventManager.dialogueEvents.Add(talk);
            Character fighter = t.Get(Character.Type.Fighter);
            Player.Run(30);

            Buttons.Hold("MoveRight");
            // Right is held only until the dialogue starts. During the dialogue right movement is
            // blocked, and afterwards the block is lifted.
            Assert.True(Player.RunUntil(() => t.dialogue.interactionOccurring, 300));
            Buttons.Release("MoveRight");
            Assert.True(fighter.Movement.rightMovementBlocked);
            Assert.True(Player.RunUntil(() => !t.dialogue.interactionOccurring, 300));
            Player.Run(2);

            // After the dialogue, the event has run once and its flag is set. Within 1200 frames
            // the scene becomes flashback_text, with the fighter's first flashback queued.
            Assert.Equal(1, talk.repeatCount);
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.KeyInstructionsGiven));
            Assert.False(fighter.Movement.rightMovementBlocked);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted));
            Assert.Equal("flashback_fighter_1", FlashbackManager.queuedScene);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void AnEventOnALaterProgressFlagOutranksAnEarlierOneBoundToTheRoom()
        {
            Tavern t = MakeTavern(Character.Type.Fighter, (Character.Type.Fighter, "FIRST FLOOR", 0f));
            DialogueSpeaker barkeep = Child(t.floor.gameObject, "Barkeep", 7f, 2.25f).AddComponent<DialogueSpeaker>();
            // Both events match the same actors. later needs KeyInstructionsGiven, which is set
            // beforehand, and roomBound needs location FirstFloor. Both qualify, yet only later is
            // expected to run.
            GameData.SetFlagValue(GameData.MainProgressFlag.KeyInstructionsGiven, true);
            DialogueEvent later = new DialogueEvent { id = "AfterTheInstructions" };
            later.conditions.mainProgression.Add("KeyInstructionsGiven");
            DialogueEvent roomBound = new DialogueEvent { id = "OnTheFirstFloor" };
            roomBound.conditions.locationId = "FirstFloor";
            foreach (DialogueEvent talk in new[] { later, roomBound })
            {
                talk.conditions.actorIds.AddRange(new[] { "Fighter", "Barkeep" });
                talk.mainLines.Add(new DialogueEvent.Line("Barkeep", "[w:0.5]"));
                EventManager.dialogueEvents.Add(talk);
            }
            Player.Run(30);

            // The interaction is started directly with the fighter's and barkeep's speakers,
            // without a trigger volume.
            t.dialogue.CheckForInteraction(new List<DialogueSpeaker> { t.Get(Character.Type.Fighter).Dialogue, barkeep });
            Assert.True(Player.RunUntil(() => !t.dialogue.interactionOccurring, 300));
            Assert.Equal(1, later.repeatCount);
            Assert.Equal(0, roomBound.repeatCount);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void OpeningTheChestWithTheKeyStartsThePlatformersFlashbackWhoeverHoldsIt()
        {
            // The fighter is the active character, yet using the key on the chest should start the
            // platformer's flashback and not the fighter's.
            Tavern t = MakeTavern(Character.Type.Fighter, (Character.Type.Fighter, "FIRST FLOOR", 0f));
            AddCursor();
            CellarChestKeyGrabbable key = MakeItem<CellarChestKeyGrabbable>(t.floor, "CellarChestKey", 2f, 1f);
            GameObject chest = Child(t.floor.gameObject, "TreasureChest", -3f, 1f);
            chest.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1f);
            Set(chest.AddComponent<TreasureChestInteractable>(), "anim", chest.AddComponent<Animation>());
            t.world.gameObject.AddComponent<ItemManager>();
            Player.Run(60);

            // The first click picks up the key, and the second uses it on the chest at x -3.
            ClickAt(key.transform.position);
            ClickAt(chest.transform.position);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));

            Assert.Equal("flashback_platformer_1", FlashbackManager.queuedScene);
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted));
            Assert.False(GameData.ProgressFlagMet(GameData.MainProgressFlag.FighterFlashbackStarted));
        }
    }
}
