using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SaveLoad;
using SonicBloom.Koreo;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Game.Tests
{
    /// <summary>Flashback entry and return, the intro, the endings, the festival demo and the ambient effects.</summary>
    public class StoryTests : StandInTest, IDisposable
    {
        public StoryTests()
        {
            SaveManager.saveFile = new SaveFile();
            FlashbackManager.queuedScene = null;
            FlashbackManager.returningFromFlashback = false;
            FlashbackManager.startingFlashback = false;
        }

        public new void Dispose()
        {
            ScriptDefines.SXSW_DEMO = false;
            SXSWIntroSequencer.demoProgress = 0;
            SXSWIntroSequencer.isIntro = false;
            base.Dispose();
        }

        /// <summary>A component on a new object whose serialized fields are set before it wakes, as a scene holds it.</summary>
        private static T Make<T>(string name, Action<T> fields = null, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent);
            }
            T component = go.AddComponent<T>();
            fields?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        private static LinearLerpAlpha FadeScreen(Transform parent = null)
        {
            return Make<LinearLerpAlpha>("FadeScreen", f => f.gameObject.AddComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f), parent);
        }

        private static SpriteRenderer Fade(CameraController camera)
        {
            return camera.GetComponentInChildren<LinearLerpAlpha>().GetComponent<SpriteRenderer>();
        }

        private static Cursor MakeCursor()
        {
            GameObject pointer = new GameObject("Cursor");
            pointer.SetActive(false);
            pointer.AddComponent<BoxCollider2D>().size = new Vector2(0.1f, 0.1f);
            Cursor cursor = pointer.AddComponent<Cursor>();
            cursor.visibleCursor = Make<VisibleCursor>("VisibleCursor", v => v.gameObject.AddComponent<SpriteRenderer>());
            pointer.SetActive(true);
            return cursor;
        }

        /// <summary>
        /// The tavern's camera with its screen effects, the cursor, the portraits, the character selection and the
        /// flashback manager. The camera's follow and the selector's own frames need the rooms of the world (another
        /// job's), so those two behaviours are held disabled: only their instances and effects are used here.
        /// </summary>
        private static FlashbackManager Tavern(Character.Type selected)
        {
            Camera main = Make<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.position = new Vector3(0f, 0f, -10f);
                c.gameObject.AddComponent<ColorCorrectionCurves>().enabled = false;
                Set(c.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", FadeScreen(c.transform));
                c.gameObject.AddComponent<TavernCameraController>().enabled = false;
            });
            MakeCursor();
            Make<CharacterSelectionPortraits>("Portraits");
            List<Character> characters = new List<Character>();
            for (Character.Type type = 0; type < Character.Type.NUM_CHARACTERS; type++)
            {
                GameObject body = new GameObject(type.ToString());
                body.SetActive(false);
                Character character = body.AddComponent<Character>();
                character.type = type;
                body.AddComponent<HumanDialogue>().face = new GameObject("Face").AddComponent<CharacterFace>();
                characters.Add(character);
            }
            SaveManager.saveFile.activeCharacter = selected;
            Make<CharacterSelector>("CharacterSelector", s =>
            {
                Set(s, "characters", characters);
                s.enabled = false;
            });
            return Make<FlashbackManager>("FlashbackManager");
        }

        private static TextMeshPro Text(string name)
        {
            return Make<TextMeshPro>(name);
        }

        /// <summary>The title card scene showing its entries on the given texts.</summary>
        private static void TitleCard(TextMeshPro title, TextMeshPro date, TextMeshPro mod, params FlashbackTextScene.FlashbackIntroEntry[] entries)
        {
            Make<FlashbackTextScene>("FlashbackTextScene", scene =>
            {
                Set(scene, "fadeScreen", FadeScreen());
                Set(scene, "text", title);
                Set(scene, "dateText", date);
                Set(scene, "modText", mod);
                scene.introEntries.AddRange(entries);
            });
        }

        [Theory]
        [InlineData(Character.Type.Fighter, GameData.MainProgressFlag.FighterFlashbackStarted, "flashback_fighter_1")]
        [InlineData(Character.Type.Spacemarine, GameData.MainProgressFlag.SpacemarineFlashbackStarted, "flashback_spacemarine_1")]
        [InlineData(Character.Type.FirstPersonProtagonist, GameData.MainProgressFlag.FPPFlashbackStarted, "flashback_firstpersonprotagonist_1")]
        public void FlashbackGoesThroughItsTitleCardToItsSceneAndBack(Character.Type character, GameData.MainProgressFlag flag, string flashbackScene)
        {
            Player.OpenScene("scene1");
            SceneLoader.Initialize();
            FlashbackManager manager = Tavern(Character.Type.Platformer);
            Player.Run(2);

            manager.StartFlashback(character);
            Assert.True(File.Exists(SaveManager.SaveDataPath + "/SaveData.hexsave"));
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 1200));
            Assert.Equal(flashbackScene, FlashbackManager.queuedScene);
            Assert.True(GameData.ProgressFlagMet(flag));
            Assert.False(GameData.ProgressFlagMet(GameData.MainProgressFlag.PlatformerFlashbackStarted));
            Assert.Equal(1f, Time.timeScale);

            TextMeshPro title = Text("Title");
            TextMeshPro date = Text("Date");
            TextMeshPro mod = Text("Mod");
            TitleCard(title, date, mod, new FlashbackTextScene.FlashbackIntroEntry { scene = flashbackScene, gameName = "Old Game", subText = "1987" });
            Player.Run(30);
            Assert.Equal("<i>Old Game</i>\n", title.text);
            Assert.Equal("1987", date.text);
            Assert.False(mod.gameObject.activeSelf);
            Assert.Equal("flashback_text", SceneLoader.CurrentScene);

            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == flashbackScene, 120));

            FlashbackManager.returningFromFlashback = true;
            SceneLoader.Load("scene1");
            Player.Run(1);
            FlashbackManager back = Tavern(character);
            Player.Run(2);
            Assert.False(FlashbackManager.returningFromFlashback);
            Assert.False(FlashbackManager.startingFlashback);
            Assert.True(Fade(TavernCameraController.instance).color.a < 1f);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void NewSceneFromFlashbackQueuesItBehindTheTitleCard()
        {
            Player.OpenScene("flashback_fighter_4");
            FlashbackManager manager = Make<FlashbackManager>("FlashbackManager");

            manager.NewSceneFromFlashback("flashback_fighter_5");
            Player.Run(1);

            Assert.Equal("flashback_text", SceneLoader.CurrentScene);
            Assert.Equal("flashback_fighter_5", FlashbackManager.queuedScene);
        }

        [Fact]
        public void TheSurvivorMapsTitleCardAfterTheFifthBattleIsTheBossRushs()
        {
            Player.OpenScene("flashback_survivor_5");
            GameData.SurvivorData.progressFlags.AddRange(new[] { "Part1Complete", "flashback_survivor_2", "flashback_survivor_5" });
            Make<FlashbackManager>("FlashbackManager").NewSceneFromFlashback("flashback_survivor_map");
            Player.Run(1);

            TextMeshPro title = Text("Title");
            TitleCard(title, Text("Date"), Text("Mod"),
                new FlashbackTextScene.FlashbackIntroEntry { scene = "Map_AliensMod", gameName = "Aliens" },
                new FlashbackTextScene.FlashbackIntroEntry { scene = "Map_BossRush", gameName = "Boss Rush" });
            Player.Run(30);
            Assert.Equal("<i>Boss Rush</i>\n", title.text);
        }

        /// <summary>A music loop whose Koreography carries one text cue at the given sample.</summary>
        private static void MusicWithCue(string loop, int sample, string cue)
        {
            KoreographyTrack track = new KoreographyTrack { EventID = loop };
            track.AddEvent(new KoreographyEvent { StartSample = sample, EndSample = sample, Payload = new TextPayload { TextVal = cue } });
            Koreography koreography = new Koreography { name = loop };
            koreography.AddTrack(track);
            Koreographer.Instance.LoadKoreography(koreography);
            AudioController.Instance.SetLoop(loop);
        }

        [Fact]
        public void FinalSceneEndCueSavesThePostGameAndLoadsTheCredits()
        {
            Player.OpenScene("final_scene");
            SceneLoader.Initialize();
            MusicWithCue("finalscene_1", 22050, "End Scene");
            Make<FinalSceneSequencer>("FinalSceneSequencer", f =>
            {
                Set(f, "cam", Make<BasicCameraController>("Camera", c =>
                {
                    c.gameObject.AddComponent<Camera>();
                    Set(c.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", FadeScreen(c.transform));
                }));
                Set(f, "butlerAnim", new GameObject("Butler").AddComponent<Animator>());
                Set(f, "videoPlayer", new GameObject("Video").AddComponent<UnityEngine.Video.VideoPlayer>());
            });

            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "credits_2", 120));

            Assert.Contains("\"sceneId\":\"scene1\"", File.ReadAllText(SaveManager.SaveDataPath + "/SaveData.hexsave"));

            // The next run loads that save: the game counts as beaten and the title screen offers chapter select.
            SaveManager.saveFile = null;
            SaveManager.Load();
            Assert.True(GameData.GameCompleted);
            SceneLoader.Load("start_screen");
            Player.Run(1);
            ChapterAndAchievementTests.MakeCursor();
            ChapterAndAchievementTests.MakeStartScreen(null);
            Player.Run(2);
            // Find sees active objects only.
            Assert.NotNull(GameObject.Find("chapterSelectBox"));
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void EndCreditsQuitWhenTheVideoEnds()
        {
            Player.OpenScene("credits_2");
            UnityEngine.Video.VideoPlayer video = new GameObject("Video").AddComponent<UnityEngine.Video.VideoPlayer>();
            video.clip = new UnityEngine.Video.VideoClip();
            Make<EndCreditsScene>("EndCreditsScene", e => Set(e, "player", video));
            // The scene's player plays on awake.
            video.Play();

            Player.Run(30);
            Assert.Equal(0, ApplicationRecord.QuitCount);
            Player.Run(40);

            Assert.Equal(1, ApplicationRecord.QuitCount);
        }

        [Fact]
        public void BetaEndScreenOpensTheSurveyOnEnter()
        {
            Player.OpenScene("beta_end");
            Make<BetaEndScreen>("BetaEndScreen");
            Player.Run(2);

            Keys.Press(KeyCode.Return);
            Player.Run(1);

            Assert.Equal(new[] { "https://feedback.example/beta-survey" }, ApplicationRecord.OpenedUrls);
        }

        [Fact]
        public void PurgatoryWalkEndsBackInTheTavern()
        {
            Player.OpenScene("purgatory");
            SceneLoader.Initialize();
            CharacterMovement walker = Make<CharacterMovement>("Player", m =>
            {
                m.gameObject.AddComponent<BoxCollider2D>();
                m.animController = Make<CharacterAnimationController>("Body", a => a.gameObject.AddComponent<Animator>(), m.transform);
                Make<HeadRotator>("Head", null, m.animController.transform);
                Make<CharacterFace>("Face", null, m.transform);
            });
            Camera camera = Make<Camera>("Camera", c => c.gameObject.AddComponent<BasicFollowCamera>());
            Transform Marker(float x)
            {
                Transform marker = new GameObject("Marker").transform;
                marker.position = new Vector3(x, 0f, 0f);
                return marker;
            }
            Make<PurgatorySceneManager>("PurgatorySceneManager", p =>
            {
                Set(p, "player", walker);
                Set(p, "camera", camera);
                Set(p, "lightCamera", new GameObject("LightCamera").AddComponent<Camera>());
                Set(p, "fadeAnimation", new GameObject("Fade").AddComponent<Animation>());
                Set(p, "emotionMarker1", Marker(1f));
                Set(p, "emotionMarker2", Marker(2f));
                Set(p, "emotionMarker3", Marker(3f));
                Set(p, "endMarker", Marker(4f));
                Set(p, "lookMarker", Marker(5f));
            });
            Player.Run(60);
            Assert.Equal(0f, walker.transform.position.x);

            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => walker.rightMovementBlocked, 300));
            Buttons.Release("MoveRight");
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "scene1", 900));

            Assert.True(FlashbackManager.returningFromFlashback);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void DatingSimShowsALineAPressThenSavesAndQuits()
        {
            Player.OpenScene("dating_sim");
            TextMeshPro text = Text("MainText");
            Make<DatingSimScene>("DatingSimScene", d =>
            {
                Set(d, "preSphinxLines", new List<string> { "Hello.", "Anyone?" });
                Set(d, "sphinxLines", new List<string> { "A riddle." });
                Set(d, "mainText", text);
                Set(d, "namePanelAnim", new GameObject("NamePanel").AddComponent<Animation>());
                Set(d, "sphinxAnim", new GameObject("Sphinx").AddComponent<Animator>());
            });
            List<string> shown = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Buttons.Press("Confirm");
                Player.Run(2);
                shown.Add(text.text);
            }
            Assert.Equal(new[] { "Hello.", "Anyone?", "A riddle." }, shown);
            Assert.Equal(0, ApplicationRecord.QuitCount);

            Buttons.Press("Confirm");
            Player.Run(2);

            Assert.Equal(1, ApplicationRecord.QuitCount);
            Assert.True(File.Exists(SaveManager.SaveDataPath + "/SaveData.hexsave"));
        }

        [Fact]
        public void VisualEventSightingIsSavedAndSpentOnTheNextLoad()
        {
            Player.OpenScene("scene1");
            SceneLoader.Initialize();
            Tavern(Character.Type.Platformer);
            VisualEvent ghost = Make<VisualEvent>("Ghost", v => Set(v, "maxPossibleSightings", 1));
            Player.Run(2);
            Assert.True(ghost.gameObject.activeSelf);
            SaveManager.Save();

            SaveManager.saveFile = null;
            SaveManager.Load();
            SceneLoader.Load("scene1");
            Player.Run(1);
            Tavern(Character.Type.Platformer);
            VisualEvent again = Make<VisualEvent>("Ghost", v => Set(v, "maxPossibleSightings", 1));

            Assert.False(again.gameObject.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void TimeSlowLastsItsRealTimeThenRestoresFullSpeed()
        {
            Player.OpenScene("scene1");
            ScreenEffects effects = Make<ScreenEffects>("Effects");

            effects.TimeSlow(0.2f, 0.5f);
            Player.Run(2);
            Assert.Equal(0.2f, Time.timeScale);
            Player.Run(20);
            Assert.Equal(0.2f, Time.timeScale);
            Player.Run(15);

            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>The barkeep as the tavern holds him: wandering wheelchair, side and front faces.</summary>
        private static Character Barkeep()
        {
            Character barkeepCharacter = MakeCharacter(Character.Type.Other, true);
            barkeepCharacter.transform.position = new Vector3(0f, 2.25f, 0f);
            BarkeepNPC barkeep = barkeepCharacter.GetComponent<BarkeepNPC>() ?? barkeepCharacter.gameObject.AddComponent<BarkeepNPC>();
            GameObject sideFace = barkeepCharacter.GetComponent<BarkeepDialogue>().face.gameObject;
            GameObject frontFace = Child(barkeepCharacter.animationController.gameObject, "FrontFace", 0.5f, 1.5f);
            frontFace.SetActive(false);
            frontFace.AddComponent<CharacterFace>().eyes = Child(frontFace, "Eyes").AddComponent<CharacterEyes>();
            frontFace.GetComponent<CharacterFace>().eyes.gameObject.AddComponent<SpriteRenderer>();
            Set(frontFace.GetComponent<CharacterFace>(), "headItemMarker", Child(frontFace, "ItemMarker").transform);
            frontFace.AddComponent<HeadRotator>();
            Set(barkeepCharacter.GetComponent<BarkeepDialogue>(), "sideFace", sideFace);
            Set(barkeepCharacter.GetComponent<BarkeepDialogue>(), "frontFace", frontFace);
            Set(barkeep, "animController", barkeepCharacter.animationController);
            GameObject wheelchair = new GameObject("Wheelchair");
            wheelchair.AddComponent<AudioSource>();
            Set(barkeep, "wheelchairAudio", wheelchair.AddComponent<RoomAudioSource>());
            return barkeepCharacter;
        }

        [Fact]
        public void FestivalDemoReloadAfterTheLastFlashbackPlaysTheEndingAndLoadsTheEndScreen()
        {
            ScriptDefines.SXSW_DEMO = true;
            // The survivor flashback was the third part: the reload of the tavern plays the fourth.
            SXSWIntroSequencer.demoProgress = 3;
            Player.OpenScene("scene1_DEMO");
            SceneLoader.Initialize();
            Character barkeepCharacter = Barkeep();
            BarkeepNPC barkeep = barkeepCharacter.GetComponent<BarkeepNPC>();
            GameObject cameraObject = MainCamera();
            AddCursor();
            List<Character> characters = WalkableTavern(cameraObject, new[] { barkeepCharacter }, (Character.Type.Platformer, 6f), (Character.Type.Fighter, 10f));

            GameObject gramophoneObject = new GameObject("Gramophone");
            gramophoneObject.SetActive(false);
            gramophoneObject.AddComponent<Animator>();
            AudioSource music = new GameObject("GramophoneMusic").AddComponent<AudioSource>();
            GramophoneInteractable gramophone = gramophoneObject.AddComponent<GramophoneInteractable>();
            Set(gramophone, "audioSource", music.gameObject.AddComponent<RoomAudioSource>());
            gramophoneObject.SetActive(true);
            music.Play();
            characters[1].Dialogue.mouth = Child(characters[1].Dialogue.face.gameObject, "Mouth").AddComponent<CharacterMouth>();
            IdleChatter Chatter(string name) => Make<IdleChatter>(name, c => Set(c, "speakers", new List<HumanDialogue> { characters[1].Dialogue }));
            IdleChatter chatter1 = Chatter("Chatter1");
            IdleChatter chatter2 = Chatter("Chatter2");
            Animator phoneAnim = new GameObject("Phone").AddComponent<Animator>();
            phoneAnim.enabled = false;
            AudioSource phoneAudio = phoneAnim.gameObject.AddComponent<AudioSource>();
            phoneAudio.enabled = false;
            Camera uiCamera = new GameObject("UICamera").AddComponent<Camera>();
            Make<SXSWIntroSequencer>("SXSWIntroSequencer", s =>
            {
                Set(s, "barkeep", barkeep);
                Set(s, "initialCharacter", characters[0]);
                Set(s, "UICamera", uiCamera);
                Set(s, "phoneAnim", phoneAnim);
                Set(s, "phoneAudio", phoneAudio);
                Set(s, "gramophone", gramophone);
                Set(s, "chatter1", chatter1);
                Set(s, "chatter2", chatter2);
                s.part1Enable = new List<GameObject>();
                s.part2Enable = new List<GameObject>();
            });
            Player.Run(10);
            Assert.Equal(4, SXSWIntroSequencer.demoProgress);
            Assert.Same(barkeepCharacter, CharacterSelector.instance.currentCharacter);
            Assert.Equal(-2.75f, barkeepCharacter.transform.position.x);
            Assert.Equal(4f, uiCamera.orthographicSize);

            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "end_demo_SXSW", 3000));

            Assert.True(phoneAnim.enabled);
            Assert.False(music.isPlaying);
            Assert.False(chatter1.enabled);
            Assert.False(chatter2.enabled);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void FinalSceneChoiceWaitsForTheCursorOnTheMarkerThenOpensTheHex()
        {
            Player.OpenScene("final_scene");
            SceneLoader.Initialize();
            Character barkeepCharacter = Barkeep();
            GameObject cameraObject = MainCamera();
            AddCursor();
            WalkableTavern(cameraObject, new[] { barkeepCharacter }, (Character.Type.Platformer, 6f));
            DialogueEvent opening = new DialogueEvent { id = "FinalSceneBarkeep1" };
            opening.conditions.actorIds.Add("Barkeep");
            opening.mainLines.Add(new DialogueEvent.Line("Barkeep", "[w:0.5]"));
            EventManager.dialogueEvents.Add(opening);
            KoreographyTrack track = new KoreographyTrack { EventID = "finalscene_1" };
            track.AddEvent(new KoreographyEvent { StartSample = 22050, EndSample = 22050, Payload = new TextPayload { TextVal = "Pre Time Stop" } });
            track.AddEvent(new KoreographyEvent { StartSample = 33075, EndSample = 33075, Payload = new TextPayload { TextVal = "Time Stop" } });
            Koreography koreography = new Koreography { name = "finalscene_1" };
            koreography.AddTrack(track);
            Koreographer.Instance.LoadKoreography(koreography);
            AudioController.Instance.SetLoop("finalscene_1");

            GameObject artifact = new GameObject("Artifact");
            artifact.AddComponent<Animation>();
            artifact.AddComponent<JitterPosition>().enabled = false;
            Transform marker = new GameObject("CursorMarker").transform;
            marker.position = new Vector3(3f, 1f, 0f);
            GameObject Inactive(string name)
            {
                GameObject go = new GameObject(name);
                go.SetActive(false);
                return go;
            }
            GameObject portalEdge = Inactive("PortalEdge");
            GameObject windowPortal = Inactive("WindowPortal");
            Make<FinalSceneSequencer>("FinalSceneSequencer", f =>
            {
                Set(f, "cam", Make<BasicCameraController>("Camera", c =>
                {
                    c.gameObject.AddComponent<Camera>();
                    Set(c.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", FadeScreen(c.transform));
                }));
                Set(f, "flasher", Make<LightningFlasher>("Flasher", l =>
                {
                    Set(l, "lightning", new GameObject("Lightning").AddComponent<SpriteRenderer>());
                    Set(l, "lightningSprites", new List<Sprite> { null });
                    Set(l, "startDelay", 1000f);
                }));
                Set(f, "artifact", artifact.transform);
                Set(f, "artifactGlow", new GameObject("Glow").transform);
                Set(f, "barkeepAnim", barkeepCharacter.animationController.GetComponent<Animator>());
                Set(f, "barkeepSpeaker", barkeepCharacter.GetComponent<BarkeepDialogue>());
                Set(f, "butlerAnim", new GameObject("Butler").AddComponent<Animator>());
                Set(f, "characters", new List<Character>());
                Set(f, "tableCorners", new List<Animation>());
                Set(f, "windowPortal", windowPortal);
                Set(f, "cursorMarker", marker);
                Set(f, "effectsCamera", Inactive("EffectsCamera").AddComponent<Camera>());
                Set(f, "edgeDistortion", Inactive("EdgeDistortion"));
                Set(f, "edgeParticles", Inactive("EdgeParticles"));
                Set(f, "portalEdge", portalEdge);
                Set(f, "environmentAnim", new GameObject("Environment").AddComponent<Animation>());
                Set(f, "spiderAnim", new GameObject("Spider").AddComponent<Animator>());
                Set(f, "videoPlayer", new GameObject("Video").AddComponent<UnityEngine.Video.VideoPlayer>());
            });

            Assert.True(Player.RunUntil(() => Time.timeScale == 0.25f, 3000));
            Assert.True(windowPortal.activeSelf);
            Player.Run(300);
            Assert.Equal(0.25f, Time.timeScale);
            Assert.False(portalEdge.activeSelf);

            Mouse.Position = Camera.main.WorldToScreenPoint(marker.position);
            Assert.True(Player.RunUntil(() => portalEdge.activeSelf, 600));

            Assert.Equal(1f, Time.timeScale);
            Assert.False(Cursor.instance.enabled);
            Assert.False(windowPortal.activeSelf);
            Assert.Empty(Player.Errors);
        }
    }
}
