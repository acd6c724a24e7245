/*
 * Drives each scripted boss battle of the sorceress flashback from start to finish. BossBattle
 * walks Chandrelle into an overworld encounter whose data names a special battle sequencer and
 * waits for the battle scene. It then lets the test add enemies to the encounter data and builds
 * the camera, cursor, hero, enemy panel, three move buttons and an empty item panel. Act plays one
 * hero turn by clicking a move button and, when one is given, a target; BackInTheArea waits for
 * the return to the overworld. BossBattle sets the hero and buttons fields that Act reads, so it
 * must run first.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSorceress;
using SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The scripted boss fights, each started as an overworld encounter whose data names its special sequencer.</summary>
    public class SorceressBossTests : SorceressTest
    {




        /// <summary>
        /// Chandrelle's unit in the current battle; Act waits on its doingTurn.
        /// </summary>
        private PlayerBattleUnit hero;
        /// <summary>
        /// The three move buttons of the current battle, indexed by Act's button argument; each
        /// BossBattle clears and refills them.
        /// </summary>
        private readonly List<MoveInteractable> buttons = new List<MoveInteractable>();

        /// <summary>An enemy's prefab (kept away from the field) with its moves and, when it talks, its own voice.</summary>
        private static T Enemy<T>(string name, int health, bool speaks, params BattleMoveData[] moves) where T : EnemyBattleUnit
        {
            // Placed at x = 100, away from the field and the click points, because the unit serves
            // only as a spawn's prefab.
            GameObject unit = new GameObject(name);
            unit.transform.position = new Vector3(100f, 0f, 0f);
            if (speaks)
            {
                unit.AddComponent<HumanDialogue>();
            }
            T enemy = Fighter<T>(unit);
            enemy.info = new UnitInfo { displayedName = name, maxHealth = health, hasFixedMoves = true };
            // Set after the initializer, so the unit starts at full health.
            enemy.info.currentHealth = health;
            Set(enemy.info, "moves", new List<BattleMoveData>(moves));
            // Every move given here gets an effect from Effect.
            foreach (BattleMoveData move in moves)
            {
                Effect(move);
            }
            return enemy;
        }

        /// <summary>
        /// Appends to data.enemyUnits, which must already be a list; BossBattle creates it. The
        /// default local position (4, 0) is right of the hero at (-4, 0).
        /// </summary>
        private static EncounterData.EnemySpawn Spawn(EncounterData data, GameObject prefab, float x = 4f)
        {
            EncounterData.EnemySpawn spawn = new EncounterData.EnemySpawn { prefab = prefab, localPosition = new Vector2(x, 0f) };
            data.enemyUnits.Add(spawn);
            return spawn;
        }

        /// <summary>
        /// Walks into the boss on the overworld with Chandrelle holding the given moves; once the battle scene is in,
        /// <paramref name="enemies"/> adds the boss's units and the scene's battle rows, panels and move buttons are built.
        /// </summary>
        private BattleManager BossBattle(string script, System.Action<EncounterData> enemies, params BattleMoveData[] moves)
        {
            Overworld("flashback_sorceress_2");
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            // The hero and the boss's trigger both stand at (-12, 7.5), so the encounter starts
            // without any walking. The battle scene must then be active within 600 runs, or the
            // logged errors are shown.
            Hero(new Vector2(-12f, 7.5f), true);
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            chandrelle.hasFixedMoves = true;
            // Chandrelle's party entry is given exactly the test's moves.
            Set(chandrelle, "moves", new List<BattleMoveData>(moves));
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.showTwitchMessages = false;
            data.specialBattleScriptId = script;
            data.enemyUnits = new List<EncounterData.EnemySpawn>();
            GameObject boss = new GameObject("Boss");
            boss.transform.position = new Vector3(-12f, 7.5f, 0f);
            boss.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldEnemyEncounter encounter = boss.AddComponent<OverworldEnemyEncounter>();
            encounter.encounter = data;
            // Victory tests later look up this id as "9100" among the sorceress object states and
            // expect it to be inactive.
            encounter.saveLoadID = 9100;

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            // The test's own moves get an effect; shipped ones have theirs.
            foreach (BattleMoveData move in moves)
            {
                if (move.animationPrefab == null)
                {
                    Effect(move);
                }
            }
            // Enemies are added only once the battle scene is in, and before Battle(true) builds
            // the manager.
            enemies(data);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            BattleManager manager = Battle(true);
            // The search includes inactive children. The hero is then placed at (-4, 0) and given
            // a HumanDialogue child named Sorceress.
            hero = manager.GetComponentInChildren<PlayerBattleUnit>(true);
            hero.transform.localPosition = new Vector3(-4f, 0f, 0f);
            Fighter<PlayerBattleUnit>(hero.gameObject);
            new GameObject("Sorceress").AddComponent<HumanDialogue>().transform.SetParent(hero.transform, false);
            BattleUI.instance.enemyUI = Panel();
            BattleUI.instance.enemyUI.gameObject.AddComponent<SecondaryPosition>();
            buttons.Clear();
            // Three buttons at x = -6, -3.5 and -1, y = -3, each 2 x 1, so neighbours 2.5 apart
            // don't overlap. They keep their world positions when moved under the player UI, and
            // each has a LerpPosition that Act watches.
            for (int i = 0; i < 3; i++)
            {
                GameObject button = new GameObject("MoveButton" + i);
                button.transform.position = new Vector3(-6f + 2.5f * i, -3f, 0f);
                button.AddComponent<SpriteRenderer>();
                button.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
                button.AddComponent<LerpPosition>();
                button.transform.SetParent(BattleUI.instance.playerUI.transform, true);
                MoveInteractable moveButton = button.AddComponent<MoveInteractable>();
                Set(moveButton, "text", new GameObject("MoveText").AddComponent<TMPro.TextMeshPro>());
                buttons.Add(moveButton);
            }
            Set(BattleUI.instance.playerUI, "moveButtons", buttons);
            // The item panel sits far off at x = -100 with no slots.
            GameObject items = new GameObject("ItemPanel");
            items.transform.position = new Vector3(-100f, 0f, 0f);
            items.AddComponent<BoxCollider2D>();
            items.AddComponent<SecondaryPosition>();
            items.AddComponent<LerpPosition>();
            BattleUI.instance.itemPanel = items.AddComponent<ItemPanelInteractable>();
            Set(BattleUI.instance.itemPanel, "slots", new List<InventorySlotInteractable>());
            Set(BattleUI.instance.itemPanel, "descriptionPanel", new GameObject("ItemDescription"));
            return manager;
        }

        /// <summary>Waits for Chandrelle's turn, clicks the move button and, for a single-target move, the target.</summary>
        private void Act(int button, BattleUnit target = null)
        {
            MoveInteractable move = buttons[button];
            // Ready means it is the hero's turn, the button has a move, its collider is on, and
            // its local position is within 0.01 of its LerpPosition's target.
            System.Func<bool> ready = () => hero.doingTurn && move.moveData != null && move.GetComponent<Collider2D>().enabled && Vector2.Distance(move.transform.localPosition, move.GetComponent<LerpPosition>().LocalPosition) < 0.01f;
            Assert.True(Player.RunUntil(ready, 3000), string.Join("\n", Player.Errors));
            // The panel may still be sliding its buttons in: wait until they rest.
            Player.Run(60);
            Assert.True(Player.RunUntil(ready, 600), string.Join("\n", Player.Errors));
            Click(move.transform.position);
            if (target != null)
            {
                Click(target.transform.position);
            }
            // A turn counts as done once the hero's doingTurn clears, which must happen within
            // 3000 runs.
            Assert.True(Player.RunUntil(() => !hero.doingTurn, 3000), string.Join("\n", Player.Errors));
        }

        private static bool BackInTheArea()
        {
            // Allows up to 6000 runs for the return to the overworld scene after the battle.
            return Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_2", 6000);
        }

        [Fact]
        public void TheTutorialHelperFallsToOneSpellThenTheTutorialIsComplete()
        {
            BattleMoveData strike = Move("Strike", 10);
            BattleManager manager = BossBattle("TutorialBattleSequencer", data =>
            {
                // Health is 10 plus Chandrelle's damageModifier, so one Strike of base 10 fells
                // the helper exactly under the base-plus-modifier damage that the sphinx test
                // asserts. With a modifier of 2, for example, health is 12 and the hit deals 12.
                int health = 10 + GameData.SorceressData.partyData[0].damageModifier;
                Spawn(data, Enemy<HelperBattleUnit>("Helper", health, true, Move("Poke", 1), Move("Mend", 0)).gameObject);
            }, strike);

            Player.Run(2);
            // The script id is expected to become a TutorialBattleSequencer on the manager.
            Assert.IsType<TutorialBattleSequencer>(manager.GetComponent<SpecialBattleSequencer>());
            // The tutorial keeps the items locked.
            Assert.True((bool)typeof(ItemPanelInteractable).GetField("locked", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(BattleUI.instance.itemPanel));
            HelperBattleUnit helper = manager.GetComponentInChildren<HelperBattleUnit>();
            Act(0, helper);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            Assert.True(helper.info.Dead);
            Assert.True(GameData.SorceressData.HasFlag("TutorialComplete"));
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void TheDragonSummonsItsAddsOnItsFifthTurnAndFallsWithThem()
        {
            // No special script here: the dragon unit itself brings the kobold add. Its health is
            // six base-1 Strikes, 6 × (1 + modifier), and the kobold's is one Strike.
            BattleManager manager = BossBattle(null, data =>
            {
                int hit = 1 + GameData.SorceressData.partyData[0].damageModifier;
                DragonBossBattleUnit prefab = Enemy<DragonBossBattleUnit>("Dragon", 6 * hit, true, Move("Stomp", 1), Move("Glare", 1));
                GameObject kobold = Enemy<EnemyBattleUnit>("Kobold", hit, false, Move("Scratch", 1)).gameObject;
                Set(prefab, "enemyAdds", new List<EncounterData.EnemySpawn> { new EncounterData.EnemySpawn { prefab = kobold, localPosition = new Vector2(2f, 2f) } });
                Spawn(data, prefab.gameObject);
            }, Move("Strike", 1));
            Player.Run(2);
            DragonBossBattleUnit dragon = manager.GetComponentInChildren<DragonBossBattleUnit>();

            // Five hits land with the dragon alone. After the fifth, the kobold joins under
            // addsPos; the sixth hit fells the dragon, and one more fells the kobold.
            for (int turn = 1; turn <= 5; turn++)
            {
                Assert.Single(manager.EnemyUnits);
                Act(0, dragon);
            }
            Assert.True(Player.RunUntil(() => manager.EnemyUnits.Count == 2, 3000), string.Join("\n", Player.Errors));
            BattleUnit add = manager.EnemyUnits.Find(x => x != dragon);
            Assert.Equal("Kobold", add.name);
            Assert.Equal("addsPos", add.transform.parent.name);
            Act(0, dragon);
            Assert.True(dragon.info.Dead);
            Act(0, add);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            // Winning is expected to mark encounter 9100 inactive in the saved object states.
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "9100").active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        /// <summary>A boss whose voice is a child of its own (found with GetComponentInChildren).</summary>
        private static T Voiced<T>(T prefab) where T : EnemyBattleUnit
        {
            new GameObject(prefab.name).AddComponent<HumanDialogue>().transform.SetParent(prefab.transform, false);
            return prefab;
        }

        [Fact]
        public void TheSphinxsRiddlesBecomeTheMovesAndAfterTheTenthItFalls()
        {
            BattleManager manager = BossBattle("SphinxBattleSequencer", data =>
            {
                // The sphinx has 999 health and no moves of its own; Voiced gives it a
                // HumanDialogue child.
                Spawn(data, Voiced(Enemy<EnemyBattleUnit>("Sphinx", 999, false)).gameObject);
            });
            Player.Run(2);
            EnemyBattleUnit sphinx = manager.GetComponentInChildren<EnemyBattleUnit>();
            int health = hero.info.currentHealth;

            // The first riddle answered wrong hurts Chandrelle; the answers are the riddle's own.
            Act(1);
            // The riddle's three answers become the three buttons' move names; these are the ones
            // the test expects for the first riddle.
            Assert.Equal(new[] { "A News Scroll", "A Lamassu", "A Wizard's Beard" }, buttons.ConvertAll(x => x.moveData.displayedName));
            Assert.True(hero.info.currentHealth < health);
            Assert.Equal(999, sphinx.info.currentHealth);
            // The other nine answered right (the sponsored one has no wrong answer).
            foreach (int answer in new[] { 1, 2, 1, 1, 0, 0, 1, 2, 2 })
            {
                Act(answer);
            }
            Assert.Equal(new[] { "Primrose", "Deanna", "Trish" }, buttons.ConvertAll(x => x.moveData.displayedName));
            int right = Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Sphinx_CorrectAnswer").BaseDamage;
            // Each right answer costs the sphinx right + damageModifier. If right were 50 and the
            // modifier 2, for example, its health would be 999 - 9 × 52 = 531.
            Assert.Equal(999 - 9 * (right + hero.info.damageModifier), sphinx.info.currentHealth);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            Assert.True(sphinx.info.Dead);
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "9100").active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void FlirtingAsTheKrakenWishesFillsItsAffectionAndEndsTheFight()
        {
            // Both shipped moves already have animation prefabs, so BossBattle adds no effect to
            // them.
            BattleMoveData tickle = Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Spacemarine_AOE");
            BattleMoveData pinch = Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Spacemarine_HipShot");
            BattleManager manager = BossBattle("KrakenBattleSequencer", data =>
            {
                KrakenBattleUnit prefab = Voiced(Enemy<KrakenBattleUnit>("Kraken", 999, false));
                // The test expects affection to start from currentMana, 70 of 100. One tickle
                // (+15) then reaches 85, and the pinch adds the last 15 to reach 100.
                prefab.info.maxMana = 100;
                prefab.info.currentMana = 70;
                Spawn(data, prefab.gameObject);
            }, tickle, pinch);
            Player.Run(2);
            KrakenBattleUnit kraken = manager.GetComponentInChildren<KrakenBattleUnit>();

            // The kraken first wants tickling (+15); past 75 it wants a pinch.
            Act(0);
            Assert.True(Player.RunUntil(() => kraken.Affection == 85, 3000), kraken.Affection + string.Join("\n", Player.Errors));
            Act(1, kraken);
            Assert.True(Player.RunUntil(() => kraken.Affection == 100, 3000), kraken.Affection + string.Join("\n", Player.Errors));
            // Health stays at 999, so the fight ends on affection alone.
            Assert.Equal(999, kraken.info.currentHealth);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            Assert.True(kraken.info.Dead);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        /// <summary>Jack's battle: his third move raises three ankhs, each taking ankhHits of the hero's hits.</summary>
        private BattleManager JackWithThreeAnkhs(int ankhHits, int jackHits, int jackDamage, params BattleMoveData[] moves)
        {
            return BossBattle("JackalDoorBattleSequencer", data =>
            {
                // hit is the damage of one base-1 Strike. Each ankh has ankhHits such hits of
                // health, and Jack has jackHits.
                int hit = 1 + GameData.SorceressData.partyData[0].damageModifier;
                List<EncounterData.EnemySpawn> ankhs = new List<EncounterData.EnemySpawn>();
                // Three ankhs at local (1, 2.5), (3.5, 2.5) and (6, 2.5), each with a
                // BuggedTargetUI sprite child.
                for (int i = 0; i < 3; i++)
                {
                    AnkhBattleUnit ankh = Enemy<AnkhBattleUnit>("Ankh", ankhHits * hit, false, Move("Zap", 1));
                    GameObject red = new GameObject("BuggedTargetUI");
                    red.transform.SetParent(ankh.transform, false);
                    Set(ankh, "buggedTargetUI", red.AddComponent<SpriteRenderer>());
                    ankhs.Add(new EncounterData.EnemySpawn { prefab = ankh.gameObject, localPosition = new Vector2(1f + 2.5f * i, 2.5f) });
                }
                // The raise move does no damage. Its effect is an AnkhSpawnSpell parked at (100,
                // 100) that holds the three ankh spawns.
                BattleMoveData spawn = Move("AnkhSpawn", 0);
                GameObject spell = new GameObject("AnkhSpawnEffect");
                spell.transform.position = new Vector3(100f, 100f, 0f);
                spell.AddComponent<AnkhSpawnSpell>().moveHitTimer = 0.1f;
                Set(spell.GetComponent<AnkhSpawnSpell>(), "enemyAdds", ankhs);
                spawn.animationPrefab = spell;
                JackalDoorBattleUnit jack = Enemy<JackalDoorBattleUnit>("Jack", jackHits * hit, true, Move("Claw", jackDamage), Move("Swipe", jackDamage));
                // Added after Enemy ran, so Effect wasn't applied to this move and it keeps the
                // spell as its effect.
                jack.info.Moves.Add(spawn);
                Spawn(data, jack.gameObject);
            }, moves);
        }

        [Fact]
        public void JacksAnkhsFallTogetherWhenTheRealOneIsFoundThenJackFalls()
        {
            // The ankhs take one hit each and Jack takes four: three hits before the ankhs appear
            // and one after.
            BattleManager manager = JackWithThreeAnkhs(1, 4, 1, Move("Strike", 1));
            Player.Run(2);
            JackalDoorBattleUnit jackUnit = manager.GetComponentInChildren<JackalDoorBattleUnit>();

            // Jack raises his ankhs on his third turn.
            for (int turn = 1; turn <= 3; turn++)
            {
                Act(0, jackUnit);
            }
            Assert.True(Player.RunUntil(() => AnkhSpawnSpell.GetAnkhs().Count == 3, 3000), string.Join("\n", Player.Errors));
            List<AnkhBattleUnit> ankhUnits = AnkhSpawnSpell.GetAnkhs();
            // Exactly one ankh is expected to be unbugged. Hitting it should raise the hero's
            // health, fell all three ankhs and leave none, after which the fourth hit fells Jack.
            AnkhBattleUnit real = Assert.Single(ankhUnits, x => !x.Bugged);
            int health = hero.info.currentHealth;
            Act(0, real);
            Assert.True(Player.RunUntil(() => hero.info.currentHealth > health, 600), string.Join("\n", Player.Errors));
            Assert.All(ankhUnits, x => Assert.True(x.info.Dead));
            Assert.False(AnkhSpawnSpell.AnkhsExist());
            Act(0, jackUnit);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            Assert.True(jackUnit.info.Dead);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void StrikingEveryAnkhAtOnceHitsThePlayerOnlyOnceForTheBuggedOnes()
        {
            BattleMoveData storm = Move("Storm", 1);
            storm.type = MoveType.AOE;
            // Jack deals 0 damage and takes ten hits, so neither his attacks nor his fall change
            // the hero's health. Each ankh takes two hits, so one storm fells none.
            BattleManager manager = JackWithThreeAnkhs(2, 10, 0, Move("Strike", 1), storm);
            // One effect strikes all the enemies together.
            storm.animationPrefab.GetComponent<BattleMoveAnimation>().variablePosition = false;
            Player.Run(2);
            JackalDoorBattleUnit jackUnit = manager.GetComponentInChildren<JackalDoorBattleUnit>();
            for (int turn = 1; turn <= 3; turn++)
            {
                Act(0, jackUnit);
            }
            Assert.True(Player.RunUntil(() => AnkhSpawnSpell.GetAnkhs().Count == 3, 3000), string.Join("\n", Player.Errors));
            // Then the battle camera, whose screen glitch marks a wrong guess.
            Camera.main.gameObject.AddComponent<ScreenEffects>();
            Camera.main.gameObject.AddComponent<BattleCameraController>();

            // The storm strikes every ankh and fells none: the two bugged ones cost 50 health once.
            int health = hero.info.currentHealth;
            // The two bugged ankhs cost 50 together, once. A hero at 200, for example, ends at
            // 150, not 100.
            Act(1);
            Player.Run(120);
            Assert.Equal(health - 50, hero.info.currentHealth);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    }
}
