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
    public class SorceressBossTests : StandInTest
    {
        /// <summary>Puts an asset the test built where Resources.Load finds it, as the game's Resources folder holds it.</summary>
        private static void Asset(string path, Object asset)
        {
            System.Collections.IDictionary cache = (System.Collections.IDictionary)typeof(Resources).GetField("cache", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            cache[path] = new System.Collections.Generic.List<Object> { asset };
        }

        /// <summary>The overworld scene's camera, dialogue handler and loaded save.</summary>
        private static void Overworld(string scene)
        {
            Player.OpenScene(scene);
            SceneLoader.Initialize();
            SaveManager.saveFile = new SaveFile();
            SaveManager.Load();
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.SetActive(false);
            cam.AddComponent<Camera>();
            cam.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
            GameObject fade = new GameObject("Fade");
            fade.transform.SetParent(cam.transform, false);
            fade.AddComponent<SpriteRenderer>();
            Set(cam.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            OverworldCameraController controller = cam.AddComponent<OverworldCameraController>();
            Set(controller, "motionSmoothCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            GameObject uiCamera = new GameObject("UICamera");
            uiCamera.transform.SetParent(cam.transform, false);
            controller.UICamera = uiCamera.AddComponent<Camera>();
            foreach (string mist in new[] { "mist1", "mist2" })
            {
                MeshRenderer renderer = new GameObject(mist).AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material(Shader.Find("Mist"));
                Set(controller, mist, renderer);
            }
            cam.SetActive(true);
        }

        /// <summary>The player as the overworld scenes hold it: body, collider, mover, sprite and animated child.</summary>
        private static OverworldPlayerController Hero(Vector2 position, bool loadSavedPosition = false)
        {
            GameObject hero = new GameObject("Player");
            hero.SetActive(false);
            hero.transform.position = position;
            hero.AddComponent<Rigidbody2D>();
            hero.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            hero.AddComponent<SpriteRenderer>();
            GameObject body = new GameObject("Anim");
            body.transform.SetParent(hero.transform, false);
            OverworldCharacterAnim anim = body.AddComponent<OverworldCharacterAnim>();
            foreach (string side in new[] { "frontAnim", "backAnim", "sideAnim" })
            {
                GameObject view = new GameObject(side);
                view.transform.SetParent(body.transform, false);
                view.AddComponent<SpriteRenderer>();
                Set(anim, side, view.AddComponent<Animator>());
            }
            OverworldMovement movement = hero.AddComponent<OverworldMovement>();
            movement.moveSpeed = 4f;
            Set(movement, "anim", anim);
            OverworldPlayerController player = hero.AddComponent<OverworldPlayerController>();
            player.movementEnabled = true;
            player.loadSavedPosition = loadSavedPosition;
            hero.SetActive(true);
            return player;
        }

        /// <summary>The battle scene's manager with its rows and text box, built once the battle scene is in.</summary>
        private static BattleManager Battle(bool withChandrelle = false)
        {
            GameObject root = new GameObject("BattleManager");
            root.SetActive(false);
            if (withChandrelle)
            {
                GameObject chandrelle = new GameObject("Chandrelle");
                chandrelle.transform.SetParent(root.transform, false);
                chandrelle.AddComponent<BoxCollider2D>();
                chandrelle.AddComponent<RecursiveSortingOrder>();
                PlayerBattleUnit unit = chandrelle.AddComponent<PlayerBattleUnit>();
                Set(unit, "targetUI", new GameObject("TargetUI").AddComponent<SpriteRenderer>());
            }
            BattleManager manager = root.AddComponent<BattleManager>();
            foreach (string row in new[] { "playerPos", "enemyPos", "addsPos" })
            {
                GameObject place = new GameObject(row);
                place.transform.SetParent(root.transform, false);
                Set(manager, row, place.AddComponent<SecondaryPosition>());
            }
            Set(manager, "battleTextDisplayer", TextBox());
            BattleUI ui = new GameObject("BattleUI").AddComponent<BattleUI>();
            GameObject enemyPanel = new GameObject("EnemyUI");
            enemyPanel.AddComponent<SecondaryPosition>();
            ui.enemyUI = enemyPanel.AddComponent<UnitPanel>();
            ui.targetMask = new GameObject("TargetMask").AddComponent<Animator>();
            ui.playerUI = Panel();
            ui.levelUpPanel = LevelUp();
            Set(manager, "levelUpPrefab", new GameObject("LevelUpEffect"));
            Chat();
            root.SetActive(true);
            return manager;
        }

        /// <summary>The text box that tells of battle events and finds.</summary>
        private static BattleTextDisplayer TextBox()
        {
            GameObject box = new GameObject("BattleText");
            box.AddComponent<Animation>();
            box.AddComponent<TMPro.TextMeshPro>();
            BattleTextDisplayer text = box.AddComponent<BattleTextDisplayer>();
            Set(text, "anim", box.GetComponent<Animation>());
            Set(text, "text", box.AddComponent<SequentialText>());
            return text;
        }

        /// <summary>The stream-chat overlay the flashback's scenes hold.</summary>
        private static TwitchChatDisplayer Chat()
        {
            TwitchChatDisplayer chat = new GameObject("Chat").AddComponent<TwitchChatDisplayer>();
            Set(chat, "window", new GameObject("Window"));
            Set(chat, "glitchEffect", new GameObject("Glitch"));
            Set(chat, "textMesh", new GameObject("ChatText").AddComponent<TMPro.TextMeshPro>());
            Set(chat, "userNameColors", new System.Collections.Generic.List<Color> { Color.green });
            return chat;
        }


        private static UnitPanel Panel()
        {
            GameObject root = new GameObject("PlayerUI");
            root.SetActive(false);
            UnitPanel panel = root.AddComponent<UnitPanel>();
            foreach (string text in new[] { "healthText", "manaText", "nameText" })
            {
                Set(panel, text, new GameObject(text).AddComponent<TMPro.TextMeshPro>());
            }
            foreach (string bar in new[] { "healthBar", "manaBar" })
            {
                LayeredHealthBar layered = new GameObject(bar).AddComponent<LayeredHealthBar>();
                GameObject top = new GameObject("Top");
                top.AddComponent<SpriteRenderer>();
                Set(layered, "topLayer", top.transform);
                Set(panel, bar, layered);
            }
            Set(panel, "portraitParent", new GameObject("Portraits").transform);
            root.SetActive(true);
            return panel;
        }


        private static LevelUpPanel LevelUp()
        {
            GameObject root = new GameObject("LevelUpPanel");
            root.SetActive(false);
            root.AddComponent<SecondaryPosition>();
            LevelUpPanel panel = root.AddComponent<LevelUpPanel>();
            Set(panel, "anim", root.AddComponent<Animation>());
            Set(panel, "portraitParent", new GameObject("Portraits").transform);
            for (int i = 1; i <= 2; i++)
            {
                GameObject button = new GameObject("Button" + i);
                button.transform.SetParent(root.transform, false);
                button.transform.position = new Vector3(i == 1 ? -3f : 3f, 0f, 0f);
                button.AddComponent<SpriteRenderer>();
                button.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                new GameObject("Icons").transform.SetParent(button.transform, false);
                Set(panel, "button" + i, button.AddComponent<SendMessageUpInteractable>());
                Set(panel, "talent" + i + "Text", new GameObject("Text" + i).AddComponent<TMPro.TextMeshPro>());
            }
            root.SetActive(true);
            return panel;
        }

        /// <summary>A move whose effect (made once the battle scene is in, as prefabs outlive scenes) lands on its target after a short animation.</summary>
        private static BattleMoveData Move(string name, int damage)
        {
            BattleMoveData move = ScriptableObject.CreateInstance<BattleMoveData>();
            move.name = name;
            move.displayedName = name;
            move.type = MoveType.SingleTarget;
            move.targets = MoveTargets.Enemy;
            move.cannotCrit = true;
            move.BaseDamage = damage;
            return move;
        }


        private static void Effect(BattleMoveData move)
        {
            GameObject effect = new GameObject(move.name + "Effect");
            effect.transform.position = new Vector3(100f, 100f, 0f);
            effect.AddComponent<BattleMoveAnimation>().moveHitTimer = 0.1f;
            move.animationPrefab = effect;
        }

        /// <summary>An animated battle unit's pointer, body and target marker, as its prefab holds them.</summary>
        private static T Fighter<T>(GameObject unit) where T : BattleUnit
        {
            unit.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            if (unit.GetComponent<RecursiveSortingOrder>() == null)
            {
                unit.AddComponent<RecursiveSortingOrder>();
            }
            T fighter = unit.GetComponent<T>() ?? unit.AddComponent<T>();
            foreach (string part in new[] { "anim", "selectionPointer" })
            {
                GameObject child = new GameObject(part);
                child.transform.SetParent(unit.transform, false);
                Set(fighter, part, child.AddComponent<Animator>());
            }
            if (unit.transform.Find("TargetUI") == null)
            {
                GameObject target = new GameObject("TargetUI");
                target.transform.SetParent(unit.transform, false);
                Set(fighter, "targetUI", target.AddComponent<SpriteRenderer>());
            }
            GameObject face = new GameObject("Face");
            face.transform.SetParent(unit.transform, false);
            face.AddComponent<CharacterFace>().eyes = face.AddComponent<CharacterEyes>();
            return fighter;
        }


        private static void Click(Vector3 world)
        {
            Mouse.Position = Camera.main.WorldToScreenPoint(world);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
        }

        private PlayerBattleUnit hero;
        private readonly List<MoveInteractable> buttons = new List<MoveInteractable>();

        /// <summary>An enemy's prefab (kept away from the field) with its moves and, when it talks, its own voice.</summary>
        private static T Enemy<T>(string name, int health, bool speaks, params BattleMoveData[] moves) where T : EnemyBattleUnit
        {
            GameObject unit = new GameObject(name);
            unit.transform.position = new Vector3(100f, 0f, 0f);
            if (speaks)
            {
                unit.AddComponent<HumanDialogue>();
            }
            T enemy = Fighter<T>(unit);
            enemy.info = new UnitInfo { displayedName = name, maxHealth = health, hasFixedMoves = true };
            enemy.info.currentHealth = health;
            Set(enemy.info, "moves", new List<BattleMoveData>(moves));
            foreach (BattleMoveData move in moves)
            {
                Effect(move);
            }
            return enemy;
        }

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
            Hero(new Vector2(-12f, 7.5f), true);
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            chandrelle.hasFixedMoves = true;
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
            encounter.saveLoadID = 9100;

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            foreach (BattleMoveData move in moves)
            {
                Effect(move);
            }
            enemies(data);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            BattleManager manager = Battle(true);
            hero = manager.GetComponentInChildren<PlayerBattleUnit>(true);
            hero.transform.localPosition = new Vector3(-4f, 0f, 0f);
            Fighter<PlayerBattleUnit>(hero.gameObject);
            new GameObject("Sorceress").AddComponent<HumanDialogue>().transform.SetParent(hero.transform, false);
            BattleUI.instance.enemyUI = Panel();
            BattleUI.instance.enemyUI.gameObject.AddComponent<SecondaryPosition>();
            buttons.Clear();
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
            Assert.True(Player.RunUntil(() => !hero.doingTurn, 3000), string.Join("\n", Player.Errors));
        }

        private static bool BackInTheArea()
        {
            return Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_2", 6000);
        }

        [Fact]
        public void TheTutorialHelperFallsToOneSpellThenTheTutorialIsComplete()
        {
            BattleMoveData strike = Move("Strike", 10);
            BattleManager manager = BossBattle("TutorialBattleSequencer", data =>
            {
                int health = 10 + GameData.SorceressData.partyData[0].damageModifier;
                Spawn(data, Enemy<HelperBattleUnit>("Helper", health, true, Move("Poke", 1), Move("Mend", 0)).gameObject);
            }, strike);

            Player.Run(2);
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
            BattleMoveData right = Move("Sphinx_CorrectAnswer", 1);
            right.type = MoveType.AOE;
            BattleMoveData wrong = Move("Sphinx_IncorrectAnswer", 3);
            wrong.type = MoveType.User;
            BattleManager manager = BossBattle("SphinxBattleSequencer", data =>
            {
                Effect(right);
                Effect(wrong);
                Asset("Data/FlashbackSorceress/Moves/Sphinx_CorrectAnswer", right);
                Asset("Data/FlashbackSorceress/Moves/Sphinx_IncorrectAnswer", wrong);
                Spawn(data, Voiced(Enemy<EnemyBattleUnit>("Sphinx", 999, false)).gameObject);
            });
            Player.Run(2);
            EnemyBattleUnit sphinx = manager.GetComponentInChildren<EnemyBattleUnit>();
            int health = hero.info.currentHealth;

            // The first riddle answered wrong hurts Chandrelle; the answers are the riddle's own.
            Act(1);
            Assert.Equal(new[] { "A News Scroll", "A Lamassu", "A Wizard's Beard" }, buttons.ConvertAll(x => x.moveData.displayedName));
            Assert.True(hero.info.currentHealth < health);
            Assert.Equal(999, sphinx.info.currentHealth);
            // The other nine answered right (the sponsored one has no wrong answer).
            foreach (int answer in new[] { 1, 2, 1, 1, 0, 0, 1, 2, 2 })
            {
                Act(answer);
            }
            Assert.Equal(new[] { "Primrose", "Deanna", "Trish" }, buttons.ConvertAll(x => x.moveData.displayedName));
            Assert.Equal(999 - 9 * (1 + hero.info.damageModifier), sphinx.info.currentHealth);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            Assert.True(sphinx.info.Dead);
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "9100").active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void FlirtingAsTheKrakenWishesFillsItsAffectionAndEndsTheFight()
        {
            BattleMoveData tickle = Move("Spacemarine_AOE", 1);
            tickle.type = MoveType.AOE;
            BattleMoveData pinch = Move("Spacemarine_HipShot", 1);
            BattleManager manager = BossBattle("KrakenBattleSequencer", data =>
            {
                KrakenBattleUnit prefab = Voiced(Enemy<KrakenBattleUnit>("Kraken", 999, false));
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
            Assert.Equal(999, kraken.info.currentHealth);

            Assert.True(BackInTheArea(), string.Join("\n", Player.Errors));
            Assert.True(kraken.info.Dead);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void JacksAnkhsFallTogetherWhenTheRealOneIsFoundThenJackFalls()
        {
            BattleManager manager = BossBattle("JackalDoorBattleSequencer", data =>
            {
                int hit = 1 + GameData.SorceressData.partyData[0].damageModifier;
                List<EncounterData.EnemySpawn> ankhs = new List<EncounterData.EnemySpawn>();
                for (int i = 0; i < 3; i++)
                {
                    AnkhBattleUnit ankh = Enemy<AnkhBattleUnit>("Ankh", hit, false, Move("Zap", 1));
                    GameObject red = new GameObject("BuggedTargetUI");
                    red.transform.SetParent(ankh.transform, false);
                    Set(ankh, "buggedTargetUI", red.AddComponent<SpriteRenderer>());
                    ankhs.Add(new EncounterData.EnemySpawn { prefab = ankh.gameObject, localPosition = new Vector2(1f + 2.5f * i, 2.5f) });
                }
                BattleMoveData spawn = Move("AnkhSpawn", 0);
                GameObject spell = new GameObject("AnkhSpawnEffect");
                spell.transform.position = new Vector3(100f, 100f, 0f);
                spell.AddComponent<AnkhSpawnSpell>().moveHitTimer = 0.1f;
                Set(spell.GetComponent<AnkhSpawnSpell>(), "enemyAdds", ankhs);
                spawn.animationPrefab = spell;
                JackalDoorBattleUnit jack = Enemy<JackalDoorBattleUnit>("Jack", 4 * hit, true, Move("Claw", 1), Move("Swipe", 1));
                jack.info.Moves.Add(spawn);
                Spawn(data, jack.gameObject);
            }, Move("Strike", 1));
            Player.Run(2);
            JackalDoorBattleUnit jackUnit = manager.GetComponentInChildren<JackalDoorBattleUnit>();

            // Jack raises his ankhs on his third turn.
            for (int turn = 1; turn <= 3; turn++)
            {
                Act(0, jackUnit);
            }
            Assert.True(Player.RunUntil(() => AnkhSpawnSpell.GetAnkhs().Count == 3, 3000), string.Join("\n", Player.Errors));
            List<AnkhBattleUnit> ankhUnits = AnkhSpawnSpell.GetAnkhs();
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
    }
}
