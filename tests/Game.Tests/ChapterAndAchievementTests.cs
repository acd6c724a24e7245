using System.Reflection;
using FlashbackFighter;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ChapterAndAchievementTests : StandInTest
    {
        /// <summary>
        /// The ten keys the fighter test presses one at a time, in this order, with two frames run
        /// after each.
        /// </summary>
        private static readonly KeyCode[] Konami =
        {
            KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow,
            KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
            KeyCode.B, KeyCode.A
        };

        public ChapterAndAchievementTests()
        {
            SaveManager.saveFile = new SaveFile();
            InGameOptions.Paused = false;
            ScriptDefines.STEAM_BUILD = false;
            // codeProgress is private and static, so it is written through reflection; setting it
            // to 0 keeps keys pressed in an earlier test from counting toward this test's
            // sequence.
            typeof(AchievementHelper).GetField("codeProgress", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }

        /// <summary>A camera at the origin and the game's Cursor, the mouse at the screen's centre (world 0,0).</summary>
        internal static Cursor MakeCursor()
        {
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            // At z = -10 the camera sits in front of the z = 0 plane where the sprites and
            // colliders are built.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Cursor cursor = AddCursor();
            // With the camera at x 0, y 0, this screen centre maps to world (0,0), inside a 2 by 2
            // menu box placed at x 0.
            Mouse.Position = new Vector3(960f, 540f, 0f);
            return cursor;
        }

        /// <summary>A title-menu button: a collider with a sprite, a child sprite and a child text.</summary>
        private static BoxCollider2D MenuBox(string name, float x)
        {
            GameObject box = new GameObject(name);
            box.transform.position = new Vector3(x, 0f, 0f);
            box.AddComponent<SpriteRenderer>();
            BoxCollider2D collider = box.AddComponent<BoxCollider2D>();
            // The box spans x - 1 to x + 1, so only a box built at x 0 holds the cursor; boxes at
            // 50 or beyond are far outside it.
            collider.size = new Vector2(2f, 2f);
            new GameObject(name + "Sprite").AddComponent<SpriteRenderer>().transform.SetParent(box.transform);
            new GameObject(name + "Text").AddComponent<TMPro.TextMeshPro>().transform.SetParent(box.transform);
            return collider;
        }

        /// <summary>The title menu as its scene holds it, every button away from the cursor but the one at x = 0.</summary>
        internal static StartScreen MakeStartScreen(string buttonUnderCursor)
        {
            GameObject root = new GameObject("StartScreen");
            // Kept inactive until every field is set: Unity runs Awake and OnEnable for components
            // added to an inactive object only when the object is activated, so StartScreen first
            // runs with its references filled.
            root.SetActive(false);
            root.AddComponent<Animation>();
            StartScreen screen = root.AddComponent<StartScreen>();
            // Each name is both the object's name and the private StartScreen field that Set fills
            // with that box's collider.
            string[] boxes = { "mouseControlsBox", "optionsBox", "optionsReturnBox", "chapterSelectBox", "chapterSelectReturnBox", "closeAppBox", "creditsBox", "languageBox" };
            for (int i = 0; i < boxes.Length; i++)
            {
                // Example: with "chapterSelectBox", index 3 goes to x 0 and the rest to 50 + 10 ×
                // i, from 50 for mouseControlsBox to 120 for languageBox; with null every box is
                // away from the cursor.
                Set(screen, boxes[i], MenuBox(boxes[i], boxes[i] == buttonUnderCursor ? 0f : 50f + 10f * i));
            }
            Set(screen, "frontLight", new GameObject("frontLight").AddComponent<Animation>());
            Set(screen, "mainOptionsGroup", new GameObject("mainOptions"));
            Set(screen, "languageButtonsGroup", new GameObject("languageButtons"));
            Set(screen, "cellarAudio", new GameObject("cellarAudio").AddComponent<AudioSource>());
            root.SetActive(true);
            return screen;
        }

        [Fact]
        public void ChapterButtonAppliesItsPresetAndStartsTheGameFromIt()
        {
            Player.OpenScene("start_screen");
            SceneLoader.Initialize();
            MakeCursor();
            StartScreen screen = MakeStartScreen("chapterSelectBox");
            ChapterSelect chapterSelect = new GameObject("ChapterSelect").AddComponent<ChapterSelect>();
            Set(chapterSelect, "startScreen", screen);
            Button chapterButton = new GameObject("C1_2").AddComponent<Button>();
            chapterButton.onClick.AddListener(() => chapterSelect.OnChapterButtonPressed(chapterButton));
            // The private collider field is read through reflection to reach the box's GameObject,
            // whose active flag shows whether the entry is offered.
            GameObject chapterSelectBox = ((Collider2D)typeof(StartScreen).GetField("chapterSelectBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).gameObject;
            Player.Run(40);
            // After 40 frames with no keys pressed the entry is still hidden.
            Assert.False(chapterSelectBox.activeSelf);

            // Shift+A+S shows the chapter select entry; Confirm on it turns to the chapter list.
            Keys.Hold(KeyCode.LeftShift);
            Keys.Hold(KeyCode.A);
            Keys.Hold(KeyCode.S);
            // The three keys are held together for two frames before release, so they are all down
            // at once.
            Player.Run(2);
            Keys.Release(KeyCode.LeftShift);
            Keys.Release(KeyCode.A);
            Keys.Release(KeyCode.S);
            Assert.True(chapterSelectBox.activeSelf);
            // Confirm acts on the chapter select box, the one button under the cursor.
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.True(screen.GetComponent<Animation>().IsPlaying("outdoors_chapterselect_transition"));

            // The chapter button's click (the event system has no stand-in: its onClick is sent).
            chapterButton.onClick.Invoke();
            // The click writes the C1_2 preset into the save file before any frame runs: the
            // active character, the flashback-started flag, the scene id and a room placement.
            Assert.Equal(Character.Type.Platformer, SaveManager.saveFile.activeCharacter);
            Assert.True(GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted));
            Assert.Equal("flashback_platformer_1", SaveManager.saveFile.sceneId);
            Assert.Contains(SaveManager.saveFile.characterRoomPlacements, p => p.roomName == "SECOND FLOOR CRAWLSPACE");
            // The scene does not change right away: 60 frames later the loader still reports
            // start_screen.
            Player.Run(60);
            Assert.Equal("start_screen", SceneLoader.CurrentScene);

            // Up to 400 more frames are allowed for the change; RunUntil returns false if it never
            // comes.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene != "start_screen", 400));
            // The loader goes through flashback_text, with the preset's scene queued to follow it.
            Assert.Equal("flashback_text", SceneLoader.CurrentScene);
            Assert.Equal("flashback_platformer_1", FlashbackManager.queuedScene);
            // No errors were logged along the way.
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void KonamiCodeInTheFighterCrashesTheGameAndTheUnlockIsANoOpOffSteam()
        {
            Player.OpenScene("flashback_fighter_1");
            // AchievementManager is internal to the game: it is added by its type, as a scene holds it.
            System.Type managerType = typeof(AchievementHelper).Assembly.GetType("AchievementManager");
            new GameObject("AchievementManager").AddComponent(managerType);
            MakeCursor();
            GameObject fighter = new GameObject("Player");
            // The fighter stays inactive while LerpPosition, the Body child, the Animator and
            // isPlayer are set, so the controller starts with them in place.
            fighter.SetActive(false);
            fighter.AddComponent<LerpPosition>();
            SpriteRenderer body = new GameObject("Body").AddComponent<SpriteRenderer>();
            body.transform.SetParent(fighter.transform);
            PlayerFighterController controller = fighter.AddComponent<PlayerFighterController>();
            controller.anim = fighter.AddComponent<Animator>();
            controller.isPlayer = true;
            fighter.SetActive(true);
            // Five frames let the controller and the manager start before any key is pressed.
            Player.Run(5);

            foreach (KeyCode key in Konami)
            {
                Keys.Press(key);
                Player.Run(2);
            }

            // A manager object was added, yet its static instance field reads null and the secret
            // achievement stays unachieved: with STEAM_BUILD off the unlock changes nothing.
            Assert.Null(managerType.GetField("instance").GetValue(null));
            Assert.False(AchievementsList.m_Achievements[(int)Achievement.ACH_SUPERSECRET_2].m_bAchieved);
            // The code's effects show as soon as the last key is handled: the body's sprite is
            // replaced, time is stopped and the audio controller's private loop name, read through
            // reflection, is set.
            Assert.Equal("screenshot_sado", body.sprite.name);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("broken_hum", typeof(AudioController).GetField("loopName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AudioController.Instance));
            // The quit comes between frame 171 and frame 185 after the last key: none after 170
            // frames, one after 15 more.
            Player.Run(170);
            Assert.Equal(0, ApplicationRecord.QuitCount);
            Player.Run(15);
            Assert.Equal(1, ApplicationRecord.QuitCount);
            // With STEAM_BUILD off the Steam lookups give null, or an empty name for a default
            // CSteamID.
            Assert.Null(SteamLoader.GetSteamFriends());
            Assert.Equal(string.Empty, SteamLoader.GetSteamFriendName(new Steamworks.CSteamID()));
            Assert.Null(SteamLoader.GetSteamFriendAvatar(new Steamworks.CSteamID()));
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void VendingMachineOpenedByTheLastTokenIsCountedAsCrackedOnce()
        {
            Player.OpenScene("scene1");
            GameObject selector = new GameObject("CharacterSelector");
            selector.SetActive(false);
            // The static instance is assigned by hand on an inactive object, so the selector's own
            // start-up code does not run.
            CharacterSelector.instance = selector.AddComponent<CharacterSelector>();
            MakeCursor();
            // With 3 tokens found and 2 required, one payment leaves one token over.
            SaveManager.saveFile.tokensFound = 3;
            GameObject machineObject = new GameObject("VendingMachine");
            machineObject.SetActive(false);
            machineObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            VendingMachineInteractable machine = machineObject.AddComponent<VendingMachineInteractable>();
            // The save id becomes part of the cracked entry's name: 7 gives "VendingMachine7".
            machine.saveLoadID = 7;
            GameObject door = new GameObject("VendingDoor");
            // The door and handle start inactive; both must be active once the machine has opened.
            door.SetActive(false);
            door.AddComponent<BoxCollider2D>();
            GameObject handle = new GameObject("Handle");
            handle.SetActive(false);
            TMPro.TextMeshPro screen = new GameObject("Screen").AddComponent<TMPro.TextMeshPro>();
            Set(machine, "tokensRequired", 2);
            Set(machine, "screenText", screen);
            Set(machine, "door", door.AddComponent<DoorVolume>());
            Set(machine, "anim", machineObject.AddComponent<Animation>());
            Set(machine, "handleAnim", handle.AddComponent<Animation>());
            machineObject.SetActive(true);
            Player.Run(3);
            Assert.Equal("$0.50", screen.text);

            // After three Confirm presses the count drops only from 3 to 1, the 2 required, and
            // the machine is listed once.
            for (int i = 0; i < 3; i++)
            {
                Buttons.Press("Confirm");
                Player.Run(3);
            }
            // 70 frames give the opening time to finish before the door and handle are checked.
            Player.Run(70);

            Assert.True(door.activeSelf);
            Assert.True(handle.activeSelf);
            Assert.Equal(1, SaveManager.saveFile.tokensFound);
            Assert.Equal(new[] { "VendingMachine7" }, SaveManager.saveFile.machinesCracked);
            // Cracking this machine leaves ACH_TOKENS_1 unachieved.
            Assert.False(AchievementsList.m_Achievements[(int)Achievement.ACH_TOKENS_1].m_bAchieved);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void EscapeQuitsTheDemoUnlessPaused()
        {
            Player.OpenScene("scene1_DEMO");
            new GameObject("EscapeToExit").AddComponent<Demo.EscapeToExit>();
            Player.Run(2);

            // With Paused true Escape does nothing; once it is false a single Escape quits.
            InGameOptions.Paused = true;
            Keys.Press(KeyCode.Escape);
            Player.Run(2);
            Assert.Equal(0, ApplicationRecord.QuitCount);

            InGameOptions.Paused = false;
            Keys.Press(KeyCode.Escape);
            Player.Run(2);
            Assert.Equal(1, ApplicationRecord.QuitCount);
        }

        [Fact]
        public void DemoResetKeysWipeTheVisitorsProgressAndReturnToTheSplash()
        {
            // SXSW_DEMO is a static shared by every test, so the finally block sets it back to
            // false even when an assertion throws.
            ScriptDefines.SXSW_DEMO = true;
            try
            {
                Player.OpenScene("flashback_fighter_4");
                SceneLoader.Initialize();
                // An object with only this name and no components, as the scene holds it.
                new GameObject("## SCENE CONFIGURATION ##");
                GameObject changerObject = new GameObject("DemoSceneChanger");
                // The changer stays inactive until its fade is assigned, so it starts with the
                // fade in place.
                changerObject.SetActive(false);
                DemoSceneChanger changer = changerObject.AddComponent<DemoSceneChanger>();
                GameObject fade = new GameObject("Fade");
                fade.SetActive(false);
                changer.fade = fade.AddComponent<LinearLerpAlpha>();
                changerObject.SetActive(true);
                // Progress for the reset to wipe: the game-started flag, demo progress 2 and a
                // dialogue speed of 5.
                GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted, true);
                SXSWIntroSequencer.demoProgress = 2;
                GameOptions.options.dialogueSpeed = 5;
                Player.Run(2);
                // The fade is showing two frames after the changer starts.
                Assert.True(fade.activeSelf);

                // Shift and Control are held while R is pressed; three frames let the reset and
                // the scene load run.
                Keys.Hold(KeyCode.LeftShift);
                Keys.Hold(KeyCode.LeftControl);
                Keys.Press(KeyCode.R);
                Player.Run(3);

                // After the reset the splash screen is loaded and the game counts as a first play.
                // The save file is gone from disk, dialogue speed is back to 3, demo progress is 0
                // and the changer is destroyed.
                Assert.Equal("splash_screen", SceneLoader.CurrentScene);
                Assert.True(GameData.IsFirstPlay());
                Assert.False(System.IO.File.Exists(SaveManager.SaveDataPath + "SaveData.hexsave"));
                Assert.Equal(3, GameOptions.options.dialogueSpeed);
                Assert.Equal(0, SXSWIntroSequencer.demoProgress);
                // Unity's overloaded == reports a destroyed object as null although the C#
                // reference is still set, so this checks destruction where Assert.Null would not.
                Assert.True(changer == null);
                Assert.Empty(Player.Errors);
            }
            finally
            {
                ScriptDefines.SXSW_DEMO = false;
            }
        }

        /// <summary>
        /// Each row gives a chapter button's object name and the scene id its preset must write;
        /// several presets share a scene, as C3_2, C3_3 and C3_4 all give flashback_sorceress_1.
        /// </summary>
        [Theory]
        [InlineData("C1_1", ""), InlineData("C1_3", "flashback_platformer_3"), InlineData("C1_4", "flashback_platformer_5")]
        [InlineData("C2_1", "scene1"), InlineData("C2_2", "flashback_fighter_1"), InlineData("C2_3", "flashback_fighter_3"), InlineData("C2_4", "flashback_fighter_5")]
        [InlineData("C3_1", "scene1"), InlineData("C3_2", "flashback_sorceress_1"), InlineData("C3_3", "flashback_sorceress_1"), InlineData("C3_4", "flashback_sorceress_1")]
        [InlineData("C4_1", "scene1"), InlineData("C4_2", "flashback_survivor_1"), InlineData("C4_3", "flashback_survivor_map"), InlineData("C4_4", "flashback_survivor_5"), InlineData("C4_5", "flashback_survivor_8")]
        [InlineData("C5_1", "scene1"), InlineData("C5_2", "flashback_spacemarine_1"), InlineData("C5_3", "flashback_spacemarine_1"), InlineData("C5_4", "flashback_spacemarine_rnd"), InlineData("C5_5", "flashback_spacemarine_secondfloor")]
        [InlineData("C6_1", "scene1"), InlineData("C6_2", "flashback_firstpersonprotagonist_1"), InlineData("C6_3", "flashback_firstpersonprotagonist_2"), InlineData("C6_4", "flashback_firstpersonprotagonist_2"), InlineData("C6_5", "flashback_firstpersonprotagonist_4")]
        public void EveryChapterPresetBuildsItsSave(string buttonName, string sceneId)
        {
            Player.OpenScene("start_screen");
            MakeCursor();
            ChapterSelect chapterSelect = new GameObject("ChapterSelect").AddComponent<ChapterSelect>();
            // No box under the cursor, since the chapter handler is called directly here.
            Set(chapterSelect, "startScreen", MakeStartScreen(null));
            Button chapterButton = new GameObject(buttonName).AddComponent<Button>();
            SceneLoader.Initialize();
            // The button's object name is the only thing that differs between rows, so it alone
            // selects the preset.
            chapterSelect.OnChapterButtonPressed(chapterButton);
            Assert.Equal(sceneId, SaveManager.saveFile.sceneId);
            // Every preset must also leave start_screen within 400 frames and log no errors.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene != "start_screen", 400));
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void PieMakingChapterKeepsTheButlersEarlierAppearancesSeen()
        {
            Player.OpenScene("start_screen");
            MakeCursor();
            ChapterSelect chapterSelect = new GameObject("ChapterSelect").AddComponent<ChapterSelect>();
            Set(chapterSelect, "startScreen", MakeStartScreen(null));
            SceneLoader.Initialize();
            chapterSelect.OnChapterButtonPressed(new GameObject("C2_1").AddComponent<Button>());
            // A butler appearance's VisualEvent stays hidden once its seen count reaches its maximum.
            Assert.Equal(int.MaxValue, GameData.GetEnvironmentState("ButlerAppearance6").intVal);
            // Both the first and the sixth appearance are set to int.MaxValue, the highest an int
            // count can hold.
            Assert.Equal(int.MaxValue, GameData.GetEnvironmentState("ButlerAppearance1").intVal);
        }
    }
}
