using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SaveLoad;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OptionsAndSaveTests : StandInTest
    {
        /// <summary>The pause menu's controls, as the options prefab holds them.</summary>
        private class Menu
        {
            /// <summary>
            /// Kept so a test can reach the menu component after BuildPauseMenu has wired it.
            /// </summary>
            public OptionsMenu options;
            public InGameOptions pause;
            /// <summary>
            /// Tests set these controls' values directly; the listeners added in BuildPauseMenu
            /// pass each change on to the OptionsMenu handlers.
            /// </summary>
            public Slider volume, gamma, dialogueSpeed, quality;
            public Toggle fullscreen, noise;
            public Button resolutionLeft, french, reset, resetYes;
            public TextMeshProUGUI resolutionText, title;
        }

        /// <summary>
        /// Makes a new GameObject with the given name under the parent and returns the one
        /// component it adds, so each control gets its own object.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Sets the range the slider clamps its value to; with whole set, values snap to integers.
        /// </summary>
        private static Slider NewSlider(GameObject parent, string name, float min, float max, bool whole)
        {
            Slider slider = Child<Slider>(parent, name);
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = whole;
            return slider;
        }

        /// <summary>The in-game options: the pause object, its hidden options menu with every control wired as in the scene, and a localized title.</summary>
        private static Menu BuildPauseMenu()
        {
            Menu m = new Menu();
            GameObject root = new GameObject("InGameOptions");
            m.pause = root.AddComponent<InGameOptions>();
            m.pause.menuCam = new GameObject("MenuCam").AddComponent<Camera>();
            m.title = Child<TextMeshProUGUI>(root, "Title");
            m.title.text = "Options test title";
            // Gives the title a LocalizeTMPro so the language test can watch its text change.
            m.title.gameObject.AddComponent<LocalizeTMPro>();

            GameObject menuObject = new GameObject("OptionsMenu");
            // Made inactive before OptionsMenu is added, so the menu's Awake and OnEnable do not
            // run until the menu is shown.
            menuObject.SetActive(false);
            menuObject.transform.SetParent(root.transform);
            m.options = menuObject.AddComponent<OptionsMenu>();
            OptionsMenu o = m.options;
            m.resolutionText = Child<TextMeshProUGUI>(menuObject, "Resolution");
            m.fullscreen = Child<Toggle>(menuObject, "Fullscreen");
            m.noise = Child<Toggle>(menuObject, "Noise");
            m.quality = NewSlider(menuObject, "Quality", 0f, 2f, true);
            m.gamma = NewSlider(menuObject, "Gamma", -1f, 1f, false);
            m.volume = NewSlider(menuObject, "Volume", 0f, 1f, false);
            // One whole-number step for each entry of DIALOGUE_TIERS; with N tiers the positions
            // run from 0 to N-1.
            m.dialogueSpeed = NewSlider(menuObject, "DialogueSpeed", 0f, GameOptions.DIALOGUE_TIERS.Length - 1, true);
            m.resolutionLeft = Child<Button>(menuObject, "ResolutionLeft");
            m.french = Child<Button>(menuObject, "French");
            m.reset = Child<Button>(menuObject, "Reset");
            m.resetYes = Child<Button>(menuObject, "ResetYes");
            // Fills OptionsMenu's serialized fields by name, in place of the references the
            // options prefab would supply.
            Set(o, "applyChangesText", new GameObject("ApplyChanges"));
            Set(o, "resolutionText", m.resolutionText);
            Set(o, "fullscreenToggle", m.fullscreen);
            Set(o, "qualitySlider", m.quality);
            Set(o, "qualityText", Child<TextMeshProUGUI>(menuObject, "QualityText"));
            Set(o, "gammaSlider", m.gamma);
            Set(o, "noiseEffectToggle", m.noise);
            Set(o, "volumeSlider", m.volume);
            Set(o, "dialogueSpeedSlider", m.dialogueSpeed);
            Set(o, "resetButton", m.reset.gameObject);
            Set(o, "resetConfirmYes", m.resetYes.gameObject);
            Set(o, "resetConfirmNo", new GameObject("ResetNo"));
            // Links the pause object to the menu it opens and closes.
            Set(m.pause, "optionsMenu", o);

            // These listeners stand in for the persistent events in the prefab; without them,
            // changing a control would reach no handler.
            m.volume.onValueChanged.AddListener(o.OnVolumeSliderUpdate);
            m.gamma.onValueChanged.AddListener(o.OnGammaSliderUpdate);
            m.dialogueSpeed.onValueChanged.AddListener(o.OnDialogueSpeedSliderUpdate);
            m.quality.onValueChanged.AddListener(o.OnQualitySliderUpdate);
            m.fullscreen.onValueChanged.AddListener(o.OnFullscreenToggleChanged);
            m.noise.onValueChanged.AddListener(o.OnNoiseEffectToggleChanged);
            m.resolutionLeft.onClick.AddListener(o.OnResolutionLeftClicked);
            // The language buttons pass the language's numeric value, so the enum is cast to int
            // here.
            m.french.onClick.AddListener(() => o.OnLanguageButtonPressed((int)Language.French));
            m.reset.onClick.AddListener(o.OnResetButtonClicked);
            m.resetYes.onClick.AddListener(o.OnConfirmYesClicked);
            return m;
        }

        /// <summary>Escape, as the player opens or closes the pause menu.</summary>
        private static void Escape()
        {
            // After the key press the player runs two frames before the test reads any state.
            Keys.Press(KeyCode.Escape);
            Player.Run(2);
        }

        /// <summary>Quits the program and starts it again: the engine and the game's static options and save are fresh, the data folder stays; the boot scene runs its first frame.</summary>
        private static void Restart()
        {
            // Resets the engine state; the static options and save below are replaced by hand so
            // no value survives in memory.
            Player.Reset();
            InGameOptions.Paused = false;
            GameOptions.options = new OptionsSaveData();
            SaveManager.saveFile = new SaveFile();
            // Boots through the loading scene, so options and save must be read from the data
            // folder.
            Host.Scenes.Open(typeof(LoadingScene), "loading_screen", new[] { "GammaAdjuster" });
            Player.Run(1);
        }

        private static string SavePath
        {
            // The save file in the persistent data folder; the tests check that it exists and read
            // its text.
            get { return Path.Combine(Application.persistentDataPath, "SaveData.hexsave"); }
        }

        private static void FreshStart(string scene)
        {
            // Replaces the static options and save left by earlier tests before the scene opens.
            GameOptions.options = new OptionsSaveData();
            SaveManager.saveFile = new SaveFile();
            InGameOptions.Paused = false;
            Player.OpenScene(scene);
        }

        [Fact]
        public void OptionsChangedInThePauseMenuAreAppliedSavedOnCloseAndReadBackAtTheNextBoot()
        {
            FreshStart("scene1");
            GameObject gammaOverlay = new GameObject("Gamma");
            gammaOverlay.AddComponent<Image>();
            gammaOverlay.AddComponent<GammaAdjuster>();
            NoiseEffect noiseEffect = new GameObject("Camera").AddComponent<NoiseEffect>();
            noiseEffect.gameObject.AddComponent<NoiseEffectController>();
            Menu menu = BuildPauseMenu();
            // One frame lets the new objects start before Escape opens the menu.
            Player.Run(1);

            Escape();
            // Setting value or isOn raises onValueChanged, which calls the wired OptionsMenu
            // handler just as a player's drag or click would.
            menu.volume.value = 0.4f;
            menu.gamma.value = 0.6f;
            menu.noise.isOn = false;
            menu.fullscreen.isOn = false;
            menu.dialogueSpeed.value = GameOptions.DIALOGUE_TIERS.Length - 1;
            // One step left in the resolution list; the test expects 1600x900 to be chosen.
            menu.resolutionLeft.onClick.Invoke();
            // The second Escape closes the menu, and the options are saved at that point.
            Escape();

            Assert.False(InGameOptions.Paused);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(new Color(1f, 1f, 1f, 0.3f), gammaOverlay.GetComponent<Image>().color);
            Assert.False(noiseEffect.enabled);
            Assert.Equal("1600x900", menu.resolutionText.text);
            Assert.Equal(new[] { 1600, 900 }, new[] { Screen.width, Screen.height });
            Assert.False(Screen.fullScreen);

            // Restart has replaced GameOptions.options with a fresh object, so the values below
            // can only come from the file written when the menu closed.
            Restart();
            Assert.Equal(0.4f, GameOptions.options.audioVolume);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(0.6f, GameOptions.options.gamma);
            Assert.Equal(new Color(1f, 1f, 1f, 0.3f), GammaAdjuster.instance.GetComponent<Image>().color);
            Assert.False(GameOptions.options.noiseEffectEnabled);
            // The test sets the slider to its last position and expects the stored dialogueSpeed
            // to come back as 0.
            Assert.Equal(0, GameOptions.options.dialogueSpeed);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void OpeningAndClosingOptionsKeepsAWindowSizeMissingFromTheResolutionList()
        {
            FreshStart("scene1");
            // 1500x1000 is not in the resolution list; opening and closing the menu must leave the
            // window size unchanged.
            Screen.SetResolution(1500, 1000, false);
            BuildPauseMenu();
            Player.Run(1);

            Escape();
            Escape();

            Assert.False(InGameOptions.Paused);
            Assert.Equal(new[] { 1500, 1000 }, new[] { Screen.width, Screen.height });
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void LanguageChosenInOptionsSwitchesTextsAndSpritesAndIsKeptAfterARestart()
        {
            FreshStart("scene1");
            // The row below is added after Initialize, so it takes part in the lookups that
            // follow.
            Localization.Initialize();
            Localization.TranslatedText row = new Localization.TranslatedText();
            // Gives every language the English text except French, so only a switch to French
            // changes what is shown.
            for (int i = 0; i < (int)Language.NUM_LANGUAGES; i++)
            {
                row.translation[(Language)i] = i == (int)Language.French ? "Titre de test" : "Options test title";
            }
            // EnglishFormatted holds the title in lower case with no spaces.
            row.translation[Language.EnglishFormatted] = "optionstesttitle";
            Localization.Translations.Add(row);
            // The finally block removes the row and resets the options, so neither the extra
            // translation nor French stays in the static state for later tests.
            try
            {
                Menu menu = BuildPauseMenu();
                Player.Run(1);
                Assert.Equal("Options test title", menu.title.text);

                Escape();
                // Choosing a language changes the title at once; after one frame the splash scene
                // is active.
                menu.french.onClick.Invoke();
                Assert.Equal("Titre de test", menu.title.text);
                Player.Run(1);
                Assert.Equal("splash_screen", SceneManager.GetActiveScene().name);

                // The next scene's lettered sprite, its text laid out apart and hidden for English.
                Sprite noText = new Sprite();
                GameObject sign = new GameObject("Sign");
                sign.AddComponent<SpriteRenderer>().sprite = new Sprite();
                TextMeshPro signText = Child<TextMeshPro>(sign, "SignText");
                signText.text = "Options test title";
                signText.gameObject.SetActive(false);
                signText.gameObject.AddComponent<LocalizeTMPro>();
                LocalizeSprite localizeSprite = sign.AddComponent<LocalizeSprite>();
                Set(localizeSprite, "noTextSprite", noText);
                // LocalizeSprite shows these texts only for non-English languages, so activeSelf
                // must be true once French is active.
                Set(localizeSprite, "nonEnglishText", new List<TextMeshPro> { signText });
                Player.Run(1);
                Assert.Same(noText, sign.GetComponent<SpriteRenderer>().sprite);
                Assert.True(signText.gameObject.activeSelf);
                Assert.Equal("Titre de test", signText.text);

                // French can only survive this restart if it was saved with the options.
                Restart();
                Assert.Equal(Language.French, Localization.CurrentLanguage);
                Assert.Empty(Player.Errors);
            }
            finally
            {
                Localization.Translations.Remove(row);
                // Resets the static options so French does not carry into the next test.
                GameOptions.options = new OptionsSaveData();
            }
        }

        [Fact]
        public void ResetFromOptionsDeletesTheSaveAndStartsAFreshOne()
        {
            FreshStart("scene1");
            // Gives the save values that differ from a fresh SaveFile, so the reset can be seen on
            // each of them.
            SaveManager.saveFile.sceneId = "scene3";
            SaveManager.saveFile.gameComplete = true;
            SaveManager.saveFile.tokensFound = 3;
            // Writes the file that the reset must delete.
            SaveManager.SaveToFile();
            Menu menu = BuildPauseMenu();
            Player.Run(1);

            Escape();
            // The first click shows the confirmation and hides the reset button; nothing is
            // deleted yet.
            menu.reset.onClick.Invoke();
            Assert.True(menu.resetYes.gameObject.activeSelf);
            Assert.False(menu.reset.gameObject.activeSelf);
            // The confirmed reset deletes the file, replaces the save, and one frame later the
            // splash scene is active.
            menu.resetYes.onClick.Invoke();
            Player.Run(1);

            Assert.False(File.Exists(SavePath));
            Assert.Equal(string.Empty, SaveManager.saveFile.sceneId);
            Assert.False(SaveManager.saveFile.gameComplete);
            Assert.Equal(0, SaveManager.saveFile.tokensFound);
            Assert.Equal("splash_screen", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void PlayTimeOfAFreshSaveCountsOnlyTheTimeSinceTheReset()
        {
            FreshStart("scene1");
            // Run 60 frames are expected to count as about one second of play time.
            SceneLoader.Initialize();
            Player.Run(120);
            // With the 120 frames before the reset counted as well, playTime would be about 3 and
            // fall outside the range below.
            SaveManager.ResetSaveFile();
            Player.Run(60);
            SaveManager.Save();

            Assert.InRange(SaveManager.saveFile.playTime, 0.9f, 1.1f);
        }

        /// <summary>A save with something in every block.</summary>
        private static void FillEveryBlock(SaveFile save)
        {
            save.mainProgression.flags.AddRange(new[] { GameData.MainProgressFlag.GameStarted, GameData.MainProgressFlag.GuestRoom1Unlocked });
            save.dialogueStates.Add(new DialogueEventState { saveLoadId = 7, repeatCount = 2 });
            save.activeCharacter = Character.Type.Fighter;
            save.characterRoomPlacements.Add(new RoomPlacement { character = Character.Type.Fighter, roomName = "GuestRoom1", position = new Vector2(3f, 1.5f), outside = true });
            save.itemPlacements.Add(new ItemPlacement { itemId = "Key", roomName = "Kitchen", position = new Vector2(-2f, 0f), active = false });
            save.environmentStates.Add(new EnvironmentState { stateId = "Token1", boolVal = true, intVal = 4, stringVal = "x" });
            save.tokensFound = 5;
            save.machinesCracked.Add("interactable4444");
            // Assumes a fresh SaveFile holds at least three characterProgression entries.
            save.characterProgression[2].progress = 3;
            save.flashbackSaveStates.Add(new SaveState { stateId = "FlashbackA", intVal = 2 });
            save.sideQuestSaveStates.Add(new SaveState { stateId = "Quest", boolVal = true });
            // Loads the ComboMaster patch asset from Resources; the round-trip test reads its type
            // back.
            save.fighterData.AddPatch(Resources.Load<FlashbackFighter.PatchData>("Data/FlashbackFighter/Patches/ComboMaster"));
            // InitializeData runs before gold is set.
            save.sorceressData.InitializeData();
            save.sorceressData.gold = 120;
            save.survivorData.scrap = 40;
            save.survivorData.progressFlags.Add("PonyMod");
            save.spacemarineData.playerWeaponId = "Shotgun";
            save.fppData.collectedCards.Add(FlashbackFPP.TarotCard.Butler);
            save.fppData.GetSceneState("fpp_room").phaseIndex = 2;
            save.gameComplete = true;
        }

        [Fact]
        public void SavedProgressIsWrittenToTheSaveFileAndReadBackWithEveryBlockAtTheNextBoot()
        {
            FreshStart("scene4");
            FillEveryBlock(SaveManager.saveFile);
            // F5 is a debug key, so debug keys are switched on for the save; finally switches them
            // off again, even if a step throws.
            ScriptDefines.DEBUG_KEYS_ENABLED = true;
            try
            {
                // With debug keys on, F5 followed by one frame writes the save to disk through the
                // SaveOnQuit object.
                new GameObject("SaveOnQuit").AddComponent<SaveOnQuit>();
                Player.Run(1);
                Keys.Press(KeyCode.F5);
                Player.Run(1);
            }
            finally
            {
                ScriptDefines.DEBUG_KEYS_ENABLED = false;
            }

            // The text is kept as written, so it can be compared after the reload.
            string written = File.ReadAllText(SavePath);
            Assert.Contains("\"sceneId\":\"scene4\"", written);
            Restart();

            // The reloaded save must serialize back to exactly the text on disk, which proves that
            // every block survived the round trip.
            Assert.Equal(written, SaveManager.GetJSONFromSaveData());
            Assert.Equal("scene4", SaveManager.saveFile.sceneId);
            Assert.Equal(new Vector2(3f, 1.5f), SaveManager.saveFile.characterRoomPlacements[0].position);
            Assert.Equal(120, SaveManager.saveFile.sorceressData.gold);
            // The saved patch comes back by its name.
            Assert.Equal(FlashbackFighter.PatchType.ComboMaster, SaveManager.saveFile.fighterData.Patches[0].type);
            Assert.Equal(FlashbackFPP.TarotCard.Butler, SaveManager.saveFile.fppData.collectedCards[0]);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void NothingIsSavedInADoNotSaveScene()
        {
            // start_screen is a scene where nothing is saved, so Save must not create the file.
            FreshStart("start_screen");
            SaveManager.Save();
            Assert.False(File.Exists(SavePath));
        }
    }
}
