/*
 * Plays four code-slot puzzles through the test Player and checks each outcome. A tarot reading
 * saves a newly read card, puzzle 3 walks Irving to the goal while move-right is held, the
 * overworld swaps the slot's door block for a gate block and then ends, and puzzle 1 ends the
 * level on a jump. Each test builds its sequencer inactive, fills its sequences and fields,
 * activates it and waits for the scene to be ready. It then drags a block into the slot, sends
 * input and waits on a completion or saved-data condition. Each test ends by requiring
 * Player.Errors to be empty.
 */
using System.Collections.Generic;
using FlashbackFPP;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class FppPuzzleTests : FppTest
    {
        /// <summary>
        /// The sequence id and the coroutine id are separate here; the overworld test passes null
        /// as the coroutine for SwitchMechanicVO.
        /// </summary>
        private static CodePuzzleSequencer.Sequence Coroutine(string id, CodePuzzleSequencer.TriggerType trigger, string coroutine)
        {
            return new CodePuzzleSequencer.Sequence { id = id, trigger = trigger, result = CodePuzzleSequencer.Result.CustomCoroutine, coroutineId = coroutine };
        }

        [Fact]
        public void ACollectedTarotCardSlottedIsReadAndTheFourthDistinctReadingIsSaved()
        {
            Player.OpenScene("fpp_tarot");
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            // Butler is collected but not yet read, while three other cards are already read, so
            // reading Butler should append a fourth entry.
            GameData.FPPData.collectedCards.Add(TarotCard.Butler);
            GameData.FPPData.readCards.AddRange(new[] { TarotCard.Catarina, TarotCard.FPP, TarotCard.Sado });
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            RecordingEntity entity;
            CodeSlot slot;
            CodeBlock card = CodeScene(out slot, out entity);
            // The card block is named "Tarot_Butler" and starts hidden.
            card.name = "Tarot_Butler";
            card.gameObject.SetActive(false);
            // The reading turns the game panel's pausing off, so its card blocks are the kind that move while it runs.
            card.canMoveWhilePaused = true;

            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            TarotCardPuzzleSequencer sequencer = sequencerObject.AddComponent<TarotCardPuzzleSequencer>();
            // Fires when a block is slotted into this slot, and may fire again on each later
            // slotting.
            CodePuzzleSequencer.Sequence placed = Coroutine("card", CodePuzzleSequencer.TriggerType.BlockSlotted, "OnCardPlaced");
            placed.slotSlotted = slot;
            placed.canRetrigger = true;
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence> { placed };
            Set(sequencer, "tarotSlot", slot);
            // Of the five card block entries, only the third one (index 2) is filled, with the
            // Butler block.
            Set(sequencer, "cardBlocks", new List<GameObject> { null, null, card.gameObject, null, null });
            sequencerObject.SetActive(true);
            // The card has to be visible and the code panel active before the drag.
            Assert.True(Player.RunUntil(() => card.gameObject.activeInHierarchy && CodePanel.instance.gameObject.activeSelf, 600));
            Player.Run(60);

            DragBlock(card, slot);
            Assert.Same(card, slot.Block);
            // Read cards go from 3 to 4 within 120 frames, and the new entry at index 3 is Butler.
            Assert.True(Player.RunUntil(() => GameData.FPPData.readCards.Count == 4, 120));
            Assert.Equal(TarotCard.Butler, GameData.FPPData.readCards[3]);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    
        [Fact]
        public void PuzzleThreesRunningBlockWalksIrvingToTheGoalAndCompletesThePuzzle()
        {
            Player.OpenScene("fpp_puzzle3");
            PuzzleScene puzzle = new GameObject("Puzzle").AddComponent<PuzzleScene>();
            RecordingEntity recorder;
            CodeSlot slot;
            CodeBlock block = CodeScene(out slot, out recorder, PlatformerLevel);
            // The goal is looked up by name in the loaded scene.
            GoalEntity goal = GameObject.Find("Goal").GetComponent<GoalEntity>();
            // Irving's transform is only used to print his position if the goal is never reached.
            Transform irving = GameObject.Find("Irving").transform;
            // Same setup as puzzle 2: the block moves "irving" horizontally by 1 while MoveRight
            // is held.
            block.fixedInstructions[0] = new CodeInstruction { entity = new CodeEntity { id = "irving" }, verb = Verb.MoveHorizontal, intPrimative = 1 };
            Set(slot, "mappedButton", MappedButton.MoveRight);
            Set(slot, "inputType", InputType.Hold);
            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            Puzzle3Sequencer sequencer = sequencerObject.AddComponent<Puzzle3Sequencer>();
            // An empty sequence list; this test needs only the goal to complete the puzzle.
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>();
            sequencerObject.SetActive(true);
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && GamePanel.instance.gameObject.activeSelf, 600));
            Player.Run(60);

            DragBlock(block, slot);
            Assert.Same(block, slot.Block);
            Mouse.Position = Pixel(0f, 2f);
            Buttons.Hold("MoveRight");
            bool reached = Player.RunUntil(() => goal.Reached, 600);
            Assert.True(reached, irving.position + " " + string.Join("\n", Player.Errors));
            Buttons.Release("MoveRight");

            Assert.True(Player.RunUntil(() => puzzle.Completed, 600));
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    
        /// <summary>The overworld screen: the door and gate, the slime, and the mechanic whose hidden first child walks and speaks.</summary>
        private static void Overworld(Transform screen)
        {
            // Door, gate and slime are sprites at y = 101, each tagged with a GameEntity whose id
            // is its name.
            foreach (string id in new[] { "door", "gate", "slime" })
            {
                GameObject thing = Sprite(id, screen);
                thing.transform.position = new Vector3(0f, 101f, 0f);
                thing.AddComponent<GameEntity>().id = id;
            }
            // The mechanic entity itself has no sprite; its hidden child MechanicNPC at (-3, 101)
            // carries the body.
            GameObject mechanic = new GameObject("Mechanic");
            mechanic.transform.SetParent(screen);
            mechanic.AddComponent<GameEntity>().id = "mechanic";
            GameObject npc = Sprite("MechanicNPC", mechanic.transform);
            npc.SetActive(false);
            npc.transform.position = new Vector3(-3f, 101f, 0f);
            // The NPC gets a Rigidbody2D, overworld movement at speed 4, an animation component
            // with front, back and side animators, and a DialogueSpeaker.
            npc.AddComponent<Rigidbody2D>();
            GameObject body = new GameObject("Anim");
            body.transform.SetParent(npc.transform, false);
            FlashbackSorceress.OverworldCharacterAnim anim = body.AddComponent<FlashbackSorceress.OverworldCharacterAnim>();
            foreach (string side in new[] { "frontAnim", "backAnim", "sideAnim" })
            {
                Set(anim, side, Sprite(side, body.transform).AddComponent<Animator>());
            }
            FlashbackSorceress.OverworldMovement movement = npc.AddComponent<FlashbackSorceress.OverworldMovement>();
            movement.moveSpeed = 4f;
            Set(movement, "anim", anim);
            npc.AddComponent<DialogueSpeaker>();
        }

        /// <summary>
        /// A custom-coroutine sequence that fires when Open is used on the given entity.
        /// </summary>
        private static CodePuzzleSequencer.Sequence OnOpen(string id, string entity, string coroutine)
        {
            CodePuzzleSequencer.Sequence seq = Coroutine(id, CodePuzzleSequencer.TriggerType.VerbUsed, coroutine);
            seq.verb = Verb.Open;
            seq.verbEntity = entity;
            return seq;
        }

        [Fact]
        public void OpeningTheDoorSwapsInTheGateBlockAndOpeningTheGateEndsTheOverworldPuzzle()
        {
            Player.OpenScene("fpp_overworld");
            PuzzleScene puzzle = new GameObject("Puzzle").AddComponent<PuzzleScene>();
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            RecordingEntity recorder;
            CodeSlot slot;
            // Overworld builds the game screen, so the entities looked up later exist.
            CodeBlock first = CodeScene(out slot, out recorder, Overworld);
            first.fixedInstructions[0] = new CodeInstruction { entity = new CodeEntity { id = "door" }, verb = Verb.Open };
            // The second block is cloned from the first, and its instructions are then replaced
            // with a single instruction that opens the gate.
            CodeBlock second = Object.Instantiate(first.gameObject, first.transform.parent).GetComponent<CodeBlock>();
            second.fixedInstructions = new List<CodeInstruction> { new CodeInstruction { entity = new CodeEntity { id = "gate" }, verb = Verb.Open } };
            GameObject sw = new GameObject("Switch");
            sw.SetActive(false);
            NodeSwitch nodeSwitch = sw.AddComponent<NodeSwitch>();
            // Two fresh sprites; Assert.Same later checks by identity that the door and the gate
            // were given these exact objects.
            Sprite openDoor = new Sprite(), openGate = new Sprite();

            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            OverworldPuzzleSequencer sequencer = sequencerObject.AddComponent<OverworldPuzzleSequencer>();
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>
            {
                Coroutine("first", CodePuzzleSequencer.TriggerType.OnIntroComplete, "ActivateFirstBlock"),
                OnOpen("door", "door", "DoorOpen"),
                OnOpen("gate", "gate", "GateOpen"),
                Coroutine("SwitchMechanicVO", CodePuzzleSequencer.TriggerType.ExternallyTriggered, null),
            };
            Set(sequencer, "firstBlock", first);
            Set(sequencer, "secondBlock", second);
            Set(sequencer, "slot", slot);
            // The entities are fetched from GamePanel by the ids that Overworld assigned.
            Set(sequencer, "mechanic", GamePanel.instance.GetEntity("mechanic"));
            Set(sequencer, "slime", GamePanel.instance.GetEntity("slime"));
            Set(sequencer, "door", GamePanel.instance.GetEntity("door").GetComponent<SpriteRenderer>());
            Set(sequencer, "openDoorSprite", openDoor);
            Set(sequencer, "gate", GamePanel.instance.GetEntity("gate").GetComponent<SpriteRenderer>());
            Set(sequencer, "openGateSprite", openGate);
            Set(sequencer, "firstNodeSwitch", nodeSwitch);
            sequencerObject.SetActive(true);
            // Waits for ActivateFirstBlock to finish, then ten more frames before the drag.
            Assert.True(Player.RunUntil(() => sequencer.SequenceIsCompleted("first"), 900));
            Player.Run(10);

            DragBlock(first, slot);
            Assert.Same(first, slot.Block);
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);
            // Confirm runs the door block. The door sequence must then put the second block into
            // the slot, show the open door sprite and hide the first block.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => slot.Block == second, 900), string.Join("\n", Player.Errors));
            Assert.Same(openDoor, GamePanel.instance.GetEntity("door").GetComponent<SpriteRenderer>().sprite);
            Assert.False(first.gameObject.activeSelf);

            Player.Run(30);
            // After 30 frames, a second Confirm runs the gate block, which must complete the
            // puzzle and show the open gate sprite.
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => puzzle.Completed, 1200), string.Join("\n", Player.Errors));
            Assert.Same(openGate, GamePanel.instance.GetEntity("gate").GetComponent<SpriteRenderer>().sprite);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }

        [Fact]
        public void AnEndLevelSequenceTriggeredByTheSlottedBlocksJumpCompletesThePuzzle()
        {
            Player.OpenScene("fpp_puzzle1");
            PuzzleScene puzzle = new GameObject("Puzzle").AddComponent<PuzzleScene>();
            RecordingEntity recorder;
            CodeSlot slot;
            // The block CodeScene returns is used as it is, with no instruction changed.
            CodeBlock block = CodeScene(out slot, out recorder);
            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            CodePuzzleSequencer sequencer = sequencerObject.AddComponent<CodePuzzleSequencer>();
            // A single sequence ends the level when Jump is used on any entity, because no
            // verbEntity is set.
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence>
            {
                new CodePuzzleSequencer.Sequence { id = "end", trigger = CodePuzzleSequencer.TriggerType.VerbUsed, verb = Verb.Jump, result = CodePuzzleSequencer.Result.EndLevel },
            };
            sequencerObject.SetActive(true);
            Assert.True(Player.RunUntil(() => CodePanel.instance.gameObject.activeSelf && GamePanel.instance.gameObject.activeSelf, 600));
            Player.Run(60);

            DragBlock(block, slot);
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => puzzle.Completed, 600), string.Join("\n", Player.Errors));
            // The recorder must hold exactly one verb, Jump, so the single Confirm press ran the
            // block once.
            Assert.Equal(new[] { Verb.Jump }, recorder.verbs);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    }
}
