using System.Reflection;
using SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class BootTests : StandInTest
    {
        /// <summary>A new process: no save in memory, no options, nothing localized yet; a started save written to disk if asked.</summary>
        private static void FreshProcess(bool withStartedSave)
        {
            SaveManager.saveFile = new SaveFile();
            GameOptions.options = new OptionsSaveData();
            Localization.Translations.Clear();
            // With a started save, the GameStarted flag and German are written to disk and memory
            // is cleared again, so boot can only learn them by reading them back.
            if (withStartedSave)
            {
                SaveManager.saveFile.mainProgression.flags.Add(GameData.MainProgressFlag.GameStarted);
                SaveManager.SaveToFile();
                SaveManager.saveFile = new SaveFile();
                GameOptions.options.language = Language.German;
                SaveManager.SaveGameOptions();
                GameOptions.options = new OptionsSaveData();
            }
        }

        /// <summary>
        /// Reads a field by name, private ones included; a misspelt name makes GetField give null,
        /// so the test fails with a NullReferenceException rather than a failed assert.
        /// </summary>
        private static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        private static string ActiveScene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        [Theory]
        [InlineData(false, "brightness_tuning")]
        [InlineData(true, "splash_screen")]
        public void BootLoadsEverythingThenHoldsTheNextSceneForTheFade(bool withStartedSave, string nextScene)
        {
            FreshProcess(withStartedSave);
            LoadingScene loading = (LoadingScene)Host.Scenes.Open(typeof(LoadingScene), "loading_screen", new[] { "GammaAdjuster" });
            AudioVolumeSetter audio = Get<AudioVolumeSetter>(loading, "audioData");
            // Two entries are added here; the assertions below expect the log to show both 0.50
            // and 1.00.
            audio.soundVolumes.Add(new AudioVolumeEntry { fileName = "select" });
            audio.loopVolumes.Add(new AudioVolumeEntry { fileName = "final_theme" });
            // Starting the fade at 0 lets the check after 30 frames show that the loading screen
            // itself raised it to 1.
            Get<LerpAlpha>(loading, "fade").intendedAlpha = 0f;

            // 30 frames is half a second; by then loading must be done but the scene held for the
            // fade, and the switch must come within 60 more frames.
            Player.Run(30);
            Assert.Equal("loading_screen", ActiveScene);
            Assert.Equal(1f, Get<LerpAlpha>(loading, "fade").intendedAlpha);
            Assert.True(Player.RunUntil(() => ActiveScene == nextScene, 60));

            Assert.Contains("0.50", Player.Log);
            Assert.Contains("1.00", Player.Log);
            // These values can only have come from the files FreshProcess wrote, because memory
            // was cleared after writing.
            Assert.Equal(withStartedSave, GameData.ProgressFlagMet(GameData.MainProgressFlag.GameStarted));
            Assert.Equal(withStartedSave ? Language.German : Language.English, Localization.CurrentLanguage);
            Assert.NotEmpty(Localization.Translations);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void BootOnACorruptSaveStartsAFreshOne()
        {
            FreshProcess(false);
            // Malformed save text must log no error and boot as for a new player, so it reaches
            // brightness_tuning as in the false case above.
            System.IO.File.WriteAllText(SaveManager.SaveDataPath + "/SaveData.hexsave", "{ not a save");
            Host.Scenes.Open(typeof(LoadingScene), "loading_screen", new[] { "GammaAdjuster" });

            Assert.True(Player.RunUntil(() => ActiveScene == "brightness_tuning", 120));
            Assert.NotNull(SaveManager.saveFile);
            Assert.Empty(Player.Errors);
        }

        private static SplashScreen Splash(bool gameStarted)
        {
            SaveManager.saveFile = new SaveFile();
            if (gameStarted)
            {
                SaveManager.saveFile.mainProgression.flags.Add(GameData.MainProgressFlag.GameStarted);
            }
            Player.OpenScene("splash_screen");
            SceneLoader.Initialize();
            GameObject go = new GameObject("SplashScreen");
            // The Animation is added before SplashScreen so it already exists when SplashScreen is
            // added.
            go.AddComponent<Animation>();
            return go.AddComponent<SplashScreen>();
        }

        [Fact]
        public void FirstPlaySplashIgnoresSkipKeysAndCompletesOnItsAnimationEvent()
        {
            SplashScreen splash = Splash(false);
            Player.Run(5);
            Assert.True(splash.GetComponent<Animation>().IsPlaying("splash_screen_firsttime"));

            // On first play Space must not skip: after 30 frames the scene is unchanged, and only
            // the animation event sent by SendMessage below moves on, within 2 frames.
            Keys.Press(KeyCode.Space);
            Player.Run(30);
            Assert.Equal("splash_screen", ActiveScene);

            splash.SendMessage("OnAnimComplete");
            Player.Run(2);
            Assert.Equal("start_screen", ActiveScene);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void LaterSplashIsSkippedWithEscape()
        {
            Splash(true);
            Player.Run(5);

            // With GameStarted set, Escape must reach start_screen within 2 frames.
            Keys.Press(KeyCode.Escape);
            Player.Run(2);

            Assert.Equal("start_screen", ActiveScene);
        }

        /// <summary>A title button: a box with its sprite, and a label child with a sprite and a text.</summary>
        private static Collider2D Button(string name, float x, float y)
        {
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(x, y, 0f);
            go.AddComponent<SpriteRenderer>();
            // Each box is 1 by 1 around its centre and the title puts centres at least 2 units
            // apart (x at -4, -2, 2 and 4, y at -4, -2, 2 and 4), so a click at one centre lands
            // in that box alone.
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(1f, 1f);
            GameObject label = new GameObject(name + "Label");
            label.transform.SetParent(go.transform, false);
            label.AddComponent<SpriteRenderer>();
            label.AddComponent<TMPro.TextMeshPro>();
            return box;
        }

        /// <summary>The start screen as its scene holds it: camera, the game's cursor, options menu, buttons, weather and cellar sounds.</summary>
        private static StartScreen Title()
        {
            OptionsMenu optionsMenu = (OptionsMenu)Host.Scenes.Open(typeof(OptionsMenu), "start_screen", new string[0]);
            SceneLoader.Initialize();
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            // Click converts positions through Camera.main, which finds the camera by this tag.
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();

            GameObject go = new GameObject("StartScreen");
            // The object stays inactive while its references are wired; Unity runs Awake only on
            // activation, so SetActive(true) below wakes StartScreen with every field set.
            go.SetActive(false);
            go.AddComponent<Animation>();
            StartScreen screen = go.AddComponent<StartScreen>();
            Set(screen, "optionsMenu", optionsMenu);
            Set(screen, "mouseControlsBox", Button("Start", -4f, 0f));
            Set(screen, "optionsBox", Button("Options", -2f, 0f));
            Set(screen, "optionsReturnBox", Button("OptionsReturn", 0f, 2f));
            Set(screen, "chapterSelectBox", Button("ChapterSelect", 2f, 0f));
            Set(screen, "chapterSelectReturnBox", Button("ChapterSelectReturn", 0f, -2f));
            Set(screen, "closeAppBox", Button("Quit", 4f, 0f));
            Set(screen, "creditsBox", Button("Credits", 0f, 4f));
            Set(screen, "languageBox", Button("Language", 0f, -4f));
            Set(screen, "mainOptionsGroup", new GameObject("MainOptions"));
            Set(screen, "languageButtonsGroup", new GameObject("LanguageButtons"));
            Set(screen, "frontLight", new GameObject("FrontLight").AddComponent<Animation>());
            Set(screen, "cellarAudio", new GameObject("Cellar").AddComponent<AudioSource>());
            AudioSource rain = new GameObject("Rain").AddComponent<AudioSource>();
            rain.gameObject.AddComponent<AudioLowPassFilter>();
            // Get returns the screen's own list, so Add puts the rain source straight into it.
            Get<System.Collections.Generic.List<AudioSource>>(screen, "weatherAudioSources").Add(rain);
            go.SetActive(true);
            // Past the half second in which a Confirm carried over from the last scene is ignored.
            Player.Run(40);
            return screen;
        }

        private static void Click(StartScreen screen, string box)
        {
            // The mouse goes to the box centre in screen coordinates; two frames pass before
            // Confirm, and one frame after lets the screen act on it.
            Mouse.Position = Camera.main.WorldToScreenPoint(Get<Collider2D>(screen, box).transform.position);
            Player.Run(2);
            Buttons.Press("Confirm");
            Player.Run(1);
        }

        [Theory]
        [InlineData("", "scene1")]
        [InlineData("scene3", "scene3")]
        [InlineData("flashback_fighter", "flashback_text")]
        public void TitleStartStartsANewGameOrContinuesTheSave(string savedScene, string expectedScene)
        {
            // An empty sceneId starts at scene1, a saved scene resumes, and flashback_fighter goes
            // to flashback_text with queuedScene holding the saved name.
            SaveManager.saveFile = new SaveFile();
            SaveManager.saveFile.sceneId = savedScene;
            FlashbackManager.queuedScene = null;
            StartScreen screen = Title();

            Click(screen, "mouseControlsBox");
            // After 150 frames (2.5 s) the title must still be showing; the expected scene must
            // then come within 80 more frames.
            Player.Run(150);
            Assert.Equal("start_screen", ActiveScene);
            Assert.True(Player.RunUntil(() => ActiveScene == expectedScene, 80));

            Assert.Equal(expectedScene == "flashback_text" ? savedScene : null, FlashbackManager.queuedScene);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void TitleOptionsGoIndoorsAndAreSavedOnReturn()
        {
            SaveManager.saveFile = new SaveFile();
            StartScreen screen = Title();
            AudioSource rain = Get<System.Collections.Generic.List<AudioSource>>(screen, "weatherAudioSources")[0];

            Click(screen, "optionsBox");
            // Options move indoors: the cellar sound is at full volume and the rain is muffled by
            // a 500 Hz low-pass cutoff.
            Assert.Equal(1f, Get<AudioSource>(screen, "cellarAudio").volume);
            Assert.Equal(500f, rain.GetComponent<AudioLowPassFilter>().cutoffFrequency);
            Assert.True(screen.GetComponent<Animation>().IsPlaying("outdoors_options_transition"));

            // Changing dialogueSpeed between the two clicks shows that the return click saves the
            // current options as JSON in PlayerPrefs under GameOptions; the rain cutoff goes back
            // to 22000 Hz.
            GameOptions.options.dialogueSpeed = 1;
            Click(screen, "optionsReturnBox");
            Assert.Equal(22000f, rain.GetComponent<AudioLowPassFilter>().cutoffFrequency);
            Assert.Equal(1, JsonUtility.FromJson<OptionsSaveData>(PlayerPrefs.GetString("GameOptions")).dialogueSpeed);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void TitleQuitsAndOpensTheCredits()
        {
            SaveManager.saveFile = new SaveFile();
            StartScreen screen = Title();

            Click(screen, "closeAppBox");
            // One Quit click must be recorded once; the credits click then opens credits_1 and
            // sets the flag to come back to the main menu.
            Assert.Equal(1, ApplicationRecord.QuitCount);

            Click(screen, "creditsBox");
            Assert.True(Player.RunUntil(() => ActiveScene == "credits_1", 60));
            Assert.True(GameCredits.returnToMainMenuAfter);
        }

        [Fact]
        public void ShiftASRevealsChapterSelectBeforeTheGameIsBeaten()
        {
            SaveManager.saveFile = new SaveFile();
            StartScreen screen = Title();
            GameObject chapterSelect = Get<Collider2D>(screen, "chapterSelectBox").gameObject;
            // Chapter select starts hidden on a save with nothing beaten; holding Shift, A and S
            // for one frame must show it, and clicking it must play its transition.
            Assert.False(chapterSelect.activeSelf);

            Keys.Hold(KeyCode.LeftShift);
            Keys.Hold(KeyCode.A);
            Keys.Hold(KeyCode.S);
            Player.Run(1);

            Assert.True(chapterSelect.activeSelf);
            Click(screen, "chapterSelectBox");
            Assert.True(screen.GetComponent<Animation>().IsPlaying("outdoors_chapterselect_transition"));
        }
    }
}
