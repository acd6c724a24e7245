/*
 * Drives the fighter flashback scenes frame by frame, with each scene assembled from bare
 * GameObjects. Fighters are built as out-of-scene prefabs for sequencers to copy, private
 * serialized fields are filled by reflection through Set, and Arena supplies the camera, cursor,
 * bars, banner, combo text, dialogue handler and cached hit effect that the fight tests use. Tests
 * steer input through Mouse and Buttons, aim strikes by cursor height, and step frames until a
 * knock-out, a scene load or a spoken line is seen. Long flows live in helpers (TutorialToDefence,
 * CookToFirstPieServed, ChampionArena) that later tests continue from.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using FlashbackFighter;
using SaveLoad;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The fighter flashback: fights, the tutorial, the gauntlet, patches, the montage and champion, the cooking, the secrets.</summary>
    public class FighterTests : StandInTest, IDisposable
    {
        /// <summary>
        /// Every test starts from a new SaveFile and new options, since assertions read back
        /// patchRefs, side-quest values and flashback states.
        /// </summary>
        public FighterTests()
        {
            SaveManager.saveFile = new SaveFile();
            GameOptions.options = new OptionsSaveData();
            InGameOptions.Paused = false;
            EventManager.Initialize(true);
        }

        /// <summary>The hit effect prefab these tests put in HitEffect's cache is dropped again.</summary>
        public new void Dispose()
        {
            // loadedPrefab is a private static that HitEffectPrefab fills. Clearing it keeps one
            // test's effect object out of the next test.
            typeof(HitEffect).GetField("loadedPrefab", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            base.Dispose();
        }

        /// <summary>
        /// The object is built inactive so the component's Awake and OnEnable wait until fields has
        /// filled its serialized references. Reactivating the object then runs them with those
        /// values. The parent is set first, so the hierarchy is also in place at that point.
        /// </summary>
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
            // Any SetActive(false) made inside fields is undone here; the teleporter in the
            // gauntlet test is switched off again after Make for that reason.
            go.SetActive(true);
            return component;
        }

        /// <summary>An object in no scene, as a prefab asset is: its components run only in its copies.</summary>
        private static GameObject Prefab(string name, Transform parent = null)
        {
            // CreatePrefab is not public, so it is reached by reflection with the name as its only
            // argument.
            GameObject go = (GameObject)typeof(GameObject).GetMethod("CreatePrefab", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { name });
            if (parent != null)
            {
                go.transform.SetParent(parent);
            }
            return go;
        }

        private static Cursor MakeCursor()
        {
            // Built inactive like Make, so Cursor starts up with its 0.1 by 0.1 box collider and
            // its visibleCursor already attached.
            GameObject pointer = new GameObject("Cursor");
            pointer.SetActive(false);
            pointer.AddComponent<BoxCollider2D>().size = new Vector2(0.1f, 0.1f);
            Cursor cursor = pointer.AddComponent<Cursor>();
            cursor.visibleCursor = Make<VisibleCursor>("VisibleCursor", v => v.gameObject.AddComponent<SpriteRenderer>());
            pointer.SetActive(true);
            return cursor;
        }

        private static LayeredHealthBar Bar(string name)
        {
            // Each bar gets its own top-layer transform through the private topLayer field.
            return Make<LayeredHealthBar>(name, b => Set(b, "topLayer", new GameObject(name + "Top").transform));
        }

        private static LerpAlpha Screen(string name)
        {
            // White at alpha 0, so the fade and flash screens start invisible.
            return Make<LerpAlpha>(name, a => a.gameObject.AddComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f));
        }

        /// <summary>A fighter prefab: the body (its first child) with the animator, the markers and the stats.</summary>
        private static T Fighter<T>(string name, bool isPlayer, float x, float health = 100f) where T : FighterController
        {
            // Root and body are both out-of-scene prefabs. A sequencer is handed the root, and
            // only the copies it makes run.
            GameObject root = Prefab(name);
            root.transform.position = new Vector3(x, 0f, 0f);
            GameObject body = Prefab("Body", root.transform);
            Animator anim = body.AddComponent<Animator>();
            body.AddComponent<HittableCharacterAnimationController>();
            Prefab("Sprite", body.transform).AddComponent<SpriteRenderer>();
            root.AddComponent<LerpPosition>();
            T fighter = root.AddComponent<T>();
            fighter.isPlayer = isPlayer;
            fighter.name = name;
            fighter.anim = anim;
            // All three markers point at the body, so hands, feet and blocks share one reference
            // point.
            fighter.handHitMarker = fighter.footHitMarker = fighter.blockMarker = body.transform;
            // Every fighter deals a base 10 per hit unless a test replaces damageStats, as the
            // loss test does with 60.
            fighter.damageStats = new DamageStats { BaseAttackDamage = 10f };
            fighter.moveSpeed = 3f;
            fighter.attackRange = 3f;
            // maxHealth is private, hence Set. The default of 100 is raised to 10000 where an
            // opponent must never fall, and lowered to 5 for the champion's opponents.
            Set(fighter, "maxHealth", health);
            return fighter;
        }

        private static void HitEffectPrefab()
        {
            // The effect carries its animator and two particle systems. It is placed straight into
            // HitEffect's private static loadedPrefab, so hits in these tests find a prefab
            // already cached.
            GameObject effect = Prefab("HitEffect");
            HitEffect hit = effect.AddComponent<HitEffect>();
            Set(hit, "anim", effect.AddComponent<Animator>());
            Set(hit, "particles", Prefab("Particles", effect.transform).AddComponent<ParticleSystem>());
            Set(hit, "breakParticles", Prefab("Break", effect.transform).AddComponent<ParticleSystem>());
            typeof(HitEffect).GetField("loadedPrefab", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, effect);
        }

        /// <summary>What every fight scene holds: camera with its effects, cursor, bars, banner, combo text, dialogue.</summary>
        private static ScreenEffects Arena(bool fighterCamera = false)
        {
            // Sits at z -10 looking at the origin, which is what AimAt's pixel arithmetic assumes.
            Camera main = Make<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.position = new Vector3(0f, 0f, -10f);
                // fighterCamera chooses FighterCameraController over CameraController. The
                // gauntlet tests need it because their sequencer is handed
                // FighterCameraController.instance.
                if (fighterCamera)
                {
                    c.gameObject.AddComponent<FighterCameraController>();
                }
                else
                {
                    c.gameObject.AddComponent<CameraController>();
                }
                // The wipe clip is empty, so it carries no events. KnockOut waits for it to play
                // and then sends OnTransition itself.
                Animation wipe = c.gameObject.AddComponent<Animation>();
                wipe.clip = new AnimationClip { name = "wipe" };
                Set(c.gameObject.AddComponent<ScreenEffects>(), "wipeTransition", wipe);
            });
            MakeCursor();
            Make<HealthBarUI>("HealthBars", h =>
            {
                Set(h, "playerHealthBar", Bar("PlayerBar"));
                Set(h, "opponentHealthBar", Bar("OpponentBar"));
                Set(h, "opponentManaBar", Bar("ManaBar"));
                Set(h, "opponentName", Make<TextMeshPro>("OpponentName"));
                Set(h, "opponentPortraits", new GameObject("Portraits").transform);
            });
            Make<RoundBannerUI>("RoundBanner", r =>
            {
                Set(r, "text", Make<TextMeshPro>("BannerText"));
                Set(r, "burstParticles", r.gameObject.AddComponent<ParticleSystem>());
                r.gameObject.AddComponent<Animation>();
            });
            Make<ComboTextUI>("Combo", c => Set(c, "text", Make<TextMeshPro>("ComboText")));
            // The fight's dialogue runs with camera zoom and movement during dialogue both
            // switched off.
            DialogueHandler handler = new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            handler.zoomDuringDialogue = false;
            handler.moveDuringDialogue = false;
            HitEffectPrefab();
            // Callers pass this ScreenEffects to Sequencer and use its Animation to spot round
            // changes.
            return main.GetComponent<ScreenEffects>();
        }

        private static T Sequencer<T>(ScreenEffects effects, GameObject player, GameObject opponent, Action<T> fields = null) where T : FightSequencer
        {
            // Every sequencer is given both fighter prefabs, the screen effects and new fade and
            // flash screens before it wakes. fields adds the subclass's own references.
            return Make<T>("FightSequencer", s =>
            {
                Set(s, "playerPrefab", player);
                Set(s, "opponentPrefab", opponent);
                Set(s, "screenEffects", effects);
                Set(s, "fade", Screen("Fade"));
                Set(s, "flash", Screen("Flash"));
                fields?.Invoke(s);
            });
        }

        /// <summary>Aims the cursor at a world height (the camera looks at 0,0 with size 5).</summary>
        private static void AimAt(float y)
        {
            // The screen centre is (960, 540), and 540 pixels span the half-height of 5, so one
            // world unit is 108 pixels. AimAt(2) puts the cursor at y 756, and AimAt(-1.5) at y
            // 378.
            Mouse.Position = new Vector3(960f, 540f + y * 108f, 0f);
        }

        /// <summary>Punches until the opponent is down; the wipe's animation event then starts the next round.</summary>
        private static void KnockOut(FightSequencer fight, ScreenEffects effects)
        {
            // The opponent is captured first because at the next round fight.opponent is replaced
            // by a new copy.
            FighterController opponent = fight.opponent;
            // Holding Confirm keeps punching at whatever height was last aimed.
            Buttons.Hold("Confirm");
            Assert.True(Player.RunUntil(() => opponent.KnockedOut, 1200));
            Buttons.Release("Confirm");
            // After the match-ending knock-out there is no wipe to wait for. The banner therefore
            // keeps the last round's text.
            if (!fight.MatchIsOver())
            {
                Assert.True(Player.RunUntil(() => effects.GetComponent<Animation>().isPlaying, 300));
                effects.SendMessage("OnTransition");
                // The wait ends only when a different opponent is in place and enabled.
                Assert.True(Player.RunUntil(() => fight.opponent != opponent && fight.opponent.enabled, 300));
            }
        }

        /// <summary>The first fight scene: the player against the dummy, once the player can move.</summary>
        private static FightSequencer DummyFight(out ScreenEffects effects)
        {
            Player.OpenScene("flashback_fighter_1");
            effects = Arena();
            PlayerFighterController playerPrefab = Fighter<PlayerFighterController>("Player", true, -1f);
            AIDummy dummyPrefab = Fighter<AIDummy>("OpponentDummy", false, 1f);
            FightSequencer fight = Sequencer<FightSequencer>(effects, playerPrefab.gameObject, dummyPrefab.gameObject);
            // Waits up to 600 frames for the player's copy to exist and be enabled.
            Assert.True(Player.RunUntil(() => fight.player != null && fight.player.enabled, 600));
            return fight;
        }

        [Fact]
        public void FightIsWonOnThreeKnockOutsWithPunchesByCursorHeightAndDefenceByInput()
        {
            ScreenEffects effects;
            FightSequencer fight = DummyFight(out effects);
            // The banner's text field is private, so it is read by reflection. It reads ROUND 1
            // once the player can move.
            Assert.Equal("ROUND 1", ((TextMeshPro)typeof(RoundBannerUI).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RoundBannerUI.instance)).text);

            List<FighterController.StrikeType> strikes = new List<FighterController.StrikeType>();
            ((PlayerFighterController)fight.player).StrikeInput += strikes.Add;
            // Heights 2, 0.5 and -1.5 map to FastHigh, FastMid and FastLow. The presses come 30
            // frames apart, each after two frames for the new aim.
            foreach (float y in new[] { 2f, 0.5f, -1.5f })
            {
                AimAt(y);
                Player.Run(2);
                Buttons.Press("Confirm");
                Player.Run(30);
            }
            Assert.Equal(new[] { FighterController.StrikeType.FastHigh, FighterController.StrikeType.FastMid, FighterController.StrikeType.FastLow }, strikes);
            Assert.True(fight.opponent.NormalizedHealth < 1f);

            float x = fight.player.transform.position.x;
            // Holding MoveRight walks toward the opponent, who starts at x 1. MoveLeft, away from
            // it, counts as blocking, and MoveDown crouches.
            Buttons.Hold("MoveRight");
            Player.Run(20);
            Assert.True(fight.player.transform.position.x > x);
            Buttons.Release("MoveRight");
            Buttons.Hold("MoveLeft");
            Player.Run(2);
            Assert.True(fight.player.Blocking);
            Buttons.Release("MoveLeft");
            Buttons.Hold("MoveDown");
            Player.Run(2);
            Assert.True(fight.player.Crouching);
            Buttons.Release("MoveDown");
            Player.Run(2);
            // EnterDoor jumps, and the jump is over within 60 frames even though the button is
            // still held.
            Buttons.Hold("EnterDoor");
            Player.Run(2);
            Assert.True(fight.player.Jumping);
            Player.Run(60);
            Assert.False(fight.player.Jumping);
            Buttons.Release("EnterDoor");

            AimAt(0.5f);
            // Three knock-outs at mid height end the match at three player wins.
            for (int round = 1; round <= 3; round++)
            {
                KnockOut(fight, effects);
            }

            Assert.Equal(3, fight.PlayerWins);
            Assert.True(fight.MatchIsOver());
            Assert.Equal("ROUND 3", ((TextMeshPro)typeof(RoundBannerUI).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RoundBannerUI.instance)).text);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void ASecondKnockBackDuringTheFirstArcLandsTheFighterOnTheFloor()
        {
            FightSequencer fight = DummyFight(out _);
            // The floor height is taken before any knock-back, from the opponent at rest.
            float floorY = fight.opponent.transform.position.y;

            fight.opponent.KnockBack(3f);
            Player.Run(8);
            Assert.True(fight.opponent.transform.position.y > floorY);
            // The second KnockBack comes eight frames into the first arc, while the opponent is
            // still above floorY. After 120 frames it must be back at floorY to three decimal
            // places.
            fight.opponent.KnockBack(3f);
            Player.Run(120);

            Assert.Equal(floorY, fight.opponent.transform.position.y, 3);
            Assert.Empty(Player.Errors);
        }
    
        private static SendMessageUpInteractable PatchButton(string name, Transform panel, float x)
        {
            // A 2 by 2 collider at x gives the cursor something to touch. Name, Description and
            // the framed Icon are the children the panel works with.
            return Make<SendMessageUpInteractable>(name, b =>
            {
                b.transform.position = new Vector3(x, 0f, 0f);
                b.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                Make<TextMeshPro>("Name", null, b.transform);
                Make<TextMeshPro>("Description", null, b.transform);
                GameObject frame = new GameObject("Frame");
                frame.transform.SetParent(b.transform);
                Make<SpriteRenderer>("Icon", null, frame.transform);
            }, panel);
        }

        private static HumanDialogue Speaker(string id, Transform parent = null)
        {
            // Built through Make, optionally under a parent transform. The face is linked to the
            // same CharacterMouth the speaker uses.
            return Make<HumanDialogue>(id, speaker =>
            {
                speaker.face = Make<CharacterFace>("Face", null, speaker.transform);
                speaker.mouth = Make<CharacterMouth>("Mouth", null, speaker.transform);
                speaker.face.mouth = speaker.mouth;
            }, parent);
        }

        [Fact]
        public void ChosenPatchIsKeptAndTakesEffectOnlyInFighterScenes()
        {
            Player.OpenScene("flashback_fighter_1");
            Make<Camera>("Main Camera", c =>
            {
                c.tag = "MainCamera";
                c.transform.position = new Vector3(0f, 0f, -10f);
            });
            MakeCursor();
            PatchData boots = ScriptableObject.CreateInstance<PatchData>();
            // The unqualified name and the object name are given different values here. The saved
            // fileName asserted below is SpringBoots, the object name.
            boots.name = "Spring Boots";
            ((UnityEngine.Object)boots).name = "SpringBoots";
            boots.type = PatchType.SpecialBoots;
            boots.magnitude = 1.2f;
            PatchData combo = ScriptableObject.CreateInstance<PatchData>();
            combo.name = "ComboMaster";
            combo.type = PatchType.ComboMaster;
            combo.magnitude = 2f;
            // Patch1 on the left at x -3 holds boots; Patch2 on the right at x 3 holds combo.
            PatchPanel panel = Make<PatchPanel>("PatchPanel", p =>
            {
                p.gameObject.AddComponent<SecondaryPosition>();
                Set(p, "patchText", Make<TextMeshPro>("PatchText", null, p.transform));
                Set(p, "versionText", Make<TextMeshPro>("Version", null, p.transform));
                Set(p, "patchButton1", PatchButton("Patch1", p.transform, -3f));
                Set(p, "patchButton2", PatchButton("Patch2", p.transform, 3f));
                Set(p, "patches", new List<PatchPanel.PatchNotes> { new PatchPanel.PatchNotes { patchText = "Fixes", version = "1.1", patch1 = boots, patch2 = combo } });
            });
            Player.Run(2);
            bool done = false;

            // The callback sets done when the panel has finished.
            panel.Show(() => done = true, 0);
            Player.Run(60);
            // x -3 in world is 960 - 324 = 636 pixels, over Patch1. Two Confirm presses are made,
            // and done is awaited only after the second.
            Mouse.Position = new Vector3(960f - 3f * 108f, 540f, 0f);
            Player.Run(2);
            Buttons.Press("Confirm");
            Player.Run(2);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => done, 300));

            // Only the chosen patch is stored, so ComboMaster is absent.
            Assert.Equal(new[] { "SpringBoots" }, GameData.FighterData.patchRefs.ConvertAll(r => r.fileName));
            // A player fighter built after the choice has SpringBoots' magnitude on its jump air
            // time: 0.85 × 1.2 = 1.02.
            PlayerFighterController fighter = Fighter<PlayerFighterController>("Player", true, 0f);
            Assert.Equal(0.85f * 1.2f, fighter.JumpAirTime, 4);
            // After flashback_fighter_5 opens, the same fighter reads the base 0.85. The value is
            // therefore worked out from the current scene each time it is read.
            Player.OpenScene("flashback_fighter_5");
            Assert.Equal(0.85f, fighter.JumpAirTime, 4);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void AlligatorBehindTheArenaTalksAndIsPunchedOnceAndTheGlassesArePickedUpOnce()
        {
            Player.OpenScene("flashback_fighter_1");
            ScreenEffects effects = Arena();
            PlayerFighterController playerPrefab = Fighter<PlayerFighterController>("Player", true, -1f);
            // The speaker is a child of the prefab, so each copy of the player carries its own
            // dialogue.
            Speaker("PlayerSpeaker", playerPrefab.transform);
            // A collider and a gravity-free Rigidbody2D let the player's copy set off the secret
            // volume's trigger without falling.
            playerPrefab.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);
            playerPrefab.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
            FightSequencer fight = Sequencer<FightSequencer>(effects, playerPrefab.gameObject, Fighter<AIDummy>("OpponentDummy", false, 1f).gameObject);
            HumanDialogue gator = Speaker("AlleyGator");
            Make<SecretAlligatorVolume>("SecretVolume", v =>
            {
                // The volume sits at x -6, left of the player's start at -1, so holding MoveLeft
                // walks the player into it.
                v.transform.position = new Vector3(-6f, 0f, 0f);
                v.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                Set(v, "alleyGatorSpeaker", gator);
            });
            Assert.True(Player.RunUntil(() => fight.player != null && fight.player.enabled, 600));

            Buttons.Hold("MoveLeft");
            Assert.True(Player.RunUntil(() => gator.isSpeaking, 900));
            Buttons.Release("MoveLeft");
            // One Confirm is expected to end the gator's line within 60 frames.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => !gator.isSpeaking, 60));

            FighterGlassesInteractable glasses = Make<FighterGlassesInteractable>("Glasses", g =>
            {
                // The glasses at world (2, 3) are pointed at by 960 + 216 and 540 + 324 pixels.
                g.transform.position = new Vector3(2f, 3f, 0f);
                g.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            });
            Mouse.Position = new Vector3(960f + 2f * 108f, 540f + 3f * 108f, 0f);
            Player.Run(2);
            Buttons.Press("Confirm");
            // Picking up the glasses disables the player and sets the ShrewdGlasses side quest to
            // 1. The player is enabled again within 900 frames.
            Assert.True(Player.RunUntil(() => !fight.player.enabled, 60));
            Assert.Equal(1, GameData.GetSideQuestState("ShrewdGlasses").intVal);
            Assert.True(Player.RunUntil(() => fight.player.enabled, 900));
        }

        private static PatchPanel Panel(PatchData left, PatchData right)
        {
            // The same panel as in the patch test, with left on Patch1 at x -3 and right on Patch2
            // at x 3.
            return Make<PatchPanel>("PatchPanel", p =>
            {
                p.gameObject.AddComponent<SecondaryPosition>();
                Set(p, "patchText", Make<TextMeshPro>("PatchText", null, p.transform));
                Set(p, "versionText", Make<TextMeshPro>("Version", null, p.transform));
                Set(p, "patchButton1", PatchButton("Patch1", p.transform, -3f));
                Set(p, "patchButton2", PatchButton("Patch2", p.transform, 3f));
                Set(p, "patches", new List<PatchPanel.PatchNotes> { new PatchPanel.PatchNotes { patchText = "Fixes", version = "1.1", patch1 = left, patch2 = right } });
            });
        }

        private static PatchData Patch(string name, PatchType type, float magnitude)
        {
            // Both names are set to the same value. The object name is the one patchRefs reports
            // as fileName.
            PatchData patch = ScriptableObject.CreateInstance<PatchData>();
            ((UnityEngine.Object)patch).name = name;
            patch.name = name;
            patch.type = type;
            patch.magnitude = magnitude;
            return patch;
        }

        private static NewsRipDisplayer NewsRip(string name)
        {
            // Only the back camera and background are supplied, each as a bare GameObject.
            return Make<NewsRipDisplayer>(name, n =>
            {
                Set(n, "backCamera", new GameObject(name + "BackCamera"));
                Set(n, "backgroundImage", new GameObject(name + "Background"));
            });
        }

        [Fact]
        public void GauntletResumesAtTheSavedOpponentAndAWonMatchLeadsThroughTeleporterAndPatchToTheNext()
        {
            Player.OpenScene("flashback_fighter_1");
            // With Part1FightIndex at 0, the fight opens on OpponentSecond, fighterPrefabs[1], and
            // the win below leaves the index at 2.
            GameData.CreateFlashbackState("Part1FightIndex").intVal = 0;
            ScreenEffects effects = Arena(true);
            PlayerFighterController playerPrefab = Fighter<PlayerFighterController>("Player", true, -1f);
            playerPrefab.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);
            playerPrefab.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
            List<GameObject> opponents = new List<GameObject>();
            foreach (string name in new[] { "OpponentFirst", "OpponentSecond", "OpponentThird" })
            {
                opponents.Add(Fighter<AIDummy>(name, false, 1f).gameObject);
            }
            // The teleporter starts off. It is switched off in fields and again after Make,
            // because Make reactivates every object at its end.
            ExitTeleporter teleporter = Make<ExitTeleporter>("Teleporter", t =>
            {
                t.gameObject.AddComponent<AudioSource>();
                t.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                t.gameObject.SetActive(false);
            });
            teleporter.gameObject.SetActive(false);
            // The effects camera starts inactive; its object turning on is what shows the patch
            // step has begun.
            GameObject effectsCamera = new GameObject("EffectsCamera");
            effectsCamera.SetActive(false);
            Part1FightSequencer fight = Sequencer<Part1FightSequencer>(effects, playerPrefab.gameObject, opponents[0], s =>
            {
                // FighterCameraController.instance exists because Arena(true) put one on the main
                // camera.
                Set(s, "camController", FighterCameraController.instance);
                Set(s, "fighterPrefabs", opponents);
                // Three backgrounds and tints, one per opponent in fighterPrefabs.
                Set(s, "backgroundObjects", new List<GameObject> { new GameObject("Bg1"), new GameObject("Bg2"), new GameObject("Bg3") });
                Set(s, "colorTints", new List<Color> { Color.white, Color.yellow, Color.green });
                Set(s, "teleporter", teleporter);
                Set(s, "newsRip1", NewsRip("NewsRip1"));
                Set(s, "newsRip2", NewsRip("NewsRip2"));
                Set(s, "hook", Make<GrabHook>("Hook", h => Set(h, "anim", h.gameObject.AddComponent<Animation>())));
                Set(s, "uiAnimation", new GameObject("FightUI").AddComponent<Animation>());
                Set(s, "patchPanel", Panel(Patch("SpringBoots", PatchType.SpecialBoots, 1.2f), Patch("ComboMaster", PatchType.ComboMaster, 2f)));
                Set(s, "effectsCamera", effectsCamera.AddComponent<Camera>());
            });
            Assert.True(Player.RunUntil(() => fight.player != null && fight.player.enabled, 600));
            Assert.Equal("OpponentSecond", fight.opponent.gameObject.name);

            // Height 1 is y 648 on screen, a mid strike.
            AimAt(1f);
            for (int round = 1; round <= 3; round++)
            {
                KnockOut(fight, effects);
            }
            // After the match the teleporter comes on. Walking right into it disables the player,
            // and EnterDoor takes the player through.
            Assert.True(Player.RunUntil(() => teleporter.gameObject.activeSelf, 600));
            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => !fight.player.enabled, 900));
            Buttons.Release("MoveRight");
            Buttons.Press("EnterDoor");
            Assert.True(Player.RunUntil(() => effectsCamera.activeSelf, 120));
            Player.Run(60);
            // x 3 in world is 960 + 324 pixels, over Patch2, which holds ComboMaster.
            Mouse.Position = new Vector3(960f + 3f * 108f, 540f, 0f);
            Player.Run(2);
            Buttons.Press("Confirm");
            Player.Run(2);
            Buttons.Press("Confirm");

            // The next fight brings OpponentThird. The stored patch is ComboMaster alone, and the
            // teleporter is off again.
            Assert.True(Player.RunUntil(() => fight.opponent.gameObject.name == "OpponentThird", 600));
            Assert.Equal(2, GameData.GetFlashbackState("Part1FightIndex").intVal);
            Assert.Equal(new[] { "ComboMaster" }, GameData.FighterData.patchRefs.ConvertAll(r => r.fileName));
            Assert.False(teleporter.gameObject.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void GauntletLossStepsTheIndexBackAndGoesToTheGameOverRoomWhoseTeleporterLeadsBack()
        {
            Player.OpenScene("flashback_fighter_2");
            // Starts from the same index 0 as the win test, so the fight again opens on
            // OpponentSecond.
            GameData.CreateFlashbackState("Part1FightIndex").intVal = 0;
            ScreenEffects effects = Arena(true);
            PlayerFighterController playerPrefab = Fighter<PlayerFighterController>("Player", true, -1f);
            List<GameObject> opponents = new List<GameObject>();
            foreach (string name in new[] { "OpponentFirst", "OpponentSecond" })
            {
                AIBasicStriking striker = Fighter<AIBasicStriking>(name, false, 1f);
                // The strikers attack on their own; their base damage is raised from Fighter's 10
                // to 60, so the idle player falls well within the frame limits.
                striker.damageStats = new DamageStats { BaseAttackDamage = 60f };
                // A HeadRotator sits on a Head under each striker's animator object.
                Prefab("Head", striker.anim.transform).AddComponent<HeadRotator>();
                opponents.Add(striker.gameObject);
            }
            // Made with just an AudioSource and then switched off; the loss path never walks into
            // it.
            ExitTeleporter teleporter = Make<ExitTeleporter>("Teleporter", t => t.gameObject.AddComponent<AudioSource>());
            teleporter.gameObject.SetActive(false);
            Part1FightSequencer fight = Sequencer<Part1FightSequencer>(effects, playerPrefab.gameObject, opponents[0], s =>
            {
                Set(s, "camController", FighterCameraController.instance);
                Set(s, "fighterPrefabs", opponents);
                Set(s, "backgroundObjects", new List<GameObject> { new GameObject("Bg1"), new GameObject("Bg2") });
                Set(s, "colorTints", new List<Color> { Color.white, Color.yellow });
                Set(s, "teleporter", teleporter);
                Set(s, "newsRip1", NewsRip("NewsRip1"));
                Set(s, "newsRip2", NewsRip("NewsRip2"));
                Set(s, "hook", Make<GrabHook>("Hook", h => Set(h, "anim", h.gameObject.AddComponent<Animation>())));
                Set(s, "uiAnimation", new GameObject("FightUI").AddComponent<Animation>());
                Set(s, "patchPanel", Panel(Patch("SpringBoots", PatchType.SpecialBoots, 1.2f), Patch("ComboMaster", PatchType.ComboMaster, 2f)));
                Set(s, "effectsCamera", new GameObject("EffectsCamera").AddComponent<Camera>());
            });
            Assert.True(Player.RunUntil(() => fight.player != null && fight.player.enabled, 600));
            Assert.Equal("OpponentSecond", fight.opponent.gameObject.name);

            // The player stands still and is knocked out three times.
            for (int round = 1; round <= 3; round++)
            {
                // The player is captured each round because every transition puts a new copy in
                // fight.player.
                FighterController player = fight.player;
                Assert.True(Player.RunUntil(() => player.KnockedOut, 3000), "round " + round);
                // After the third loss there is no transition: the match is over and the gameover
                // scene loads instead.
                if (round < 3)
                {
                    Assert.True(Player.RunUntil(() => effects.GetComponent<Animation>().isPlaying, 300));
                    effects.SendMessage("OnTransition");
                    Assert.True(Player.RunUntil(() => fight.player.enabled, 300));
                }
            }
            Assert.Equal(3, fight.OpponentWins);
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_fighter_gameover", 300));
            // The index reads 0 after the loss, the same value the gauntlet started from.
            Assert.Equal(0, GameData.GetFlashbackState("Part1FightIndex").intVal);

            // The gameover room is built in the newly loaded scene. It gets its own Arena with a
            // fade screen on ScreenEffects, since the earlier objects belonged to the last scene.
            ScreenEffects roomEffects = Arena();
            Set(roomEffects, "fadeScreen", Make<LinearLerpAlpha>("FadeScreen", f => f.gameObject.AddComponent<SpriteRenderer>()));
            PlayerFighterController walker = Fighter<PlayerFighterController>("RoomPlayer", true, -3f);
            walker.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);
            walker.gameObject.AddComponent<Rigidbody2D>().gravityScale = 0f;
            // Instantiate puts a running copy in the scene, and the local reference now points at
            // that copy.
            walker = UnityEngine.Object.Instantiate(walker);
            ExitTeleporter exit = Make<ExitTeleporter>("Teleporter", t =>
            {
                // The teleporter at x 1 lies right of the walker's start at -3.
                t.transform.position = new Vector3(1f, 0f, 0f);
                t.gameObject.AddComponent<AudioSource>();
                t.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            });
            // The dummy and referee stand in the room as talking fighters for the controller.
            AIDummy dummy = Talking<AIDummy>("Dummy", false, 5f);
            AIRefereeTutorial referee = Talking<AIRefereeTutorial>("Referee", false, 7f);
            Make<GameOverSceneController>("GameOver", g =>
            {
                Set(g, "teleporter", exit);
                Set(g, "camController", roomEffects.GetComponent<CameraController>());
                Set(g, "dummy", dummy);
                Set(g, "referee", referee);
            });
            Player.Run(2);
            // The walker copy is enabled by hand before it walks.
            walker.enabled = true;
            // Reaching the teleporter disables the walker. EnterDoor then reloads
            // flashback_fighter_2 with Time.timeScale back at 1.
            Buttons.Hold("MoveRight");
            Assert.True(Player.RunUntil(() => !walker.enabled, 900));
            Buttons.Release("MoveRight");
            Buttons.Press("EnterDoor");
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_fighter_2", 300));
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(Player.Errors);
        }

        /// <summary>A fighter standing in the scene, who talks.</summary>
        private static T Talking<T>(string name, bool isPlayer, float x, float health = 100f) where T : FighterController
        {
            // Unlike Fighter, the prefab is copied at once, so the fighter stands in the scene
            // with a FlashbackDialogue whose face and mouth are linked.
            T prefab = Fighter<T>(name, isPlayer, x, health);
            FlashbackDialogue dialogue = prefab.gameObject.AddComponent<FlashbackDialogue>();
            dialogue.face = Prefab("Face", prefab.transform).AddComponent<CharacterFace>();
            dialogue.mouth = Prefab("Mouth", prefab.transform).AddComponent<CharacterMouth>();
            dialogue.face.mouth = dialogue.mouth;
            T fighter = UnityEngine.Object.Instantiate(prefab);
            // Instantiate names a copy after its source with a (Clone) suffix, so the name is set
            // back.
            fighter.gameObject.name = name;
            return fighter;
        }

        /// <summary>Waits until the speaker has said the line (its bubble holds it) and stopped speaking.</summary>
        private static void Heard(DialogueSpeaker speaker, string line)
        {
            // Read by reflection because currentBubble is private to DialogueSpeaker.
            FieldInfo bubble = typeof(DialogueSpeaker).GetField("currentBubble", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(Player.RunUntil(() =>
            {
                DialogueBubble shown = (DialogueBubble)bubble.GetValue(speaker);
                // Tags are stripped and runs of whitespace collapse to one space, so a line
                // wrapped or split by codes still matches with Contains. The line itself is the
                // failure message.
                return shown != null && Regex.Replace(Regex.Replace(shown.text.GetComponent<TextMeshPro>().text, "<[^>]*>", string.Empty), "\\s+", " ").Contains(line);
            }, 3000), line);
            // Finding the text is not enough: speaking must also end within 900 frames before the
            // next step.
            Assert.True(Player.RunUntil(() => !speaker.isSpeaking, 900));
        }

        private static void StrikeAt(float y)
        {
            // Ten frames pass after the aim before the press, and thirty after it.
            AimAt(y);
            Player.Run(10);
            Buttons.Press("Confirm");
            Player.Run(30);
        }

        [Fact]
        public void TutorialTakesMovingPunchingAndAimedStrikesInOrderBeforeDefence()
        {
            TutorialToDefence();
            Assert.Empty(Player.Errors);
        }

        /// <summary>Runs the tutorial through moving and aimed strikes, to where the dummy starts striking.</summary>
        private static (PlayerFighterController player, AIDummy dummy, DialogueSpeaker referee, Func<int> stage) TutorialToDefence()
        {
            Player.OpenScene("flashback_fighter_1");
            Arena();
            PlayerFighterController player = Talking<PlayerFighterController>("Player", true, -1f);
            // Health of 10000 keeps the dummy standing through every tutorial strike.
            AIDummy dummy = Talking<AIDummy>("Dummy", false, 1f, 10000f);
            AIRefereeTutorial referee = Talking<AIRefereeTutorial>("Referee", false, 4f);
            DialogueSpeaker refereeSpeech = referee.GetComponent<DialogueSpeaker>();
            Make<TutorialSequencer>("TutorialSequencer", t =>
            {
                Set(t, "player", player);
                Set(t, "referee", referee);
                Set(t, "dummy", dummy);
                Set(t, "comboText", ComboTextUI.instance);
                Set(t, "fade", Make<LinearLerpAlpha>("Fade", f => f.gameObject.AddComponent<SpriteRenderer>()));
                Set(t, "newsRip", NewsRip("NewsRip"));
            });
            // Reads the dummy's private tutorialStage on every call, so callers can wait on its
            // changes.
            Func<int> stage = () => (int)typeof(AIDummy).GetField("tutorialStage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dummy);
            Player.Run(2);
            // The player stays disabled until the tutorial hands over control.
            Assert.True(Player.RunUntil(() => player.enabled, 3000));

            // Ten frames left, then ten right, cover the moving step and bring the referee's next
            // instruction.
            Buttons.Hold("MoveLeft");
            Player.Run(10);
            Buttons.Release("MoveLeft");
            Buttons.Hold("MoveRight");
            Player.Run(10);
            Buttons.Release("MoveRight");
            Heard(refereeSpeech, "Strike the dummy right now.");
            // One mid strike answers the first call. After the aim instruction come strikes at
            // high, mid and low, and the stage is still 0 after them.
            StrikeAt(0.5f);
            Heard(refereeSpeech, "aim your strikes");
            StrikeAt(2f);
            StrikeAt(0.5f);
            StrikeAt(-1.5f);
            Assert.Equal(0, stage());
            // Each call is answered with its height: 2 for high, 0.5 for middle, -1.5 for low.
            // After the five, the dummy moves to stage 1.
            foreach ((string line, float y) in new[] { ("Now strike high!", 2f), ("Low!", -1.5f), ("High!", 2f), ("Middle!", 0.5f), ("High!", 2f) })
            {
                Heard(refereeSpeech, line);
                StrikeAt(y);
            }

            Assert.True(Player.RunUntil(() => stage() == 1, 3000));
            return (player, dummy, refereeSpeech, stage);
        }

        /// <summary>Runs frames; when the dummy starts a strike, holds the defence and sends the clip's strike keyframe.</summary>
        private static bool DefendStrikes(AIDummy dummy, string trigger, string button, Func<bool> done, int frames = 3000)
        {
            // Stops early once done holds. The returned value rechecks done, so running out of
            // frames returns false.
            for (int i = 0; i < frames && !done(); i++)
            {
                Player.Frame();
                // A starting strike shows up as its animator bool. Resetting it means each strike
                // is answered once.
                if (dummy.anim.GetBool(trigger))
                {
                    dummy.anim.ResetTrigger(trigger);
                    // The defence is held for two frames before OnStrikeKeyframe is sent, and for
                    // eight after it.
                    Buttons.Hold(button);
                    Player.Run(2);
                    dummy.SendMessage("OnStrikeKeyframe");
                    Player.Run(8);
                    Buttons.Release(button);
                    // A block steps the player left, so ten frames of MoveRight walk back before
                    // the 50 frames that let the stage update.
                    if (button == "MoveLeft")
                    {
                        Buttons.Hold("MoveRight");
                        Player.Run(10);
                        Buttons.Release("MoveRight");
                    }
                    Player.Run(50);
                }
            }
            return done();
        }

        [Fact]
        public void TutorialDefenceStepsTakeTwoBlocksTwoDucksAHeldJumpAndTwoJumpsBeforeTheCombo()
        {
            (PlayerFighterController player, AIDummy dummy, DialogueSpeaker referee, Func<int> stage) = TutorialToDefence();
            List<FighterController.DefenseState> defences = new List<FighterController.DefenseState>();
            // DefendEvent records each defence the player makes, so the counts can be checked at
            // the end.
            player.DefendEvent += defences.Add;

            // Blocks against mid strikes take the stage to 2, ducks against high strikes to 3, a
            // held jump to 4, and jumps over low strikes to 6.
            Assert.True(DefendStrikes(dummy, "strikeFastMid", "MoveLeft", () => stage() == 2), "blocks");
            Assert.True(DefendStrikes(dummy, "strikeFastHigh", "MoveDown", () => stage() == 3), "ducks");
            Heard(referee, "Show me a nice, long jump.");
            Buttons.Hold("EnterDoor");
            Assert.True(Player.RunUntil(() => stage() == 4, 600), "held jump");
            Buttons.Release("EnterDoor");
            Assert.True(DefendStrikes(dummy, "strikeFastLow", "EnterDoor", () => stage() == 6), "jumps");
            Heard(referee, "Now get a 10 Combo!");

            // Each of Blocking, Crouching and Jumping must appear at least twice.
            foreach (FighterController.DefenseState kind in new[] { FighterController.DefenseState.Blocking, FighterController.DefenseState.Crouching, FighterController.DefenseState.Jumping })
            {
                Assert.True(defences.FindAll(d => d == kind).Count >= 2, kind.ToString());
            }
            Assert.Empty(Player.Errors);
        }

        private static object PieDoor(FighterController.StrikeType position)
        {
            // PieDoor is a private nested type of CookingOven, so it is made with Activator and
            // filled through Set.
            object door = Activator.CreateInstance(typeof(CookingOven).GetNestedType("PieDoor", BindingFlags.NonPublic));
            // position is the strike height that serves a pie through this door.
            Set(door, "position", position);
            Set(door, "doorAnim", new GameObject("Door" + position).AddComponent<Animation>());
            Set(door, "pieAnim", new GameObject("DoorPie" + position).AddComponent<Animation>());
            return door;
        }

        [Fact]
        public void PieCaughtHighIsServedThroughTheHighOvenDoorAndCountedOnTheScoreboard()
        {
            CookToFirstPieServed();
            Assert.Empty(Player.Errors);
        }

        /// <summary>Runs the cooking through the first pie, caught high and served; gives the thrown pie, the cook, the granny and the table.</summary>
        private static (CookingThrownPie pie, CookingPlayer cook, CookingGrannyDialogue granny, CookingTable table) CookToFirstPieServed()
        {
            Player.OpenScene("flashback_fighter_4");
            ScreenEffects effects = Arena();
            PlayerFighterController player = Talking<PlayerFighterController>("Player", true, -1f);
            // The thrown pie has a private pieAnim Animation, whose clips the tests watch by name.
            CookingThrownPie pie = Make<CookingThrownPie>("ThrownPie", p =>
            {
                p.gameObject.AddComponent<SpriteRenderer>();
                Set(p, "pieAnim", p.gameObject.AddComponent<Animation>());
            });
            // The CookingPlayer goes on the player's copy next to PlayerFighterController; the
            // held pie and both hands are separate sprites.
            CookingPlayer cook = player.gameObject.AddComponent<CookingPlayer>();
            Set(cook, "heldPie", new GameObject("HeldPie").AddComponent<SpriteRenderer>());
            Set(cook, "thrownPie", pie);
            Set(cook, "leftHand", new GameObject("LeftHand").AddComponent<SpriteRenderer>());
            Set(cook, "rightHand", new GameObject("RightHand").AddComponent<SpriteRenderer>());
            CookingGrannyDialogue granny = Make<CookingGrannyDialogue>("Granny", g =>
            {
                g.face = Make<CharacterFace>("GrannyFace", null, g.transform);
                g.mouth = Make<CharacterMouth>("GrannyMouth", null, g.transform);
                g.face.mouth = g.mouth;
                g.gameObject.AddComponent<LerpPosition>();
                g.gameObject.AddComponent<CookingGranny>().anim = g.gameObject.AddComponent<Animator>();
            });
            CookingTable table = Make<CookingTable>("Table", t =>
            {
                Set(t, "granny", granny.GetComponent<CookingGranny>());
                Set(t, "thrownPie", pie);
                Set(t, "pieTinsAnim", new GameObject("PieTins").AddComponent<Animation>());
                Set(t, "mixerAnim", new GameObject("Mixer").AddComponent<Animator>());
                Set(t, "berryBowlAnim", new GameObject("BerryBowl").AddComponent<Animator>());
            });
            GameObject cookedPie = Prefab("CookedPie");
            CookingOven oven = Make<CookingOven>("Oven", o =>
            {
                Set(o, "cookedPiePrefab", cookedPie);
                Set(o, "player", cook);
                // pieDoors needs a List of the private PieDoor type, so the list type is built
                // with MakeGenericType and filled through IList. The doors go high, mid, low, in
                // that order.
                Type doorType = typeof(CookingOven).GetNestedType("PieDoor", BindingFlags.NonPublic);
                System.Collections.IList doors = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(doorType));
                doors.Add(PieDoor(FighterController.StrikeType.FastHigh));
                doors.Add(PieDoor(FighterController.StrikeType.FastMid));
                doors.Add(PieDoor(FighterController.StrikeType.FastLow));
                Set(o, "pieDoors", doors);
            });
            TextMeshPro title = Make<TextMeshPro>("ScoreTitle");
            TextMeshPro number = Make<TextMeshPro>("ScoreNumber");
            Make<CookingScoreboard>("Scoreboard", b =>
            {
                Set(b, "titleText", title);
                Set(b, "numericText", number);
                Set(b, "pixelAnim", new GameObject("Pixels").AddComponent<AnimatingSprite>());
            });
            Make<CookingSceneSequencer>("CookingSequencer", c =>
            {
                Set(c, "table", table);
                Set(c, "oven", oven);
                Set(c, "player", player);
                Set(c, "granny", granny);
                Set(c, "screenEffects", effects);
            });
            Player.Run(2);
            // Two frames in, the player is still disabled.
            Assert.False(player.enabled);

            Heard(granny, "jump up and catch it");
            Assert.True(Player.RunUntil(() => pie.GetComponent<Animation>().IsPlaying("pie_thrown_high"), 1200));
            // The first throw comes at a cookingSpeed of 3.5.
            Assert.Equal(3.5f, table.cookingSpeed);
            // The throw's animation event makes the pie catchable.
            pie.SendMessage("AllowCatch");
            // Jumping catches the high throw within 60 frames.
            Buttons.Hold("EnterDoor");
            Assert.True(Player.RunUntil(() => cook.holdingPie, 60));
            Buttons.Release("EnterDoor");

            Heard(granny, "pushing pies at closed doors");
            // A strike at height 2 pushes the pie through the high door. The hands are empty at
            // once, and the scoreboard counts one pie within 600 frames.
            StrikeAt(2f);
            Assert.False(cook.holdingPie);
            Assert.True(Player.RunUntil(() => CookingScoreboard.instance.NumPies == 1, 600));
            Player.Run(30);
            // After 30 more frames the number text shows 1 and nothing is wasted.
            Assert.Equal("1", number.text);
            Assert.Equal(0, CookingScoreboard.instance.NumWaste);
            return (pie, cook, granny, table);
        }

        [Fact]
        public void PieTossedLowIsCaughtDuckingThenThePaceRisesAndStaysWhenPiesAreWasted()
        {
            (CookingThrownPie pie, CookingPlayer cook, CookingGrannyDialogue granny, CookingTable table) = CookToFirstPieServed();
            Animation throws = pie.GetComponent<Animation>();

            // Ducking catches the low toss. After the next line, cookingSpeed has fallen from 3.5
            // to 2.75.
            Heard(granny, "I toss 'em low.");
            Assert.True(Player.RunUntil(() => throws.IsPlaying("pie_thrown_low"), 1200));
            pie.SendMessage("AllowCatch");
            Buttons.Hold("MoveDown");
            Assert.True(Player.RunUntil(() => cook.holdingPie, 60));
            Buttons.Release("MoveDown");
            Heard(granny, "Let's pick up our feet.");
            Assert.Equal(2.75f, table.cookingSpeed);

            // Five pies are let fall: the throw clip's events open and close each catch window.
            int before = CookingScoreboard.instance.TotalThrown;
            // Each throw is let through: StopAllowCatch straight after AllowCatch closes the
            // window before any catch, and stopping the clip ends the throw.
            for (int i = 0; i < 5; i++)
            {
                Assert.True(Player.RunUntil(() => throws.isPlaying, 1200), "throw " + i);
                pie.SendMessage("AllowCatch");
                pie.SendMessage("StopAllowCatch");
                throws.Stop();
                // Forty frames pass before waiting on the next throw.
                Player.Run(40);
            }
            // Once five more throws are counted and 120 more frames have passed, cookingSpeed is
            // still 2.75, so wasted pies do not change it.
            Assert.True(Player.RunUntil(() => CookingScoreboard.instance.TotalThrown - before >= 5, 300));
            Player.Run(120);
            Assert.Equal(2.75f, table.cookingSpeed);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void PiesCaughtAndServedWithoutWasteRaiseThePaceTwiceMore()
        {
            (CookingThrownPie pie, CookingPlayer cook, _, CookingTable table) = CookToFirstPieServed();
            Animation throws = pie.GetComponent<Animation>();
            List<float> paces = new List<float>();

            // Every pie is caught as it comes (jumping for high, ducking for low) and served through the high door.
            for (int i = 0; i < 40 && table.cookingSpeed > 1.55f; i++)
            {
                // The wait also ends if cookingSpeed has reached 1.55, in which case no throw is
                // playing and the loop stops.
                Assert.True(Player.RunUntil(() => throws.isPlaying || table.cookingSpeed == 1.55f, 1200), "throw " + i);
                if (!throws.isPlaying)
                {
                    break;
                }
                // throwType picks the catch: EnterDoor for a high throw, MoveDown for any other.
                string button = pie.throwType == FighterController.StrikeType.FastHigh ? "EnterDoor" : "MoveDown";
                pie.SendMessage("AllowCatch");
                Buttons.Hold(button);
                Assert.True(Player.RunUntil(() => cook.holdingPie, 60), "catch " + i);
                Buttons.Release(button);
                Player.Run(20);
                // After 20 frames the pie is pushed through the high door, which leaves the hands
                // empty at once.
                StrikeAt(2f);
                Assert.False(cook.holdingPie);
                // Each distinct cookingSpeed seen is noted; 2.25 must be among them.
                if (!paces.Contains(table.cookingSpeed))
                {
                    paces.Add(table.cookingSpeed);
                }
            }

            Assert.Equal(1.55f, table.cookingSpeed);
            Assert.Contains(2.25f, paces);
            // By the time the pace reaches 1.55, the oven's cookTime reads 4.
            Assert.Equal(4f, UnityEngine.Object.FindObjectOfType<CookingOven>().cookTime);
            Assert.Equal(0, CookingScoreboard.instance.NumWaste);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void MontageMovesToTheNextOpponentAfterItsHitsAndEndsOnThePatchPanelAndTheCooking()
        {
            Player.OpenScene("flashback_fighter_3");
            ScreenEffects effects = Arena();
            Make<InputControlledAudio>("MontageMusic", a =>
            {
                // LoopChannel is private and nested in InputControlledAudio, so one channel with
                // loops montage_1 and montage_2 is built by reflection, the same way as the pie
                // doors.
                Type channelType = typeof(InputControlledAudio).GetNestedType("LoopChannel", BindingFlags.NonPublic);
                object channel = Activator.CreateInstance(channelType);
                Set(channel, "loops", new List<AudioClip> { new AudioClip { name = "montage_1" }, new AudioClip { name = "montage_2" } });
                System.Collections.IList channels = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(channelType));
                channels.Add(channel);
                Set(a, "channels", channels);
            });
            PlayerFighterController playerPrefab = Fighter<PlayerFighterController>("Player", true, -1f);
            List<MontageFightSequencer.MontageSection> sections = new List<MontageFightSequencer.MontageSection>();
            foreach (string name in new[] { "OpponentFirst", "OpponentSecond" })
            {
                // Each section's dummy has 10000 health, so it never falls. The montage moves on
                // after three hits instead.
                sections.Add(new MontageFightSequencer.MontageSection { fighterPrefab = Fighter<AIDummy>(name, false, 1f, 10000f).gameObject, background = new GameObject(name + "Background"), colorTint = Color.white, hitsToNextSection = 3 });
            }
            PatchPanel panel = Panel(Patch("SpringBoots", PatchType.SpecialBoots, 1.2f), Patch("ComboMaster", PatchType.ComboMaster, 2f));
            MontageFightSequencer montage = Sequencer<MontageFightSequencer>(effects, playerPrefab.gameObject, sections[0].fighterPrefab, m =>
            {
                // fighterIndex starts at -1; two frames in, the opponent is OpponentFirst.
                Set(m, "fighterIndex", -1);
                Set(m, "sections", sections);
                Set(m, "frameBoxes", new GameObject("FrameBoxes").AddComponent<Animation>());
                Set(m, "cameraRig", Camera.main.gameObject);
                Set(m, "wipeTransition", new GameObject("Wipe").AddComponent<Animation>());
                Set(m, "fadeOutBox", new GameObject("FadeOutBox").AddComponent<SpriteRenderer>());
                Set(m, "patchPanel", panel);
                Set(m, "irvingAnim", new GameObject("Irving").AddComponent<Animator>());
            });
            Player.Run(2);
            Assert.Equal("OpponentFirst", montage.opponent.gameObject.name);
            Player.Run(60);

            // Holding Confirm at mid height lands hits. Three hits bring in OpponentSecond with
            // its background switched on and the first switched off.
            AimAt(0.5f);
            Buttons.Hold("Confirm");
            Assert.True(Player.RunUntil(() => montage.opponent.gameObject.name == "OpponentSecond", 600));
            Assert.True(sections[1].background.activeSelf);
            Assert.False(sections[0].background.activeSelf);
            Player.Run(60);
            // Hits on the second section end the montage, which disables the player.
            Assert.True(Player.RunUntil(() => !montage.player.enabled, 600));
            Buttons.Release("Confirm");
            // The music object's second AudioSource holds montage_2 at this point.
            Assert.Equal("montage_2", InputControlledAudio.instance.GetComponents<AudioSource>()[1].clip.name);

            // Patch1, SpringBoots, is picked at x -3. The montage then loads flashback_fighter_4,
            // and the choice is kept.
            Mouse.Position = new Vector3(960f - 3f * 108f, 540f, 0f);
            Player.Run(60);
            Buttons.Press("Confirm");
            Player.Run(2);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_fighter_4", 600));
            Assert.Equal(new[] { "SpringBoots" }, GameData.FighterData.patchRefs.ConvertAll(r => r.fileName));
        }

        /// <summary>A fighter standing in the scene but switched off until the fight brings it in.</summary>
        private static T Waiting<T>(string name, float health, Action<T> fields = null) where T : FighterController
        {
            T prefab = Fighter<T>(name, false, 1f, health);
            FlashbackDialogue dialogue = prefab.gameObject.AddComponent<FlashbackDialogue>();
            dialogue.face = Prefab("Face", prefab.transform).AddComponent<CharacterFace>();
            dialogue.mouth = Prefab("Mouth", prefab.transform).AddComponent<CharacterMouth>();
            dialogue.face.mouth = dialogue.mouth;
            fields?.Invoke(prefab);
            // The prefab is switched off before copying, so the copy also starts inactive and runs
            // nothing until the sequencer activates it. fields runs before that, so its references
            // are in the copy.
            prefab.gameObject.SetActive(false);
            T fighter = UnityEngine.Object.Instantiate(prefab);
            fighter.gameObject.name = name;
            return fighter;
        }

        private static CharacterFace Face(string name, Transform parent)
        {
            // A face with its mouth as a child, already linked.
            CharacterFace face = Prefab(name, parent).AddComponent<CharacterFace>();
            face.mouth = Prefab(name + "Mouth", face.transform).AddComponent<CharacterMouth>();
            return face;
        }

        /// <summary>Plays a phase as a player would: walks up while out of reach, punches while in it, until the opponent is down.</summary>
        private static void Defeat(FightSequencer fight, FighterController opponent, int frames = 6000)
        {
            // Waits until this opponent is the current one and the player is enabled.
            Assert.True(Player.RunUntil(() => fight.opponent == opponent && fight.player.enabled, 6000), opponent.name + " comes in");
            for (int i = 0; i < frames && !opponent.KnockedOut; i++)
            {
                // Reach is measured 0.5 inside attackRange, 3 − 0.5 = 2.5. Inside it Confirm is
                // held and MoveRight released; outside it the reverse, so the player walks up and
                // punches.
                bool inReach = fight.player.InRange(fight.player.attackRange - 0.5f);
                if (inReach)
                {
                    Buttons.Release("MoveRight");
                    Buttons.Hold("Confirm");
                }
                else
                {
                    Buttons.Release("Confirm");
                    Buttons.Hold("MoveRight");
                }
                Player.Frame();
            }
            // Both buttons are released, so the next phase starts with no input held.
            Buttons.Release("Confirm");
            Buttons.Release("MoveRight");
            Assert.True(opponent.KnockedOut, opponent.name + " knocked out");
        }

        /// <summary>The champion's arena: the sequencer with its first opponent, the giant head, and the later opponents waiting switched off.</summary>
        private static (ChampionFightSequencer fight, FullScreenDialogue headSpeech, GameObject head, FighterController[] later) ChampionArena()
        {
            Player.OpenScene("flashback_fighter_4");
            ScreenEffects effects = Arena();
            // A FlashbackManager object is present; the test reads FlashbackManager.queuedScene at
            // the end.
            new GameObject("FlashbackManager").AddComponent<FlashbackManager>();
            Set(effects, "fadeScreen", Make<LinearLerpAlpha>("FadeScreen", f => f.gameObject.AddComponent<SpriteRenderer>()));
            Set(effects, "glitchEffect", new GameObject("Glitch"));
            // The glitched player has a default body, the animator's object, and a separate
            // glitching body. Its speech face comes from Face, so face and mouth are linked.
            GlitchedPlayerController playerPrefab = Fighter<GlitchedPlayerController>("Player", true, -1f);
            FlashbackDialogue playerSpeech = playerPrefab.gameObject.AddComponent<FlashbackDialogue>();
            playerSpeech.face = Face("Face", playerPrefab.transform);
            playerSpeech.mouth = playerSpeech.face.mouth;
            Prefab("Head", playerPrefab.anim.transform).AddComponent<HeadRotator>();
            Set(playerPrefab, "defaultBody", playerPrefab.anim.gameObject);
            Set(playerPrefab, "glitchingBody", Prefab("GlitchBody", playerPrefab.transform));
            Make<HitSlider>("HitSlider", h =>
            {
                Set(h, "slider", new GameObject("Slider").transform);
                Set(h, "hitZone", new GameObject("HitZone").transform);
            });
            Make<SwingingHealthBar>("SwingingBar", b => Set(b, "swingAnim", b.gameObject.AddComponent<Animation>()));
            Make<InputControlledAudio>("Music", a =>
            {
                Type channelType = typeof(InputControlledAudio).GetNestedType("LoopChannel", BindingFlags.NonPublic);
                object channel = Activator.CreateInstance(channelType);
                Set(channel, "loops", new List<AudioClip> { new AudioClip { name = "champ_1" }, new AudioClip { name = "champ_2" } });
                System.Collections.IList channels = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(channelType));
                channels.Add(channel);
                Set(a, "channels", channels);
            });
            // The four later opponents wait switched off, each with 5 health. They are returned in
            // the order the test defeats them.
            AIChampionDummy dummy = Waiting<AIChampionDummy>("ChampionDummy", 5f, d =>
            {
                Set(d, "championFace", Face("ChampionFace", d.transform));
                Set(d, "playerFace", Face("PlayerFace", d.transform));
                Set(d, "eyeFace", Face("EyeFace", d.transform));
                Set(d, "smokeParticles", d.gameObject.AddComponent<ParticleSystem>());
                Set(d, "KOAnim", Prefab("KOBody", d.transform).AddComponent<Animator>());
                Set(d, "defaultAnim", d.anim.gameObject);
            });
            ShellsGameOpponent shells = Waiting<ShellsGameOpponent>("Shells", 5f, s =>
            {
                Set(s, "shells", new List<LerpPosition> { Prefab("Shell", s.transform).AddComponent<LerpPosition>() });
                // The shells' swapTime is set to 0.05 through Set.
                Set(s, "swapTime", 0.05f);
            });
            AIChampionHands hands = Waiting<AIChampionHands>("Hands", 5f, h =>
            {
                GameObject left = Prefab("LeftHand", h.transform);
                left.AddComponent<HittableCharacterAnimationController>();
                GameObject right = Prefab("RightHand", h.transform);
                right.AddComponent<HittableCharacterAnimationController>();
                Set(h, "leftHandAnim", left.AddComponent<Animator>());
                Set(h, "rightHandAnim", right.AddComponent<Animator>());
                Set(h, "hitMarkers", new List<Transform> { h.transform, h.transform, h.transform });
                Set(h, "aberration", Prefab("HandsAberration", h.transform).AddComponent<LerpChromaticAbberation>());
                Set(h, "spiralEffect", Prefab("HandsSpiral", h.transform).AddComponent<AutoRotate>());
            });
            AIDummy clapper = Waiting<AIDummy>("Clapper", 5f);
            // The giant head starts inactive; the test checks it is on after the head's first
            // line.
            GameObject head = new GameObject("GiantHead");
            Animator headAnim = head.AddComponent<Animator>();
            head.SetActive(false);
            FullScreenDialogue headSpeech = Make<FullScreenDialogue>("HeadDialogue", d =>
            {
                d.face = Make<CharacterFace>("HeadFace", null, d.transform);
                d.mouth = Make<CharacterMouth>("HeadMouth", null, d.transform);
                d.face.mouth = d.mouth;
            });
            SpriteRenderer eye = new GameObject("ClapperEye").AddComponent<SpriteRenderer>();
            // The first opponent, OpponentChampion, also has only 5 health.
            ChampionFightSequencer fight = Sequencer<ChampionFightSequencer>(effects, playerPrefab.gameObject, Fighter<AIDummy>("OpponentChampion", false, 1f, 5f).gameObject, s =>
            {
                Set(s, "reverbZone1", new GameObject("Reverb1"));
                Set(s, "reverbZone2", new GameObject("Reverb2"));
                Set(s, "hook", Make<GrabHook>("Hook", h => Set(h, "anim", h.gameObject.AddComponent<Animation>())));
                Set(s, "giantHead", headAnim);
                Set(s, "giantHeadDialogue", headSpeech);
                Set(s, "cameraShake", new GameObject("Shake").AddComponent<Animation>());
                Set(s, "spiralPattern", Make<LerpAlpha>("Spiral", a =>
                {
                    a.gameObject.AddComponent<SpriteRenderer>();
                    a.gameObject.AddComponent<AutoRotate>();
                }));
                Set(s, "newsRip", NewsRip("NewsRip"));
                Set(s, "dummyOpponent", dummy);
                Set(s, "shellsOpponent", shells);
                Set(s, "handsOpponent", hands);
                Set(s, "clappingOpponent", clapper);
                Set(s, "aberration", new GameObject("Aberration").AddComponent<LerpChromaticAbberation>());
                Set(s, "grayScale", new GameObject("Gray").AddComponent<UnityStandardAssets.ImageEffects.Grayscale>());
                Set(s, "deathScene", new GameObject("DeathScene"));
                Set(s, "audioMixing", InputControlledAudio.instance);
                Set(s, "clapperEye", eye);
                Set(s, "eyeOpen", new Sprite { name = "open" });
                Set(s, "eyeClosed", new Sprite { name = "closed" });
                Set(s, "comboText", ComboTextUI.instance.gameObject);
                Set(s, "p3MoveBlockers", new GameObject("Blockers"));
            });
            return (fight, headSpeech, head, new FighterController[] { dummy, shells, hands, clapper });
        }

        [Fact]
        public void ChampionFightGoesThroughItsPhasesToTheCooking()
        {
            (ChampionFightSequencer fight, FullScreenDialogue headSpeech, GameObject head, FighterController[] later) = ChampionArena();
            // Mid height is kept for every phase.
            AimAt(0.5f);
            Assert.True(Player.RunUntil(() => fight.opponent != null, 60));

            Defeat(fight, fight.opponent);
            // After the first opponent falls, the giant head speaks and its object is on. Each
            // waiting opponent is then beaten in turn.
            Heard(headSpeech, "LET'S GET YOU WARMED UP.");
            Assert.True(head.activeSelf, "head");
            foreach (FighterController opponent in later)
            {
                Defeat(fight, opponent);
            }
            // The player's object switching off marks the glitch ending. The scene then becomes
            // flashback_text, with flashback_fighter_5 queued next.
            Assert.True(Player.RunUntil(() => !fight.player.gameObject.activeSelf, 3000), "glitched out");
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_text", 3000));
            Assert.Equal("flashback_fighter_5", FlashbackManager.queuedScene);
            Assert.Empty(Player.Errors);
        }
    }
}
