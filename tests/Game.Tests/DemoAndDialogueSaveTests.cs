using System;
using System.Collections.Generic;
using System.Reflection;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class DemoAndDialogueSaveTests : StandInTest, IDisposable
    {
        public DemoAndDialogueSaveTests()
        {
            SaveManager.saveFile = new SaveFile();
            GameOptions.options = new OptionsSaveData();
            InGameOptions.Paused = false;
            FlashbackManager.returningFromFlashback = false;
            FlashbackManager.queuedScene = null;
            EventManager.Initialize();
            EventManager.dialogueEvents.Clear();
        }

        void IDisposable.Dispose()
        {
            GameOptions.options = new OptionsSaveData();
            FlashbackManager.flashbackStartScene = 1;
            FlashbackManager.queuedScene = null;
            EventManager.dialogueEvents.Clear();
            Dispose();
        }

        [Fact]
        public void DemoPlacesAndSelectsItsCharacterShowsItsInterfaceAndFStartsTheFlashback()
        {
            Character platformer = MakeTavern(Character.Type.Platformer);
            MakeCursor();
            GameObject demoInterface = new GameObject("DemoInterface");
            demoInterface.SetActive(false);
            GameObject demoObject = new GameObject("DemoHandler");
            demoObject.SetActive(false);
            DemoHandler demo = demoObject.AddComponent<DemoHandler>();
            Set(demo, "demoInterface", demoInterface);
            Set(demo, "activeCharacter", Character.Type.Platformer);
            Set(demo, "roomPlacements", new List<RoomPlacement> { new RoomPlacement { character = Character.Type.Platformer, roomName = "FIRST FLOOR", position = new Vector2(8f, 0f) } });
            Set(demo, "flashbackSceneIndex", 2);
            demoObject.SetActive(true);

            Assert.Equal(8f, platformer.transform.position.x);
            Assert.True(Player.RunUntil(() => demoInterface.activeSelf, 150));
            Assert.Same(platformer, CharacterSelector.instance.currentCharacter);

            Keys.Press(KeyCode.Escape);
            Player.Frame();
            Assert.Equal(1, ApplicationRecord.QuitCount);

            Keys.Press(KeyCode.F);
            Player.Frame();
            Assert.False(demoInterface.activeSelf);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));
            Assert.Equal("flashback_platformer_2", FlashbackManager.queuedScene);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void EventRunToItsEndInTheTavernIsSavedWithItsRepeatCountAndLoadsBack()
        {
            GameOptions.options.skippableDialogue = true;
            MakeTavern(Character.Type.Platformer);
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            HumanDialogue speaker = Speaker("SpeakerA", 4f);
            DialogueEvent e = new DialogueEvent { id = "save_event", saveLoadId = 9002 };
            e.conditions.actorIds.Add("SpeakerA");
            e.mainLines.Add(new DialogueEvent.Line("SpeakerA", "Only line."));
            EventManager.dialogueEvents.Add(e);
            Player.Run(2);

            handler.RunEventById("save_event", speaker);
            Assert.True(Player.RunUntil(() => handler.interactionOccurring, 60));
            Player.Run(120);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !handler.interactionOccurring, 300));
            Assert.Equal(1, e.repeatCount);
            SaveManager.Save();

            SaveManager.saveFile = new SaveFile();
            e.repeatCount = 0;
            SaveManager.Load();
            Assert.Equal(1, SaveManager.saveFile.dialogueStates.Find(s => s.saveLoadId == 9002).repeatCount);
            Assert.Equal(1, e.repeatCount);
            Assert.Empty(Player.Errors);
        }

        // ---- helpers (the tavern as TavernTests builds it, cut to what these tests need) ----

        private static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = new Vector3(x, y, 0f);
            return child;
        }

        private static Character MakeCharacter(Character.Type type)
        {
            GameObject go = new GameObject(type.ToString());
            go.SetActive(false);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 4f);
            Character character = go.AddComponent<Character>();
            character.type = type;
            go.AddComponent<CharacterInteractable>();
            CharacterDialogue dialogue = go.AddComponent<CharacterDialogue>();
            GameObject body = Child(go, "Body");
            body.AddComponent<Animator>();
            CharacterAnimationController anim = body.AddComponent<CharacterAnimationController>();
            anim.leftHand = Child(body, "Hand", 0.5f, 0f).AddComponent<CharacterHand>();
            GameObject face = Child(body, "Face", 0f, 1.5f);
            dialogue.face = face.AddComponent<CharacterFace>();
            Set(dialogue.face, "headItemMarker", Child(face, "ItemMarker").transform);
            Set(character, "layerSorter", body.AddComponent<RecursiveSortingOrder>());
            character.animationController = anim;
            character.Movement.animController = anim;
            return character;
        }

        /// <summary>
        /// The tavern's first floor (x -20..20) under the world manager, one character saved there at
        /// x 0, the selector with its portraits, the camera with its fade and the flashback manager.
        /// </summary>
        private static Character MakeTavern(Character.Type type)
        {
            Player.OpenScene("scene1");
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
            Character character = MakeCharacter(type);
            SaveManager.saveFile.activeCharacter = type;
            SaveManager.saveFile.characterRoomPlacements.Add(new RoomPlacement { character = type, roomName = "FIRST FLOOR", position = Vector2.zero });

            GameObject selectorObject = new GameObject("CharacterSelector");
            selectorObject.SetActive(false);
            CharacterSelector selector = selectorObject.AddComponent<CharacterSelector>();
            Set(selector, "characters", new List<Character> { character });
            GameObject pointer = Child(selectorObject, "SelectionPointer");
            pointer.AddComponent<Animator>();
            Set(selector, "selectionPointer", pointer.transform);
            Set(selector, "portraits", new GameObject("Portraits").AddComponent<CharacterSelectionPortraits>());

            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.SetActive(false);
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            cameraObject.AddComponent<Camera>();
            ScreenEffects effects = cameraObject.AddComponent<ScreenEffects>();
            cameraObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>().enabled = false;
            GameObject fade = Child(cameraObject, "Fade");
            fade.AddComponent<SpriteRenderer>();
            Set(effects, "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            Set(cameraObject.AddComponent<TavernCameraController>(), "lightCamera", Child(cameraObject, "LightCamera").AddComponent<Camera>());
            new GameObject("FlashbackManager").AddComponent<FlashbackManager>();

            character.gameObject.SetActive(true);
            selectorObject.SetActive(true);
            cameraObject.SetActive(true);
            worldObject.SetActive(true);
            return character;
        }

        /// <summary>The game's cursor, with its visible pointer (the flashback hides it).</summary>
        private static void MakeCursor()
        {
            AddCursor();
        }

        /// <summary>A talking character as DialogueTests builds one: its name is its actor id, with a face and a mouth.</summary>
        private static HumanDialogue Speaker(string id, float x)
        {
            GameObject body = new GameObject(id);
            body.transform.position = new Vector3(x, 0f, 0f);
            HumanDialogue speaker = body.AddComponent<HumanDialogue>();
            speaker.face = Child(body, "Face").AddComponent<CharacterFace>();
            speaker.mouth = Child(body, "Mouth").AddComponent<CharacterMouth>();
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }
    }
}
