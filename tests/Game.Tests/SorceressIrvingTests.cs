/*
 * Plays the Irving boss fight from the overworld to the ending by simulating clicks and held
 * inputs. IrvingBattle sets up the overworld encounter and waits for the battle scene, and Battle
 * then builds that scene's objects. Battle stores the two party units and the three move buttons
 * in the hero, lazarus and buttons fields, which Ready, Act and Fight then read, so Battle must
 * run before any of them. The test plays two turn-based rounds with Act and checks that the mana
 * glitch disables Chandrelle's mana. Fight then holds and releases fight inputs frame by frame
 * until the completion flag is set, and the test checks that the game returns to the overworld.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackFighter;
using FlashbackSorceress;
using SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Irving boss fight: turns, the mana glitch, then real-time fighting through his phases to the ending.</summary>
    public class SorceressIrvingTests : SorceressTest
    {
        public SorceressIrvingTests()
        {
            // InGameOptions.Paused is static, so a paused state left behind by an earlier test
            // would otherwise carry into this one.
            InGameOptions.Paused = false;
        }





        /// <summary>A fighter's real-time parts on a battle unit: the position lerp and controller (both off until fight mode) and the link between them.</summary>
        private static T FighterParts<T>(BattleUnit unit, bool isPlayer) where T : FighterController
        {
            // Both this LerpPosition and the controller start disabled, so the unit does not move
            // or fight in real time until something enables them; the test later waits for the
            // controller's enabled flag.
            unit.gameObject.AddComponent<LerpPosition>().enabled = false;
            T fighter = unit.gameObject.AddComponent<T>();
            fighter.enabled = false;
            fighter.isPlayer = isPlayer;
            fighter.anim = unit.anim;
            // The hand, foot and block markers all share the unit's own transform.
            fighter.handHitMarker = fighter.footHitMarker = fighter.blockMarker = unit.transform;
            fighter.damageStats = new DamageStats { BaseAttackDamage = 10f };
            fighter.moveSpeed = 3f;
            fighter.attackRange = 3f;
            Set(fighter, "maxHealth", 100000f);
            // BattleUnitFighter joins the battle unit to this controller; the test later reads
            // FightingMode through this link on Irving.
            unit.gameObject.AddComponent<BattleUnitFighter>().fighterController = fighter;
            return fighter;
        }

        /// <summary>A party member of the battle scene (Chandrelle 0, Lazarus 1) with its voice.</summary>
        private static PlayerBattleUnit PartyMember(Transform root, string name, int index, Vector3 position)
        {
            GameObject member = new GameObject(name);
            member.transform.SetParent(root, false);
            member.transform.localPosition = position;
            // partyIndex matches the party order used in this file: 0 for Chandrelle and 1 for
            // Lazarus.
            PlayerBattleUnit unit = Fighter<PlayerBattleUnit>(member);
            unit.partyIndex = index;
            // The voice is created at the root and then parented with worldPositionStays false, so
            // it sits at the member's local origin.
            new GameObject(name + "Voice").AddComponent<HumanDialogue>().transform.SetParent(member.transform, false);
            return unit;
        }

        /// <summary>The battle scene's camera, manager with Chandrelle (a fighter too) and Lazarus, rows, panels, combo text and mist.</summary>
        private BattleManager Battle()
        {
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            // Unity defers Awake on an inactive object, so ScreenEffects starts only at the
            // SetActive(true) below, after Set has wired fadeScreen.
            cam.SetActive(false);
            cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            GameObject fade = new GameObject("Fade");
            fade.transform.SetParent(cam.transform, false);
            fade.AddComponent<SpriteRenderer>();
            Set(cam.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            cam.AddComponent<BattleCameraController>();
            cam.SetActive(true);
            AddCursor();
            GameObject combo = new GameObject("Combo");
            // Kept inactive for the same reason: ComboTextUI wakes only after its text field is
            // set.
            combo.SetActive(false);
            Set(combo.AddComponent<ComboTextUI>(), "text", new GameObject("ComboText").AddComponent<TMPro.TextMeshPro>());
            combo.SetActive(true);
            foreach (string mist in new[] { "Mist1", "Mist2" })
            {
                // Each mist object gets its own new material built from the "Mist" shader.
                new GameObject(mist).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Mist"));
            }

            GameObject root = new GameObject("BattleManager");
            // The whole battle root stays inactive until all of its fields are wired, and is
            // switched on just before the buttons are built.
            root.SetActive(false);
            hero = PartyMember(root.transform, "Chandrelle", 0, new Vector3(-4f, 0f, 0f));
            // Only Chandrelle gets the real-time fighter parts. Lazarus keeps acting by turns, and
            // Fight handles his turns through Ready(lazarus).
            FighterParts<BattlePlayerFighterController>(hero, true);
            lazarus = PartyMember(root.transform, "Lazarus", 1, new Vector3(-6f, -2f, 0f));
            BattleManager manager = root.AddComponent<BattleManager>();
            foreach (string row in new[] { "playerPos", "enemyPos", "addsPos" })
            {
                GameObject place = new GameObject(row);
                place.transform.SetParent(root.transform, false);
                // Each row gets one SecondaryPosition, stored in the manager field that has the
                // row's name.
                Set(manager, row, place.AddComponent<SecondaryPosition>());
            }
            Set(manager, "battleTextDisplayer", TextBox());
            BattleUI ui = new GameObject("BattleUI").AddComponent<BattleUI>();
            ui.targetMask = new GameObject("TargetMask").AddComponent<Animator>();
            ui.playerUI = Panel();
            ui.enemyUI = Panel();
            ui.enemyUI.gameObject.AddComponent<SecondaryPosition>();
            ui.levelUpPanel = LevelUp();
            Set(manager, "levelUpPrefab", new GameObject("LevelUpEffect"));
            Chat();
            root.SetActive(true);

            // buttons is an instance field that Battle fills, so it is cleared first to avoid
            // keeping buttons from an earlier build.
            buttons.Clear();
            for (int i = 0; i < 3; i++)
            {
                GameObject button = new GameObject("MoveButton" + i);
                // The three buttons sit 2.5 apart, at x = -6, -3.5 and -1 with y = -4. Parenting
                // with worldPositionStays true keeps these world positions under playerUI.
                button.transform.position = new Vector3(-6f + 2.5f * i, -4f, 0f);
                button.AddComponent<SpriteRenderer>();
                button.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
                button.AddComponent<LerpPosition>();
                button.transform.SetParent(ui.playerUI.transform, true);
                MoveInteractable moveButton = button.AddComponent<MoveInteractable>();
                Set(moveButton, "text", new GameObject("MoveText").AddComponent<TMPro.TextMeshPro>());
                buttons.Add(moveButton);
            }
            // The panel gets this same list, so buttons[0] in Ready, Act and Fight is the panel's
            // first move button.
            Set(ui.playerUI, "moveButtons", buttons);
            GameObject items = new GameObject("ItemPanel");
            // The item panel is placed at x = -100, far from the move buttons and the units that
            // the test clicks.
            items.transform.position = new Vector3(-100f, 0f, 0f);
            items.AddComponent<BoxCollider2D>();
            items.AddComponent<SecondaryPosition>();
            items.AddComponent<LerpPosition>();
            ui.itemPanel = items.AddComponent<ItemPanelInteractable>();
            // The slot list is empty, so this battle offers no items.
            Set(ui.itemPanel, "slots", new List<InventorySlotInteractable>());
            Set(ui.itemPanel, "descriptionPanel", new GameObject("ItemDescription"));
            return manager;
        }

        /// <summary>
        /// Set by Battle and read by Act, Ready and Fight.
        /// </summary>
        private PlayerBattleUnit hero;
        private PlayerBattleUnit lazarus;
        private readonly List<MoveInteractable> buttons = new List<MoveInteractable>();

        /// <summary>Irving's prefab: two plain moves and the mana glitch (third), his voice, head and real-time AI.</summary>
        private static IrvingBattleUnit IrvingPrefab(BattleMoveData glitch)
        {
            GameObject unit = new GameObject("Irving");
            // As a prefab it sits at x = 100, away from the field; the spawn entry added in
            // IrvingBattle places the copy at local (4, 0).
            unit.transform.position = new Vector3(100f, 0f, 0f);
            unit.AddComponent<HumanDialogue>();
            IrvingBattleUnit irving = Fighter<IrvingBattleUnit>(unit);
            irving.info = new UnitInfo { displayedName = "Irving", maxHealth = 1500, hasFixedMoves = true };
            irving.info.currentHealth = 1500;
            // Effect is applied only to the two plain moves. The glitch is added afterwards as the
            // third move (index 2), unchanged.
            List<BattleMoveData> moves = new List<BattleMoveData> { Move("Jab", 1), Move("Sweep", 1) };
            moves.ForEach(Effect);
            moves.Add(glitch);
            Set(irving.info, "moves", moves);
            Set(irving, "glitchPrefab", new GameObject("GlitchEffect"));
            GameObject head = new GameObject("Head");
            head.transform.SetParent(unit.transform, false);
            head.AddComponent<HeadRotator>();
            // The same AI component is Irving's non-player FighterController and the controller
            // behind his BattleUnitFighter link.
            AIBattleIrving ai = FighterParts<AIBattleIrving>(irving, false);
            Set(ai, "chooseBasedOnRound", false);
            return irving;
        }

        /// <summary>Walks into Irving on the overworld with Chandrelle and Lazarus in the party; the battle scene is then built.</summary>
        private BattleManager IrvingBattle(BattleMoveData glitch)
        {
            Overworld("flashback_sorceress_2");
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            // The hero starts at (-12, 7.5), the same point as the boss trigger below, so the
            // encounter can start without any walking.
            Hero(new Vector2(-12f, 7.5f), true);
            BattleMoveData strike = Move("Strike", 1);
            BattleMoveData slash = Move("Slash", 1);
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            chandrelle.hasFixedMoves = true;
            // Chandrelle's fixed moves become Strike alone, so her first move button always holds
            // it.
            Set(chandrelle, "moves", new List<BattleMoveData> { strike });
            UnitInfo lazarusInfo = new UnitInfo { displayedName = "Lazarus", maxHealth = 300, hasFixedMoves = true };
            lazarusInfo.currentHealth = 300;
            Set(lazarusInfo, "moves", new List<BattleMoveData> { slash });
            // Lazarus is added to the saved party after Chandrelle, who is partyData[0].
            GameData.SorceressData.partyData.Add(lazarusInfo);
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.showTwitchMessages = false;
            // This id names the sequencer; the test checks that the manager holds an
            // IrvingBattleSequencer.
            data.specialBattleScriptId = "IrvingBattleSequencer";
            data.enemyUnits = new List<EncounterData.EnemySpawn>();
            GameObject boss = new GameObject("Boss");
            boss.transform.position = new Vector3(-12f, 7.5f, 0f);
            boss.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldEnemyEncounter encounter = boss.AddComponent<OverworldEnemyEncounter>();
            encounter.encounter = data;
            // 9100 is the id whose saved object state the test checks at the end as "9100".
            encounter.saveLoadID = 9100;

            // The test fails here, showing every collected error, if the battle scene never
            // becomes active.
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            Effect(strike);
            Effect(slash);
            // Irving's spawn entry is added only after the scene switch, just before Battle builds
            // the manager.
            data.enemyUnits.Add(new EncounterData.EnemySpawn { prefab = IrvingPrefab(glitch).gameObject, localPosition = new Vector2(4f, 0f) });
            return Battle();
        }

        private bool Ready(PlayerBattleUnit unit)
        {
            MoveInteractable move = buttons[0];
            // A unit is ready when it is taking its turn, its first button holds a move, the
            // button's collider is on, and the button is within 0.01 of its LerpPosition target,
            // which means it has finished sliding in.
            return unit.doingTurn && move.moveData != null && move.GetComponent<Collider2D>().enabled && Vector2.Distance(move.transform.localPosition, move.GetComponent<LerpPosition>().LocalPosition) < 0.01f;
        }

        /// <summary>Once the unit's move buttons rest, clicks its first move, then the target.</summary>
        private void Act(PlayerBattleUnit unit, BattleUnit target)
        {
            // After Ready first holds, 60 more frames are run and Ready is checked again, so the
            // click lands on buttons that stayed settled and did not just pass through a ready
            // state.
            Assert.True(Player.RunUntil(() => Ready(unit), 3000), string.Join("\n", Player.Errors));
            Player.Run(60);
            Assert.True(Player.RunUntil(() => Ready(unit), 600), string.Join("\n", Player.Errors));
            Click(buttons[0].transform.position);
            Click(target.transform.position);
            // Act returns only once the unit's turn has ended, so calls to Act can be chained turn
            // after turn.
            Assert.True(Player.RunUntil(() => !unit.doingTurn, 3000), string.Join("\n", Player.Errors));
        }

        /// <summary>The glitch's cast animation lands it on its keyframe (turn-based casts only; in fight mode turns pass at once).</summary>
        private static void GlitchKeyframe(IrvingBattleUnit irving, BattleMoveData glitch)
        {
            // moveHasHit is a private field of BattleUnit, read here by reflection.
            bool hit = (bool)typeof(BattleUnit).GetField("moveHasHit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(irving);
            // The keyframe is sent only while Irving is active, is taking his turn, is casting the
            // glitch, and the move has not hit yet. This makes the method safe to call on every
            // frame.
            if (irving.isActiveAndEnabled && irving.doingTurn && irving.currentMove == glitch && !hit)
            {
                irving.SendMessage("OnManaGlitchKeyframe");
            }
        }

        /// <summary>
        /// Every input that Fight may hold. They are all released together before Lazarus's clicks
        /// and again at the end.
        /// </summary>
        private static readonly string[] FightInputs = { "Confirm", "MoveRight", "MoveLeft", "MoveDown", "EnterDoor" };

        /// <summary>
        /// Fights in real time as a player does until <paramref name="done"/>: reads Irving's wind-up and where his head
        /// looks (high: duck, low: jump, middle: hold back to block), punches while he is open, steps in when out of reach,
        /// and picks Lazarus's move whenever his turn comes.
        /// </summary>
        private void Fight(IrvingBattleUnit irving, BattleMoveData glitch, System.Func<bool> done, int frames)
        {
            AIBattleIrving ai = irving.GetComponent<AIBattleIrving>();
            FighterController me = hero.GetComponent<FighterController>();
            // state and point are private fields, read by reflection on each frame.
            FieldInfo state = typeof(AIBasicStriking).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo point = typeof(HeadRotator).GetField("point", BindingFlags.Instance | BindingFlags.NonPublic);
            HeadRotator head = irving.GetComponentInChildren<HeadRotator>();
            string guard = "";
            string seen = "";
            int seenFor = 0;
            int lazarusReady = 0;
            for (int frame = 0; frame < frames && !done(); frame++)
            {
                GlitchKeyframe(irving, glitch);
                // Counts how many frames in a row Lazarus has been ready; the count returns to 0
                // on any frame he is not.
                lazarusReady = Ready(lazarus) ? lazarusReady + 1 : 0;
                if (lazarusReady > 60)
                {
                    // Held fight inputs are released and the guard is cleared before clicking, so
                    // no key stays held through Lazarus's turn.
                    foreach (string input in FightInputs)
                    {
                        Buttons.Release(input);
                    }
                    guard = "";
                    Click(buttons[0].transform.position);
                    Click(irving.transform.position);
                    lazarusReady = 0;
                    // continue skips this frame's Player.Run(1), so the loop goes straight on
                    // after the two clicks.
                    continue;
                }
                // y is how far above the hero Irving's head is looking; a negative value means
                // below.
                float y = ((Vector2)point.GetValue(head)).y - hero.transform.position.y;
                // want stays empty unless the AI is Striking. For example, y = 6 gives MoveDown
                // (duck), y = -6 gives EnterDoor (jump), and y = 2 gives MoveLeft (block).
                string want = state.GetValue(ai).ToString() != "Striking" ? "" : y > 5f ? "MoveDown" : y < -5f ? "EnterDoor" : "MoveLeft";
                // A guard is changed only once the head has looked elsewhere for a moment, as a strike already thrown lands a little later.
                seenFor = want == seen ? seenFor + 1 : 0;
                seen = want;
                // When no guard is held, a new one is taken at once. Otherwise the new want must
                // persist: seenFor first passes 10 on the twelfth frame in a row with the same
                // want.
                if (want != guard && (seenFor > 10 || guard == ""))
                {
                    if (guard != "")
                    {
                        Buttons.Release(guard);
                    }
                    guard = want;
                }
                if (guard == "EnterDoor")
                {
                    // A jump is a press edge. The input is released and pressed again only while
                    // not jumping, so a new jump starts each time the last one ends.
                    if (!me.Jumping)
                    {
                        Buttons.Release("EnterDoor");
                        Buttons.Press("EnterDoor");
                    }
                }
                else if (guard != "")
                {
                    Buttons.Hold(guard);
                }
                float distance = Mathf.Abs(irving.transform.position.x - hero.transform.position.x);
                // With no guard held, the hero walks right whenever Irving is more than 2.2 away.
                if (guard == "" && distance > 2.2f)
                {
                    Buttons.Hold("MoveRight");
                }
                else
                {
                    Buttons.Release("MoveRight");
                }
                // Attacks are held within 3, matching the attackRange set in FighterParts. Between
                // 2.2 and 3 the hero both walks and attacks.
                if (guard == "" && distance < 3f)
                {
                    Buttons.Hold("Confirm");
                }
                else
                {
                    Buttons.Release("Confirm");
                }
                Player.Run(1);
            }
            foreach (string input in FightInputs)
            {
                Buttons.Release(input);
            }
            // Two more frames let the releases take effect before control returns.
            Player.Run(2);
        }

        [Fact]
        public void IrvingGlitchesChandrellesManaThenIsFoughtInRealTimeThroughHisPhasesUntilTheFogEndsTheFight()
        {
            BattleMoveData glitch = Move("ManaGlitch", 0);
            BattleManager manager = IrvingBattle(glitch);
            Player.Run(2);
            // Confirms that specialBattleScriptId chose Irving's sequencer.
            Assert.IsType<IrvingBattleSequencer>(manager.GetComponent<SpecialBattleSequencer>());
            IrvingBattleUnit irving = manager.GetComponentInChildren<IrvingBattleUnit>();
            FighterController chandrelleFighter = hero.GetComponent<FighterController>();

            // Two turn-based rounds; on his second turn Irving casts the mana glitch on Chandrelle (its keyframe lands it).
            for (int round = 0; round < 2; round++)
            {
                Act(hero, irving);
                Act(lazarus, irving);
            }
            Assert.True(Player.RunUntil(() => irving.currentMove == glitch, 3000), string.Join("\n", Player.Errors));
            // The keyframe is sent directly, so the glitch lands without waiting for the cast
            // animation.
            irving.SendMessage("OnManaGlitchKeyframe");
            Assert.True(hero.info.manaDisabled);
            Assert.True(Player.RunUntil(() => !irving.doingTurn, 600), string.Join("\n", Player.Errors));

            // Chandrelle's turn passes by itself; after Lazarus's, Irving makes it a real fight.
            Act(lazarus, irving);
            // Fight mode has started once Chandrelle's fighter controller is enabled and Irving's
            // link reports FightingMode.
            Assert.True(Player.RunUntil(() => chandrelleFighter.enabled && irving.GetComponent<BattleUnitFighter>().FightingMode, 3000), string.Join("\n", Player.Errors));
            // The real-time fight must begin with Irving above 45% health.
            Assert.True(irving.info.NormalizedHealth > 0.45f);

            // Punching him down past his phases (turns held at 45%, then checks at 37.5% and 30%) ends in the fog clearing.
            Fight(irving, glitch, () => GameData.SorceressData.HasFlag("IrvingBattleCompleted"), 60 * 600);
            Assert.True(GameData.SorceressData.HasFlag("IrvingBattleCompleted"), irving.info.currentHealth + " " + string.Join("\n", Player.Errors));
            AIBattleIrving ai = irving.GetComponent<AIBattleIrving>();
            // phase is private, so its value is read by reflection and compared by name.
            Assert.Equal("BarrageInterruptedByMove", typeof(AIBattleIrving).GetField("phase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ai).ToString());
            Assert.False(ai.enabled);
            Assert.False(irving.gameObject.activeSelf);

            // A turn of Irving's that began as the ending started still lands its glitch on the keyframe.
            Assert.True(Player.RunUntil(() =>
            {
                // Each frame the keyframe helper runs before the scene check, so a glitch cast
                // left over from the ending still lands.
                GlitchKeyframe(irving, glitch);
                return SceneManager.GetActiveScene().name == "flashback_sorceress_2";
            }, 6000), string.Join("\n", Player.Errors));
            // Chandrelle's saved mana is enabled again after the ending.
            Assert.False(GameData.SorceressData.partyData[0].manaDisabled);
            // The boss encounter with id 9100 is saved as inactive, so it does not trigger again.
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "9100").active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    }
}
