/*
 * Covers the demo handler's start-up, its key handling and its reload after a flashback, and the
 * saving and loading of a dialogue event's repeat count. The constructor resets the shared statics
 * these tests use: the save file, options, pause, the flashback manager's fields and the event
 * manager with its dialogue list. Dispose restores options, flashbackStartScene, queuedScene and
 * the event list, so changes don't carry over. MakeTavern opens scene1 and builds the walkable
 * tavern through the base class's helper. Speaker builds a talking character whose object name is
 * its actor id.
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
            // An explicit interface member can't be called by simple name, so this reaches the
            // inherited Dispose rather than recursing.
            Dispose();
        }

        [Fact]
        public void DemoPlacesAndSelectsItsCharacterShowsItsInterfaceAndFStartsTheFlashback()
        {
            Character platformer = MakeTavern(Character.Type.Platformer);
            AddCursor();
            GameObject demoInterface = new GameObject("DemoInterface");
            demoInterface.SetActive(false);
            GameObject demoObject = new GameObject("DemoHandler");
            demoObject.SetActive(false);
            DemoHandler demo = demoObject.AddComponent<DemoHandler>();
            Set(demo, "demoInterface", demoInterface);
            Set(demo, "activeCharacter", Character.Type.Platformer);
            // One placement for the platformer, at x 8 on the first floor, which is where it
            // stands right after activation.
            Set(demo, "roomPlacements", new List<RoomPlacement> { new RoomPlacement { character = Character.Type.Platformer, roomName = "FIRST FLOOR", position = new Vector2(8f, 0f) } });
            // Index 2 leads to flashback_platformer_2 being queued once F starts the flashback.
            Set(demo, "flashbackSceneIndex", 2);
            demoObject.SetActive(true);

            Assert.Equal(8f, platformer.transform.position.x);
            // The interface shows within 150 frames, with the placed character selected.
            Assert.True(Player.RunUntil(() => demoInterface.activeSelf, 150));
            Assert.Same(platformer, CharacterSelector.instance.currentCharacter);

            // In the demo, Escape quits within one frame.
            Keys.Press(KeyCode.Escape);
            Player.Frame();
            Assert.Equal(1, ApplicationRecord.QuitCount);

            // F hides the interface in the same frame; the flashback text scene then loads within
            // 1200 frames.
            Keys.Press(KeyCode.F);
            Player.Frame();
            Assert.False(demoInterface.activeSelf);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));
            Assert.Equal("flashback_platformer_2", FlashbackManager.queuedScene);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void DemoSceneReloadedAfterTheFlashbackKeepsOnlyItsOwnHandler()
        {
            // Builds a fresh tavern and demo handler with no placements; called once before the
            // flashback and once for the reload.
            GameObject Demo()
            {
                MakeTavern(Character.Type.Platformer);
                GameObject demoInterface = new GameObject("DemoInterface");
                GameObject demoObject = new GameObject("DemoHandler");
                demoObject.SetActive(false);
                DemoHandler demo = demoObject.AddComponent<DemoHandler>();
                Set(demo, "demoInterface", demoInterface);
                Set(demo, "activeCharacter", Character.Type.Platformer);
                Set(demo, "roomPlacements", new List<RoomPlacement>());
                demoObject.SetActive(true);
                return demoInterface;
            }
            AddCursor();
            Demo();
            Player.Run(2);
            Keys.Press(KeyCode.F);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));

            // Marks the second build as a return from the flashback.
            FlashbackManager.returningFromFlashback = true;
            GameObject demoInterface = Demo();
            Player.Run(2);
            Keys.Press(KeyCode.F);
            Player.Frame();

            // After the reload and F, only one handler is left.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<DemoHandler>());
            Assert.False(demoInterface.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void EventRunToItsEndInTheTavernIsSavedWithItsRepeatCountAndLoadsBack()
        {
            GameOptions.options.skippableDialogue = true;
            MakeTavern(Character.Type.Platformer);
            DialogueHandler handler = UnityEngine.Object.FindObjectOfType<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            HumanDialogue speaker = Speaker("SpeakerA", 4f);
            // saveLoadId 9002 is the key the saved dialogue state is found by after loading.
            DialogueEvent e = new DialogueEvent { id = "save_event", saveLoadId = 9002 };
            e.conditions.actorIds.Add("SpeakerA");
            e.mainLines.Add(new DialogueEvent.Line("SpeakerA", "Only line."));
            EventManager.dialogueEvents.Add(e);
            Player.Run(2);

            handler.RunEventById("save_event", speaker);
            // The event gets 60 frames to start, then 120 more before Confirm ends its only line.
            Assert.True(Player.RunUntil(() => handler.interactionOccurring, 60));
            Player.Run(120);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !handler.interactionOccurring, 300));
            // Running the event to its end counts one repeat, which Save writes out.
            Assert.Equal(1, e.repeatCount);
            SaveManager.Save();

            // Both the save file and the live event's count are cleared, so the checks show Load
            // restoring the saved entry and copying its count back to the event.
            SaveManager.saveFile = new SaveFile();
            e.repeatCount = 0;
            SaveManager.Load();
            Assert.Equal(1, SaveManager.saveFile.dialogueStates.Find(s => s.saveLoadId == 9002).repeatCount);
            Assert.Equal(1, e.repeatCount);
            Assert.Empty(Player.Errors);
        }

        // ---- helpers ----

        /// <summary>The walkable tavern with one character saved on its first floor at x 0.</summary>
        private static Character MakeTavern(Character.Type type)
        {
            Player.OpenScene("scene1");
            // The one character is placed at x 0; its entry is the first of those returned.
            return WalkableTavern(MainCamera(), null, (type, 0f))[0];
        }

        /// <summary>A talking character as DialogueTests builds one: its name is its actor id, with a face and a mouth.</summary>
        private static HumanDialogue Speaker(string id, float x)
        {
            GameObject body = new GameObject(id);
            body.transform.position = new Vector3(x, 0f, 0f);
            HumanDialogue speaker = body.AddComponent<HumanDialogue>();
            speaker.face = Child(body, "Face").AddComponent<CharacterFace>();
            speaker.mouth = Child(body, "Mouth").AddComponent<CharacterMouth>();
            // The face is given the same mouth the speaker holds.
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }
    }
}
