/*
 * Drives two flashback scenes frame by frame through the test Player and checks what each one
 * leaves behind. In puzzle 2, the assistant's intro dialogue has to finish before the goomba
 * appears, and then a slotted move-right block carries Irving to the goal. In the RPG battle, a
 * fire-missile block dropped into the battle code slot becomes the mechanic's only move and wins
 * both encounters. Several helpers create their root object inactive, fill private fields through
 * Set and then activate it, so the components' Unity Awake and OnEnable run only once every
 * reference is in place. Each wait reports Player.Errors if it times out, and each test ends by
 * requiring that no error was logged.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackFPP;
using FlashbackSorceress;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The platformer puzzle 2 and the RPG battle programmed through code slots.</summary>
    public class FppBattleTests : FppTest
    {
        /// <summary>The code assistant: its window and Irving's animators, and Irving's voice.</summary>
        private static DialogueSpeaker Assistant()
        {
            GameObject root = new GameObject("CodeAssistant");
            root.SetActive(false);
            CodeAssistant assistant = root.AddComponent<CodeAssistant>();
            // Each name is used twice: as the child object's name and as the CodeAssistant field
            // that receives that child's Animator.
            foreach (string part in new[] { "anim", "irvingAnim" })
            {
                GameObject child = new GameObject(part);
                child.transform.SetParent(root.transform, false);
                Set(assistant, part, child.AddComponent<Animator>());
            }
            // The object is named "Irving", which matches the actor id that the intro dialogue's
            // condition requires in the first test.
            GameObject voice = new GameObject("Irving");
            voice.transform.SetParent(root.transform, false);
            // The HumanDialogue is returned as a DialogueSpeaker so that the test can read the
            // bubble it shows through Shown.
            DialogueSpeaker speaker = voice.AddComponent<HumanDialogue>();
            Set(assistant, "speaker", speaker);
            root.SetActive(true);
            return speaker;
        }

        /// <summary>
        /// Returns the plain text of the speaker's current bubble, or null while no bubble is
        /// shown.
        /// </summary>
        private static string Shown(DialogueSpeaker speaker)
        {
            // currentBubble is a non-public instance field, so it is read by reflection on the
            // DialogueSpeaker type.
            DialogueBubble bubble = (DialogueBubble)typeof(DialogueSpeaker).GetField("currentBubble", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(speaker);
            // Text between "<" and ">" is stripped, so a line such as "<b>Hi</b>" compares equal
            // to the plain "Hi".
            return bubble == null ? null : DialogueParser.GetUnformattedMessage(bubble.text.GetComponent<TMPro.TextMeshPro>().text, "<", ">");
        }

        [Fact]
        public void PuzzleTwosAssistantIntroBringsTheGoombaThenIrvingRunsToTheGoal()
        {
            Player.OpenScene("fpp_puzzle2");
            EventManager.Initialize(true);
            DialogueEvent intro = new DialogueEvent();
            intro.id = "FlashbackFPPAssistant1";
            intro.conditions.actorIds.Add("Irving");
            intro.mainLines.Add(new DialogueEvent.Line("Irving", "Hi, I'm your code assistant!"));
            EventManager.dialogueEvents.Add(intro);
            PuzzleScene puzzle = new GameObject("Puzzle").AddComponent<PuzzleScene>();
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            RecordingEntity recorder;
            CodeSlot slot;
            // CodeScene hands back the block, the slot and the recorder, and builds the game
            // screen with PlatformerLevel.
            CodeBlock block = CodeScene(out slot, out recorder, PlatformerLevel);
            // The block's single instruction moves the entity "irving" horizontally by 1, and the
            // slot runs it while MoveRight is held.
            block.fixedInstructions[0] = new CodeInstruction { entity = new CodeEntity { id = "irving" }, verb = Verb.MoveHorizontal, intPrimative = 1 };
            Set(slot, "mappedButton", MappedButton.MoveRight);
            Set(slot, "inputType", InputType.Hold);
            GoalEntity goal = GameObject.Find("Goal").GetComponent<GoalEntity>();
            DialogueSpeaker irvingVoice = Assistant();
            // The goomba starts hidden; the test expects the sequencer to show it only after the
            // dialogue sequence completes.
            GameObject goomba = Sprite("Goomba", GamePanel.instance.transform);
            goomba.transform.position = new Vector3(8f, 100f, 0f);
            goomba.SetActive(false);

            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            Puzzle2Sequencer sequencer = sequencerObject.AddComponent<Puzzle2Sequencer>();
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>
            {
                new CodePuzzleSequencer.Sequence { id = "CodeAssistant1", trigger = CodePuzzleSequencer.TriggerType.ExternallyTriggered, result = CodePuzzleSequencer.Result.DialogueSequence, dialogueId = "FlashbackFPPAssistant1" },
            };
            Set(sequencer, "goombaEntity", goomba);
            sequencerObject.SetActive(true);

            // First waits up to 900 frames for Irving's line to be on screen, then checks that the
            // goomba is still hidden while it shows.
            Assert.True(Player.RunUntil(() => Shown(irvingVoice) == "Hi, I'm your code assistant!", 900), string.Join("\n", Player.Errors));
            Assert.False(goomba.activeSelf);
            Assert.True(Player.RunUntil(() => sequencer.SequenceIsCompleted("CodeAssistant1"), 900), string.Join("\n", Player.Errors));
            Assert.True(Player.RunUntil(() => goomba.activeSelf, 300));
            // Once shown, the goomba has been moved under the sequencer's transform.
            Assert.Same(sequencer.transform, goomba.transform.parent);
            // Waits until both panels are active, then gives them another 60 frames before the
            // drag.
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && GamePanel.instance.gameObject.activeSelf, 900));
            Player.Run(60);

            // The drag has to land: the slot must report this exact block before any input is
            // sent.
            DragBlock(block, slot);
            Assert.Same(block, slot.Block);
            Mouse.Position = Pixel(0f, 2f);
            Buttons.Hold("MoveRight");
            // MoveRight stays held until the goal reports it was reached; completion of the whole
            // puzzle is awaited only after the button is released.
            Assert.True(Player.RunUntil(() => goal.Reached, 600), string.Join("\n", Player.Errors));
            Buttons.Release("MoveRight");
            Assert.True(Player.RunUntil(() => puzzle.Completed, 600));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        /// <summary>An enemy's prefab (kept away from the field) with one weak attack.</summary>
        private static EnemyBattleUnit Foe(string name, int health)
        {
            GameObject unit = new GameObject(name);
            unit.transform.position = new Vector3(100f, 0f, 0f);
            EnemyBattleUnit enemy = Fighter<EnemyBattleUnit>(unit);
            enemy.info = new UnitInfo { displayedName = name, maxHealth = health, hasFixedMoves = true };
            enemy.info.currentHealth = health;
            // The single fixed move, Poke, is written into the private moves list.
            BattleMoveData poke = Move("Poke", 1);
            Effect(poke);
            Set(enemy.info, "moves", new List<BattleMoveData> { poke });
            return enemy;
        }

        /// <summary>
        /// One enemy spawn that uses the foe's object as its prefab at local position (4, 3), with
        /// Twitch messages turned off.
        /// </summary>
        private static EncounterData Encounter(EnemyBattleUnit foe)
        {
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.showTwitchMessages = false;
            data.enemyUnits = new List<EncounterData.EnemySpawn> { new EncounterData.EnemySpawn { prefab = foe.gameObject, localPosition = new Vector2(4f, 3f) } };
            return data;
        }

        /// <summary>
        /// The battle on the game screen (upper half of the view): the manager with its sequencer and the mechanic,
        /// the battle UI whose player panel takes its one move button from the battle code slot.
        /// </summary>
        private static FPPPlayerUnit BattleScreen(BattleCodeSlot slot, out MoveInteractable button)
        {
            GameObject root = new GameObject("BattleManager");
            root.SetActive(false);
            foreach (string row in new[] { "playerPos", "enemyPos", "addsPos" })
            {
                GameObject place = new GameObject(row);
                place.transform.SetParent(root.transform, false);
            }
            GameObject body = new GameObject("Mechanic");
            // The mechanic sits under playerPos at local position (-4, 3).
            body.transform.SetParent(root.transform.Find("playerPos"), false);
            body.transform.localPosition = new Vector3(-4f, 3f, 0f);
            FPPPlayerUnit mechanic = Fighter<FPPPlayerUnit>(body);
            // 50 health and 100 mana. The move list is empty, so the only move the mechanic can
            // have is the one the code slot provides.
            mechanic.info = new UnitInfo { displayedName = "Mechanic", maxHealth = 50, maxMana = 100, hasFixedMoves = true };
            mechanic.info.currentHealth = 50;
            mechanic.info.currentMana = 100;
            Set(mechanic.info, "moves", new List<BattleMoveData>());
            // This child speaker is what the battle test finds with GetComponentInChildren and
            // passes to the sequencer as mechanicSpeaker.
            new GameObject("Mechanic").AddComponent<HumanDialogue>().transform.SetParent(body.transform, false);
            FPPBattleManager manager = root.AddComponent<FPPBattleManager>();
            foreach (string row in new[] { "playerPos", "enemyPos", "addsPos" })
            {
                Set(manager, row, root.transform.Find(row).gameObject.AddComponent<SecondaryPosition>());
            }
            Set(manager, "battleTextDisplayer", TextBox());
            Set(manager, "levelUpPrefab", new GameObject("LevelUpEffect"));
            root.AddComponent<FPPBattleSequencer>();

            BattleUI ui = new GameObject("BattleUI").AddComponent<BattleUI>();
            ui.enemyUI = Panel();
            ui.enemyUI.gameObject.AddComponent<SecondaryPosition>();
            ui.targetMask = new GameObject("TargetMask").AddComponent<Animator>();
            ui.levelUpPanel = LevelUp();
            GameObject panelObject = new GameObject("PlayerUI");
            panelObject.SetActive(false);
            FPPUnitPanel panel = panelObject.AddComponent<FPPUnitPanel>();
            foreach (string text in new[] { "healthText", "manaText", "nameText" })
            {
                Set(panel, text, new GameObject(text).AddComponent<TMPro.TextMeshPro>());
            }
            foreach (string bar in new[] { "healthBar", "manaBar" })
            {
                // Each layered bar is given a top layer transform that carries a SpriteRenderer.
                LayeredHealthBar layered = new GameObject(bar).AddComponent<LayeredHealthBar>();
                GameObject top = new GameObject("Top");
                top.AddComponent<SpriteRenderer>();
                Set(layered, "topLayer", top.transform);
                Set(panel, bar, layered);
            }
            Set(panel, "portraitParent", new GameObject("Portraits").transform);
            GameObject buttonObject = new GameObject("MoveButton");
            // The button's 2 by 1 collider is centred at (-4, 1); CastAt clicks that world
            // position.
            buttonObject.transform.position = new Vector3(-4f, 1f, 0f);
            buttonObject.AddComponent<SpriteRenderer>();
            buttonObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            buttonObject.AddComponent<LerpPosition>();
            // worldPositionStays is true, so the button keeps its world position of (-4, 1) under
            // the panel.
            buttonObject.transform.SetParent(panelObject.transform, true);
            button = buttonObject.AddComponent<MoveInteractable>();
            Set(button, "text", new GameObject("MoveText").AddComponent<TMPro.TextMeshPro>());
            // The single move button is paired with the single battle code slot.
            Set(panel, "moveButtons", new List<MoveInteractable> { button });
            Set(panel, "codeSlots", new List<BattleCodeSlot> { slot });
            ui.playerUI = panel;
            panelObject.SetActive(true);
            GameObject items = new GameObject("ItemPanel");
            // The item panel is placed at x = -100, away from the clicks on the button and the
            // enemy.
            items.transform.position = new Vector3(-100f, 0f, 0f);
            items.AddComponent<BoxCollider2D>();
            items.AddComponent<SecondaryPosition>();
            items.AddComponent<LerpPosition>();
            ui.itemPanel = items.AddComponent<ItemPanelInteractable>();
            Set(ui.itemPanel, "slots", new List<InventorySlotInteractable>());
            Set(ui.itemPanel, "descriptionPanel", new GameObject("ItemDescription"));
            Chat();
            root.SetActive(true);
            return mechanic;
        }

        /// <summary>Waits for the mechanic's turn with the slot's move on its button, clicks the button, then the enemy.</summary>
        private static void CastAt(FPPPlayerUnit mechanic, MoveInteractable button, BattleUnit target)
        {
            // The button counts as ready only when it is the mechanic's turn, the button holds a
            // move, its collider is enabled and it lies within 0.01 of the position its
            // LerpPosition targets.
            System.Func<bool> ready = () => mechanic.doingTurn && button.moveData != null && button.GetComponent<Collider2D>().enabled && Vector2.Distance(button.transform.localPosition, button.GetComponent<LerpPosition>().LocalPosition) < 0.01f;
            Assert.True(Player.RunUntil(ready, 3000), string.Join("\n", Player.Errors));
            // Readiness is checked again after 60 frames, so the click happens only if the button
            // is ready at that later point as well.
            Player.Run(60);
            Assert.True(Player.RunUntil(ready, 600), string.Join("\n", Player.Errors));
            // The button is clicked first and the target second, and the target must then die
            // within 3000 frames.
            Click(button.transform.position);
            Click(target.transform.position);
            Assert.True(Player.RunUntil(() => target.info.Dead, 3000), string.Join("\n", Player.Errors));
        }

        /// <summary>
        /// Builds a custom-coroutine sequence whose coroutine id equals its sequence id; by default
        /// the sequence is externally triggered.
        /// </summary>
        private static CodePuzzleSequencer.Sequence Step(string id, CodePuzzleSequencer.TriggerType trigger = CodePuzzleSequencer.TriggerType.ExternallyTriggered)
        {
            return new CodePuzzleSequencer.Sequence { id = id, trigger = trigger, result = CodePuzzleSequencer.Result.CustomCoroutine, coroutineId = id };
        }

        [Fact]
        public void AFireMissileBlockSlottedBecomesTheMechanicsMoveAndWinsBothEncounters()
        {
            Player.OpenScene("fpp_battle");
            // A fresh save file is set before the scene's sequencer starts.
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            EventManager.Initialize(true);
            PuzzleScene puzzle = new GameObject("Puzzle").AddComponent<PuzzleScene>();
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            RecordingEntity recorder;
            CodeSlot codeSlot;
            // The trailing true makes CodeScene return a BattleCodeSlot, which the next line casts
            // to.
            CodeBlock block = CodeScene(out codeSlot, out recorder, null, true);
            BattleCodeSlot slot = (BattleCodeSlot)codeSlot;
            // The instruction fires at the entity "Enemy" with the value 40.
            block.fixedInstructions[0] = new CodeInstruction { entity = new CodeEntity { id = "Enemy" }, verb = Verb.Fireball, intPrimative = 40 };
            // The block is deactivated before cloning, so both copies also start hidden until the
            // sequencer shows them.
            block.gameObject.SetActive(false);
            CodeBlock second = Object.Instantiate(block.gameObject, block.transform.parent).GetComponent<CodeBlock>();
            CodeBlock third = Object.Instantiate(block.gameObject, block.transform.parent).GetComponent<CodeBlock>();
            FPPBattleMoveReferences references = new GameObject("MoveReferences").AddComponent<FPPBattleMoveReferences>();
            // The missile move's animation prefab is what the references object offers as
            // fireMissileAnim.
            BattleMoveData missile = Move("FireMissile", 0);
            Effect(missile);
            references.fireMissileAnim = missile.animationPrefab;
            Set(slot, "moveReferences", references);
            // The slot is given an empty BattleMoveData for moveDataObject.
            Set(slot, "moveDataObject", ScriptableObject.CreateInstance<BattleMoveData>());
            MoveInteractable button;
            FPPPlayerUnit mechanic = BattleScreen(slot, out button);
            // Slime has 10 health and fights in the first encounter; Golem has 20 and fights in
            // the second.
            EnemyBattleUnit slime = Foe("Slime", 10), golem = Foe("Golem", 20);

            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            RPGPuzzleSequencer sequencer = sequencerObject.AddComponent<RPGPuzzleSequencer>();
            // Only StartBattle fires on its own, once the intro completes; every other step is
            // externally triggered.
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>
            {
                Step("StartBattle", CodePuzzleSequencer.TriggerType.OnIntroComplete), Step("FirstTurnDialogue"), Step("NeedManaDialogue"),
                Step("StartSecondEncounter"), Step("RevealFinalBlock"), Step("WinSecondEncounter"), Step("LoseEncounter"),
            };
            Set(sequencer, "mechanic", mechanic);
            Set(sequencer, "mechanicSpeaker", mechanic.GetComponentInChildren<HumanDialogue>());
            Set(sequencer, "block1", block);
            Set(sequencer, "block2", second);
            Set(sequencer, "block3", third);
            // Empty objects fill the four scenery fields.
            foreach (string scenery in new[] { "vallamirEdges", "clouds", "vallamirSky", "windParticles" })
            {
                Set(sequencer, scenery, new GameObject(scenery));
            }
            // The tentacle starts hidden; the final assert requires it to be shown after the win.
            GameObject tentacle = new GameObject("Tentacle");
            tentacle.SetActive(false);
            Set(sequencer, "endSceneTentacles", new List<GameObject> { tentacle });
            Set(sequencer, "winTentacles", new List<GameObject>());
            Set(sequencer, "encounter1", Encounter(slime));
            Set(sequencer, "encounter2", Encounter(golem));
            sequencerObject.SetActive(true);

            // The first turn's dialogue reveals the first block; the player drags it into the battle slot.
            Assert.True(Player.RunUntil(() => block.gameObject.activeInHierarchy && mechanic.doingTurn, 1800), string.Join("\n", Player.Errors));
            Player.Run(30);
            DragBlock(block, slot);
            Assert.Same(block, slot.Block);
            Mouse.Position = Pixel(0f, 2f);
            // Three frames after the drop, the button's move must read "Fire Missile".
            Player.Run(3);
            Assert.Equal("Fire Missile", button.moveData.displayedName);
            CastAt(mechanic, button, BattleManager.instance.EnemyUnits[0]);
            // The mechanic starts with 100 mana, so 90 after one cast means each cast spends 10.
            Assert.Equal(90, mechanic.info.currentMana);

            // The second encounter reveals the final block; the slotted missile wins it too.
            Assert.True(Player.RunUntil(() => sequencer.SequenceIsCompleted("RevealFinalBlock"), 3000), string.Join("\n", Player.Errors));
            // After RevealFinalBlock completes, the third block is active.
            Assert.True(third.gameObject.activeSelf);
            CastAt(mechanic, button, BattleManager.instance.EnemyUnits[0]);
            // Winning must complete the puzzle through WinSecondEncounter, while LoseEncounter
            // never completes.
            Assert.True(Player.RunUntil(() => puzzle.Completed, 3000), string.Join("\n", Player.Errors));
            Assert.True(sequencer.SequenceIsCompleted("WinSecondEncounter"));
            Assert.False(sequencer.SequenceIsCompleted("LoseEncounter"));
            Assert.True(tentacle.activeSelf);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    }
}
