/*
 * Drives whole boss and epilogue scenes of the survivor chapter, one frame at a time, with a
 * simulated player. Each test follows the same steps: open a scene with Begin, place units with
 * MakeUnit, start the scene's sequencer with Start and a callback that fills its private fields,
 * then click tiles and run frames until the next scene loads. Each test ends by asserting that no
 * errors were logged and that the progress flags were set. The test class shares two pieces of
 * static state with the game: the dialogue events it adds and
 * FlashbackManager.returningFromFlashback. Dispose undoes both after each test so that later tests
 * start clean.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSurvivor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The boss rush, the hardcore epilogue, the return chain and the chapter's exit.</summary>
    public class SurvivorBossTests : SurvivorTest, System.IDisposable
    {
        /// <summary>
        /// Holds the events this test pushed into the static EventManager.dialogueEvents list, so
        /// that Dispose removes exactly these and leaves every other event in place.
        /// </summary>
        private readonly List<DialogueEvent> addedEvents = new List<DialogueEvent>();

        /// <summary>
        /// xUnit creates a new instance for each test and calls this method after the test. The
        /// unqualified Dispose() call below cannot reach this explicit interface method by name, so
        /// it goes to the base class's cleanup rather than recursing.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            // Removes the events by reference before the base cleanup runs; events with the same
            // id that were added elsewhere stay.
            EventManager.dialogueEvents.RemoveAll(e => addedEvents.Contains(e));
            // The final-map test expects this static flag to become true, so it is reset here to
            // keep it from carrying into the next test.
            FlashbackManager.returningFromFlashback = false;
            Dispose();
        }

        /// <summary>A one-line dialogue event of the given id (the game's dialogue data holds no events).</summary>
        private void AddEvent(string id, string actor, params string[] actors)
        {
            // Initialize runs before the event is added, so the new event is appended to the
            // static list after that call.
            EventManager.Initialize();
            DialogueEvent e = new DialogueEvent { id = id };
            // The actor ids become the event's conditions, while the single actor passed first
            // speaks the event's only line.
            e.conditions.actorIds.AddRange(actors);
            e.mainLines.Add(new DialogueEvent.Line(actor, "..."));
            EventManager.dialogueEvents.Add(e);
            // The event is recorded here so that Dispose can take it back out of the static list.
            addedEvents.Add(e);
        }

        /// <summary>The boss music with a beat every quarter second.</summary>
        private static void BeatMusic(string loop)
        {
            // The track's EventID is the loop name, which is the same id the test later sets as
            // the scene's musicId, so the scene plays this track.
            SonicBloom.Koreo.KoreographyTrack track = new SonicBloom.Koreo.KoreographyTrack { EventID = loop };
            for (int i = 0; i < 4; i++)
            {
                // This gives four zero-length events at 0.1, 0.35, 0.6 and 0.85 seconds. The cast
                // truncates seconds times 44100 to whole samples: 4410, 15435, 26460 and 37485.
                int sample = (int)((0.1f + i * 0.25f) * 44100);
                track.AddEvent(new SonicBloom.Koreo.KoreographyEvent { StartSample = sample, EndSample = sample });
            }
            SonicBloom.Koreo.Koreography music = new SonicBloom.Koreo.Koreography { name = loop };
            music.AddTrack(track);
            // Loading the koreography into the shared Koreographer instance is what makes these
            // beats fire while the scene plays the loop.
            SonicBloom.Koreo.Koreographer.Instance.LoadKoreography(music);
        }

        [Fact]
        public void DannySwapsInAGunbotThenFallsAndTheGunbotsBobToTheBeat()
        {
            Begin("flashback_survivor_5", 5, 3);
            BeatMusic("survivor_dustbowldanny");
            Unit survivor = MakeUnit<Unit>("Survivor", "survivor", true, 0, 1, 1, 1, 5, 3);
            Unit rocky = MakeUnit<Unit>("Rocky", "rocky", true, 3, 2, 2, 1, 5, 3);
            DustbowlDannyEnemy danny = MakeUnit<DustbowlDannyEnemy>("danny", "danny", false, 2, 1, 0, 1, 0, 1);
            // The gunbot starts at tile (4,0), which is where Danny ends up after the swap
            // asserted below.
            GunbotEnemy gunbot = MakeUnit<GunbotEnemy>("gunbot", "gunbot", false, 4, 0, 0, 3, 1, 1, g =>
            {
                // The body, arm and gun all draw with the one SpriteRenderer on the unit's
                // animated object, so the gunbot's sprite code has a renderer for each of its
                // parts.
                g.bodySR = g.armSR = g.gunSR = g.anim.GetComponent<SpriteRenderer>();
                // Facing is a private field, so it is set through reflection before the unit
                // wakes.
                Set(g, "startFacing", Facing.Down);
            });
            Start<Scene5Sequencer>("flashback_survivor_6", new List<Unit> { survivor, rocky }, new List<EnemyUnit> { danny, gunbot }, new List<string> { "Survivor", "Rocky", "danny" },
                scene => Set(scene, "musicId", "survivor_dustbowldanny"));
            Animator bot = gunbot.anim.GetComponent<Animator>();
            Assert.True(Player.RunUntil(() => units.BattleStarted, 900));
            // The idle bob flips on each beat of the boss music.
            Assert.True(Player.RunUntil(() => bot.GetBool("idle_upbeat"), 60));
            // Each 60-frame window must see one edge of the bool, first true and then false, which
            // shows that consecutive beats keep toggling it.
            Assert.True(Player.RunUntil(() => !bot.GetBool("idle_upbeat"), 60));

            // The survivor strikes at Danny: he swaps places with the gunbot, which takes the hit.
            Click(new Vector2(0f, 1f));
            Click(new Vector2(1f, 1f));
            Player.Run(120);
            Click(new Vector2(2f, 1f));
            Player.Run(400);
            Assert.True(gunbot.IsDead);
            // Danny now stands on the gunbot's starting tile (4,0), which proves the two swapped
            // places before the hit landed.
            Assert.Same(grid.grid[4, 0], danny.currentSpace);

            // Exposed, he falls to Rocky; the boss rush moves on.
            Click(new Vector2(3f, 2f));
            Click(new Vector2(4f, 1f));
            Player.Run(120);
            Click(new Vector2(4f, 0f));
            // The error log is passed as the assertion message, so a timeout reports what went
            // wrong along the way.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_6", 3000), Errors());
            Assert.True(Player.Errors.Count == 0, Errors());
            // The finished scene's own id is stored in the progress flags.
            Assert.Contains("flashback_survivor_5", GameData.SurvivorData.progressFlags);
        }
    
        [Fact]
        public void SadoHitAfterTheRewindLoadsHardcoreModeAndRecordsTheScene()
        {
            Begin("flashback_survivor_7", 9, 5);
            // Provides the taunt that the sequencer plays after the rewind; it is spoken by Sado
            // and requires Sado as an actor.
            AddEvent("FlashbackSado2", "Sado", "Sado");
            // The survivor goes by his own name here (the rewind respawns units by name).
            Unit survivor = MakeUnit<Unit>("Rust", "survivor", true, 0, 0, 8, 4, 1, 3);
            Unit rocky = MakeUnit<Unit>("Rocky", "rocky", true, 2, 2, 1, 1, 1, 1);
            SadoEnemy sado = MakeUnit<SadoEnemy>("Sado", "sado", false, 6, 2, 0, 5, 5, 9);
            // The mod window starts inactive and is given to the sequencer, which is left to open
            // it.
            GameObject window = new GameObject("ModWindow");
            window.SetActive(false);
            AutoScrollText scroll = window.AddComponent<AutoScrollText>();
            Start<Scene7Sequencer>("flashback_survivor_8", new List<Unit> { survivor, rocky }, new List<EnemyUnit> { sado }, new List<string> { "Rust", "Rocky", "Sado" },
                scene => Set(scene, "modWindow", scroll));
            // The end-turn button sits at (-3,3), off the grid, and the click further down on that
            // point ends the player's turn.
            EndTurnButtonAt(new Vector2(-3f, 3f));
            Assert.True(Player.RunUntil(() => units.BattleStarted, 900));

            // The turn passes; Sado strikes Rocky down and the rewind opens.
            Player.Run(150);
            Click(new Vector2(-3f, 3f));
            // Sado's attack on Rocky puts the turn tracker into reversing mode, which is what
            // opens the rewind controls.
            Assert.True(Player.RunUntil(() => TurnTracker.instance.Reversing, 900), Errors());
            Player.Run(30);
            // The Reverse and Confirm buttons are looked up by name only once they exist, so the
            // short waits between the clicks matter.
            Button("Reverse").onClick.Invoke();
            Player.Run(10);
            Button("Confirm").onClick.Invoke();
            Player.Run(60);
            // The reversal rewrote the history: Rocky is gone and Sado waits in the far corner.
            Assert.DoesNotContain(units.team, u => u.stats.unitId == "rocky");
            EnemyUnit boss = units.enemyTeam[0];
            Assert.Same(grid.grid[8, 4], boss.currentSpace);
            // Sado's taunt plays; then the survivor strikes back.
            Assert.True(Player.RunUntil(() => !DialogueHandler.instance.interactionOccurring, 600));
            Player.Run(10);

            // The survivor goes from (0,0) along the bottom row to (8,0), then attacks Sado at
            // (8,4) in the far corner.
            Click(new Vector2(0f, 0f));
            Click(new Vector2(8f, 0f));
            Player.Run(120);
            Click(new Vector2(8f, 4f));
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_8", 900), Errors());
            Assert.True(Player.Errors.Count == 0, Errors());
            // The scene's own id is recorded in the progress flags once the next scene has loaded.
            Assert.Contains("flashback_survivor_7", GameData.SurvivorData.progressFlags);
        }

        /// <summary>A speaker standing apart from the grid, with a face and an animated body.</summary>
        private static HumanDialogue Bystander(string name, Vector2 pos)
        {
            // The speaker's hierarchy is root, then Art with an Animator, then Face under Art,
            // then Mouth under Face. The position given is off the grid, so the speaker is never a
            // tile's occupant.
            GameObject obj = new GameObject(name);
            obj.transform.position = pos;
            HumanDialogue speaker = obj.AddComponent<HumanDialogue>();
            GameObject art = new GameObject("Art");
            art.transform.SetParent(obj.transform, false);
            art.AddComponent<Animator>();
            speaker.face = new GameObject("Face").AddComponent<CharacterFace>();
            speaker.face.transform.SetParent(art.transform, false);
            speaker.mouth = new GameObject("Mouth").AddComponent<CharacterMouth>();
            speaker.mouth.transform.SetParent(speaker.face.transform, false);
            // The face and the speaker hold the same CharacterMouth object.
            speaker.face.mouth = speaker.mouth;
            return speaker;
        }

        [Fact]
        public void HardcoreEpilogueAfterTheLastRaiderMarksHardcoreModeComplete()
        {
            // Scene 9 must set HardcoreModeStarted by the time the battle starts, which the first
            // assertion checks.
            Begin("flashback_survivor_9", 5, 3);
            Unit survivor = MakeUnit<Unit>("Survivor", "survivor", true, 0, 1, 3, 1, 1, 3);
            EnemyUnit raider = MakeUnit<EnemyUnit>("Raider", "raider", false, 4, 1, 0, 1, 1, 1);
            // The edge object starts active; the final assertion expects the epilogue to have
            // switched it off.
            GameObject edge = new GameObject("HardcoreEdge");
            GameObject blood = new GameObject("Blood");
            // The blood pools, news rip and back camera all start hidden, leaving it to the
            // sequencer to reveal them.
            blood.SetActive(false);
            GameObject rip = new GameObject("NewsRip");
            rip.SetActive(false);
            Camera back = new GameObject("BackCamera").AddComponent<Camera>();
            back.gameObject.SetActive(false);
            GameObject window = new GameObject("ModWindow");
            window.SetActive(false);
            AutoScrollText scroll = window.AddComponent<AutoScrollText>();
            Start<Scene9Sequencer>("flashback_survivor_map", new List<Unit> { survivor }, new List<EnemyUnit> { raider }, new List<string> { "Survivor" }, scene =>
            {
                // Only the survivor speaks at the raiders' door in this cut-down cast.
                Set(scene, "raiderDoorSpeakerIds", new List<string> { "Survivor" });
                Set(scene, "cacheMaster", Bystander("CacheMaster", new Vector2(3f, 4f)));
                Set(scene, "butler", Bystander("Butler", new Vector2(4f, 4f)));
                Set(scene, "environmentFadeAnim", new GameObject("Environment").AddComponent<Animation>());
                Set(scene, "modWindow", scroll);
                Set(scene, "bloodPools", new List<GameObject> { blood });
                Set(scene, "hardcoreEdge", edge);
                Set(scene, "backCamera", back);
                Set(scene, "newsRip", rip);
            });
            Assert.True(Player.RunUntil(() => units.BattleStarted, 900));
            Assert.Contains("HardcoreModeStarted", GameData.SurvivorData.progressFlags);
            // The camera drifts back from the raiders' door first.
            Player.Run(180);
            StrikeFromTheLeft();
            // The last raider falls; the epilogue runs to the mod window.
            Assert.True(Player.RunUntil(() => raider.IsDead, 300));
            // The epilogue is long, so the wait allows up to 4000 frames before the map loads.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_map", 4000), Errors());
            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Contains("HardcoreModeComplete", GameData.SurvivorData.progressFlags);
            Assert.False(edge.activeSelf);
        }

        /// <summary>Rust meets Rocky in the city, who turns into Sado.</summary>
        private void CityScene()
        {
            // Replaces the test's camera with a fresh rig, because the city scene has no battle
            // setup of its own.
            camera = Rig();
            HumanDialogue rust = Bystander("Rust", new Vector2(-1f, 0f));
            // Only Rust is given eyes, for the city sequence to animate.
            rust.face.eyes = rust.face.gameObject.AddComponent<CharacterEyes>();
            HumanDialogue rocky = Bystander("Rocky", new Vector2(1f, 0f));
            GameObject sadoObj = new GameObject("Sado");
            sadoObj.SetActive(false);
            // The object is inactive when the component is added, so Unity holds back Awake and
            // OnEnable until SetActive(true) below. By then the face and mouth are already
            // assigned.
            VoiceChangingDialogue sado = sadoObj.AddComponent<VoiceChangingDialogue>();
            // Sado reuses Rocky's face and mouth objects, so a single set of features serves both
            // speakers.
            sado.face = rocky.face;
            sado.mouth = rocky.mouth;
            sadoObj.SetActive(true);
            GameObject seqObj = new GameObject("CityReturn");
            seqObj.SetActive(false);
            // The same deferral applies here: every private field is filled in before activation
            // starts the sequence.
            CityReturnSequence city = seqObj.AddComponent<CityReturnSequence>();
            Set(city, "rust", rust);
            Set(city, "rocky", rocky);
            Set(city, "sado", sado);
            Set(city, "rockyFace", new GameObject("RockyFace"));
            Set(city, "sadoFace", new GameObject("SadoFace"));
            Set(city, "smokeParticles", new GameObject("Smoke"));
            Set(city, "reverbZone1", new GameObject("Reverb1").AddComponent<AudioReverbZone>());
            Set(city, "reverbZone2", new GameObject("Reverb2").AddComponent<AudioReverbZone>());
            seqObj.SetActive(true);
        }

        [Fact]
        public void ReverseBattleLeadsToTheCityWhereSadoTakesOverThenTheForestHitEndsOnTheFinalMap()
        {
            Begin("flashback_survivor_reverse_battle", 5, 3);
            Unit survivor = MakeUnit<Unit>("Survivor", "survivor", true, 0, 1, 3, 1, 1, 3);
            EnemyUnit raider = MakeUnit<EnemyUnit>("Raider", "raider", false, 4, 1, 0, 1, 1, 1);
            Start<ReverseBattleSequencer>("flashback_survivor_city_return", new List<Unit> { survivor }, new List<EnemyUnit> { raider }, new List<string> { "Survivor" });
            StrikeFromTheLeft();
            // The reverse battle only has to hand off to the city scene; the city objects are
            // built afterwards by CityScene.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_city_return", 900), Errors());

            CityScene();
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_forest_return", 3000), Errors());
            Assert.Contains("SadoModComplete", GameData.SurvivorData.progressFlags);

            // Back in the forest the survivor strikes at Rust himself: slow motion, then the final map.
            Begin("flashback_survivor_forest_return", 5, 3);
            survivor = MakeUnit<Unit>("Survivor", "survivor", true, 0, 1, 3, 1, 1, 3);
            RustEnemy rust = MakeUnit<RustEnemy>("Rust", "rust", false, 4, 1, 0, 1, 1, 3);
            Start<ForestScene2Sequencer>("flashback_survivor_map", new List<Unit> { survivor }, new List<EnemyUnit> { rust }, new List<string> { "Survivor", "Rust" },
                scene => Set(scene, "rust", rust.transform));
            StrikeFromTheLeft();
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_map_final", 900), Errors());
            Assert.True(Player.Errors.Count == 0, Errors());
            // The slow motion from the strike has to be undone by the time the final map loads.
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>Once the battle has settled, the survivor at (0,1) walks to (3,1) and strikes the enemy at (4,1).</summary>
        private void StrikeFromTheLeft()
        {
            // All three scenes that use this helper place the survivor at (0,1) and a single enemy
            // at (4,1).
            Assert.True(Player.RunUntil(() => units.BattleStarted, 900));
            // Gives the opening camera and intro 120 frames to settle before the first click.
            Player.Run(120);
            Click(new Vector2(0f, 1f));
            // The survivor walks three tiles to (3,1), which puts the enemy at (4,1) next to it,
            // then attacks after 120 frames of walking.
            Click(new Vector2(3f, 1f));
            Player.Run(120);
            Click(new Vector2(4f, 1f));
        }

        [Fact]
        public void FinalMapConfirmPushesDebrisAndWalkingIntoTheLightReturnsToScene1()
        {
            Player.OpenScene("flashback_survivor_map_final");
            SceneLoader.Initialize();
            // A fresh save file and a cleared flag mean the final assertion can only pass if the
            // scene itself set the flag.
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            FlashbackManager.returningFromFlashback = false;
            MapNode a = Node("A", 1, new Vector2(0f, -2f), "");
            MapNode b = Node("B", 2, new Vector2(0f, 2f), "");
            // The link is added in both directions so the walker can path from A to B.
            a.connectedNodes.Add(b);
            b.connectedNodes.Add(a);
            PlayerMapMovement walker = MapScene(a, a, b);

            GameObject sceneObj = new GameObject("FinalMapScene");
            sceneObj.SetActive(false);
            // The trigger is 1 by 1 and centred on node B at (0,2), so walking onto B enters it.
            sceneObj.transform.position = new Vector3(0f, 2f, 0f);
            BoxCollider2D trigger = sceneObj.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1f, 1f);
            FinalMapScene scene = sceneObj.AddComponent<FinalMapScene>();
            GameObject rain = new GameObject("Rain");
            Set(scene, "weatherObjects", new List<DigitalRuby.RainMaker.RainScript2D> { rain.AddComponent<DigitalRuby.RainMaker.RainScript2D>(), new GameObject("Wind").AddComponent<DigitalRuby.RainMaker.RainScript2D>() });
            GameObject audio = new GameObject("TrippyAudio");
            audio.AddComponent<AudioSource>();
            audio.AddComponent<AudioLowPassFilter>();
            Set(scene, "trippyAudio", audio.AddComponent<LerpVolume>());
            GameObject box = new GameObject("BackBox");
            box.AddComponent<SpriteRenderer>();
            box.AddComponent<BoxCollider2D>();
            Set(scene, "backBox", box.AddComponent<LerpAlpha>());
            // The large-debris list is left empty, so only the single rigidbody below receives the
            // push.
            Set(scene, "largeDebris", new List<LerpAlpha>());
            GameObject debris = new GameObject("Debris");
            debris.transform.position = new Vector3(3f, 0f, 0f);
            Rigidbody2D body = debris.AddComponent<Rigidbody2D>();
            // Gravity is turned off so that any velocity the debris has comes from the ring's push
            // alone.
            body.gravityScale = 0f;
            Set(scene, "debrisRigidbodies", new List<Rigidbody2D> { body });
            GameObject effectsObj = new GameObject("FinalMapEffects");
            FinalMapEffects effects = effectsObj.AddComponent<FinalMapEffects>();
            // The effects are given A and B as their markers and take the chromatic aberration
            // component from the main camera.
            Set(effects, "startMarker", a.transform);
            Set(effects, "endMarker", b.transform);
            Set(effects, "abberation", Camera.main.GetComponent<LerpChromaticAbberation>());
            Set(scene, "mapEffects", effects);
            sceneObj.SetActive(true);
            Player.Run(60);

            // A press away from the nodes sends a ring out and pushes the debris away from it.
            Mouse.Position = Screen(new Vector2(1f, 0f));
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.True(body.velocity.x > 0f, body.velocity.ToString());

            // Clicking B walks the player into the trigger, which is what ends the flashback.
            Click(new Vector2(0f, 2f));
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "scene1", 1500), Errors());
            Assert.True(FlashbackManager.returningFromFlashback);
            Assert.True(Player.Errors.Count == 0, Errors());
        }

        private static UnityEngine.UI.Button Button(string name)
        {
            // GameObject.Find only finds active objects, so this must be called while the button
            // is showing.
            return GameObject.Find(name).GetComponent<UnityEngine.UI.Button>();
        }
    }
}
