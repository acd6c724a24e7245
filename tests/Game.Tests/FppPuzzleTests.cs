using System.Collections.Generic;
using FlashbackFPP;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class FppPuzzleTests : StandInTest
    {
        /// <summary>A game-screen entity that keeps the verbs it is sent.</summary>
        private class RecordingEntity : GameEntity
        {
            public readonly System.Collections.Generic.List<Verb> verbs = new System.Collections.Generic.List<Verb>();

            public override void ProcessInstruction(CodeInstruction instruction)
            {
                verbs.Add(instruction.verb);
            }
        }

        private static GameObject Sprite(string name, Transform parent)
        {
            GameObject sprite = new GameObject(name);
            sprite.transform.SetParent(parent, false);
            sprite.AddComponent<SpriteRenderer>();
            return sprite;
        }

        /// <summary>
        /// A programming puzzle scene: the code camera with the Cursor, the game screen above y 0 with a
        /// "player" entity, and below it the code panel with a fixed "Jump" block at (-3,-3) and a
        /// Confirm slot "Button A" at (3,-3); the sequencer is added by the caller, last.
        /// </summary>
        private static CodeBlock CodeScene(out CodeSlot slot, out RecordingEntity entity, System.Action<Transform> fillScreen = null)
        {
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            GameObject fade = Sprite("Fade", camera.transform);
            Set(camera.gameObject.AddComponent<ScreenEffects>(), "fadeScreen", fade.AddComponent<LinearLerpAlpha>());
            camera.gameObject.AddComponent<FPPCodeCameraController>();
            AddCursor();

            GameObject gameCamera = new GameObject("GameCamera");
            gameCamera.SetActive(false);
            gameCamera.transform.position = new Vector3(0f, 100f, -10f);
            gameCamera.AddComponent<Camera>();
            Animation background = new GameObject("Background").AddComponent<Animation>();
            Sprite("mask", background.transform);
            Set(gameCamera.AddComponent<FPPGameCameraController>(), "backgroundAnim", background);
            gameCamera.SetActive(true);

            GameObject screen = new GameObject("GamePanel");
            screen.SetActive(false);
            GamePanel gamePanel = screen.AddComponent<GamePanel>();
            Set(gamePanel, "panelEdgeMarker", new GameObject("Edge").transform);
            Set(gamePanel, "screenFlash", Sprite("Flash", screen.transform).AddComponent<LerpAlpha>());
            Set(gamePanel, "loadingUI", new GameObject("Loading"));
            Set(gamePanel, "pauseUI", new GameObject("PauseUI").AddComponent<Animator>());
            entity = new GameObject("Player").AddComponent<RecordingEntity>();
            entity.id = "player";
            entity.transform.SetParent(screen.transform);
            entity.transform.position = new Vector3(0f, 100f, 0f);
            fillScreen?.Invoke(screen.transform);
            screen.SetActive(true);

            new GameObject("NodesPanel").AddComponent<NodesPanel>();
            new GameObject("InputListener").AddComponent<InputListener>();
            GameObject console = new GameObject("Console");
            console.AddComponent<AutoScrollText>();
            new GameObject("ConsoleText").AddComponent<TMPro.TextMeshPro>().transform.SetParent(console.transform);
            console.AddComponent<CodeConsole>();

            GameObject panel = new GameObject("CodePanel");
            panel.SetActive(false);
            panel.transform.position = new Vector3(0f, -3f, 0f);
            Set(panel.AddComponent<CodePanel>(), "codeblockTransition", new GameObject("Transition"));
            GameObject blockObject = new GameObject("Jump");
            blockObject.transform.SetParent(panel.transform);
            blockObject.transform.position = new Vector3(-3f, -3f, 0f);
            blockObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            Sprite("EditIcon", blockObject.transform);
            Sprite("Border", blockObject.transform);
            CodeBlock block = blockObject.AddComponent<CodeBlock>();
            Set(block, "icons", new System.Collections.Generic.List<CodeBlock.ConditionalIcon>());
            Set(block, "disconnectedIcon", Sprite("Disconnected", blockObject.transform).GetComponent<SpriteRenderer>());
            Set(block, "defaultIcon", Sprite("Icon", blockObject.transform).GetComponent<SpriteRenderer>());
            block.useFixedInstructions = true;
            block.fixedInstructions.Add(new CodeInstruction { entity = new CodeEntity { id = "player" }, verb = Verb.Jump });
            GameObject slotObject = new GameObject("Button A");
            slotObject.transform.SetParent(panel.transform);
            slotObject.transform.position = new Vector3(3f, -3f, 0f);
            slotObject.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
            Sprite("Border", slotObject.transform);
            slot = slotObject.AddComponent<CodeSlot>();
            Set(slot, "mappedButton", MappedButton.Confirm);
            Set(slot, "inputType", InputType.Down);
            Set(panel.AddComponent<CodeBlocksManager>(), "slotModes", new System.Collections.Generic.List<GameObject>());
            panel.SetActive(true);
            return block;
        }

        /// <summary>Screen pixel of a world point seen by the code camera (size 5 at the origin).</summary>
        private static Vector3 Pixel(float x, float y)
        {
            return new Vector3(960f + x * 108f, 540f + y * 108f, 0f);
        }

        /// <summary>Presses on the block, drags it with the mouse in small steps onto the slot and lets go.</summary>
        private static void DragBlock(CodeBlock block, CodeSlot slot)
        {
            Vector3 from = block.transform.position;
            Vector3 to = slot.transform.position;
            Mouse.Position = Pixel(from.x, from.y);
            Player.Run(2);
            Buttons.Hold("Confirm");
            Player.Run(1);
            for (int step = 1; step <= 30; step++)
            {
                Vector3 at = Vector3.Lerp(from, to, step / 30f);
                Mouse.Position = Pixel(at.x, at.y);
                Player.Run(1);
            }
            Buttons.Release("Confirm");
            Player.Run(2);
        }

        private static CodePuzzleSequencer.Sequence Coroutine(string id, CodePuzzleSequencer.TriggerType trigger, string coroutine)
        {
            return new CodePuzzleSequencer.Sequence { id = id, trigger = trigger, result = CodePuzzleSequencer.Result.CustomCoroutine, coroutineId = coroutine };
        }

        [Fact]
        public void ACollectedTarotCardSlottedIsReadAndTheFourthDistinctReadingIsSaved()
        {
            Player.OpenScene("fpp_tarot");
            SaveLoad.SaveManager.saveFile = new SaveLoad.SaveFile();
            GameData.FPPData.collectedCards.Add(TarotCard.Butler);
            GameData.FPPData.readCards.AddRange(new[] { TarotCard.Catarina, TarotCard.FPP, TarotCard.Sado });
            new GameObject("DialogueHandler").AddComponent<DialogueHandler>();
            new GameObject("VoiceLog").AddComponent<VoiceLogManager>();
            RecordingEntity entity;
            CodeSlot slot;
            CodeBlock card = CodeScene(out slot, out entity);
            card.name = "Tarot_Butler";
            card.gameObject.SetActive(false);
            // The reading turns the game panel's pausing off, so its card blocks are the kind that move while it runs.
            card.canMoveWhilePaused = true;

            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            TarotCardPuzzleSequencer sequencer = sequencerObject.AddComponent<TarotCardPuzzleSequencer>();
            CodePuzzleSequencer.Sequence placed = Coroutine("card", CodePuzzleSequencer.TriggerType.BlockSlotted, "OnCardPlaced");
            placed.slotSlotted = slot;
            placed.canRetrigger = true;
            sequencer.sequences = new List<CodePuzzleSequencer.Sequence> { placed };
            Set(sequencer, "tarotSlot", slot);
            Set(sequencer, "cardBlocks", new List<GameObject> { null, null, card.gameObject, null, null });
            sequencerObject.SetActive(true);
            Assert.True(Player.RunUntil(() => card.gameObject.activeInHierarchy && CodePanel.instance.gameObject.activeSelf, 600));
            Player.Run(60);

            DragBlock(card, slot);
            Assert.Same(card, slot.Block);
            Assert.True(Player.RunUntil(() => GameData.FPPData.readCards.Count == 4, 120));
            Assert.Equal(TarotCard.Butler, GameData.FPPData.readCards[3]);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    
        /// <summary>The platformer character "irving" on a floor of the game screen, driven from code, and the goal flag at x 3.</summary>
        private static void PlatformerLevel(Transform screen)
        {
            GameObject floor = new GameObject("Floor");
            floor.transform.SetParent(screen);
            floor.transform.position = new Vector3(0f, 98.5f, 0f);
            floor.AddComponent<BoxCollider2D>().size = new Vector2(30f, 1f);
            GameObject body = new GameObject("Irving");
            body.SetActive(false);
            body.transform.SetParent(screen);
            body.transform.position = new Vector3(-2f, 100f, 0f);
            body.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            body.AddComponent<Prime31.CharacterController2D>().platformMask = ~0;
            body.AddComponent<Animator>();
            FlashbackPlatformer.PlatformerController controller = body.AddComponent<FlashbackPlatformer.PlatformerController>();
            Set(controller, "inputControlled", false);
            PlatformerEntity entity = body.AddComponent<PlatformerEntity>();
            entity.id = "irving";
            Set(entity, "isMainCharacter", true);
            Set(entity, "controller", controller);
            body.SetActive(true);
            GameObject goal = new GameObject("Goal");
            goal.transform.SetParent(screen);
            goal.transform.position = new Vector3(3f, 100f, 0f);
            BoxCollider2D flag = goal.AddComponent<BoxCollider2D>();
            flag.size = new Vector2(1f, 3f);
            flag.isTrigger = true;
            goal.AddComponent<GoalEntity>().id = "goal";
        }

        [Fact]
        public void PuzzleThreesRunningBlockWalksIrvingToTheGoalAndCompletesThePuzzle()
        {
            Player.OpenScene("fpp_puzzle3");
            PuzzleScene puzzle = new GameObject("Puzzle").AddComponent<PuzzleScene>();
            RecordingEntity recorder;
            CodeSlot slot;
            CodeBlock block = CodeScene(out slot, out recorder, PlatformerLevel);
            GoalEntity goal = GameObject.Find("Goal").GetComponent<GoalEntity>();
            Transform irving = GameObject.Find("Irving").transform;
            block.fixedInstructions[0] = new CodeInstruction { entity = new CodeEntity { id = "irving" }, verb = Verb.MoveHorizontal, intPrimative = 1 };
            Set(slot, "mappedButton", MappedButton.MoveRight);
            Set(slot, "inputType", InputType.Hold);
            GameObject sequencerObject = new GameObject("Sequencer");
            sequencerObject.SetActive(false);
            Puzzle3Sequencer sequencer = sequencerObject.AddComponent<Puzzle3Sequencer>();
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
            foreach (string id in new[] { "door", "gate", "slime" })
            {
                GameObject thing = Sprite(id, screen);
                thing.transform.position = new Vector3(0f, 101f, 0f);
                thing.AddComponent<GameEntity>().id = id;
            }
            GameObject mechanic = new GameObject("Mechanic");
            mechanic.transform.SetParent(screen);
            mechanic.AddComponent<GameEntity>().id = "mechanic";
            GameObject npc = Sprite("MechanicNPC", mechanic.transform);
            npc.SetActive(false);
            npc.transform.position = new Vector3(-3f, 101f, 0f);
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
            CodeBlock first = CodeScene(out slot, out recorder, Overworld);
            first.fixedInstructions[0] = new CodeInstruction { entity = new CodeEntity { id = "door" }, verb = Verb.Open };
            CodeBlock second = Object.Instantiate(first.gameObject, first.transform.parent).GetComponent<CodeBlock>();
            second.fixedInstructions = new List<CodeInstruction> { new CodeInstruction { entity = new CodeEntity { id = "gate" }, verb = Verb.Open } };
            GameObject sw = new GameObject("Switch");
            sw.SetActive(false);
            NodeSwitch nodeSwitch = sw.AddComponent<NodeSwitch>();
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
            Set(sequencer, "mechanic", GamePanel.instance.GetEntity("mechanic"));
            Set(sequencer, "slime", GamePanel.instance.GetEntity("slime"));
            Set(sequencer, "door", GamePanel.instance.GetEntity("door").GetComponent<SpriteRenderer>());
            Set(sequencer, "openDoorSprite", openDoor);
            Set(sequencer, "gate", GamePanel.instance.GetEntity("gate").GetComponent<SpriteRenderer>());
            Set(sequencer, "openGateSprite", openGate);
            Set(sequencer, "firstNodeSwitch", nodeSwitch);
            sequencerObject.SetActive(true);
            Assert.True(Player.RunUntil(() => sequencer.SequenceIsCompleted("first"), 900));
            Player.Run(10);

            DragBlock(first, slot);
            Assert.Same(first, slot.Block);
            Mouse.Position = Pixel(0f, 2f);
            Player.Run(3);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => slot.Block == second, 900), string.Join("\n", Player.Errors));
            Assert.Same(openDoor, GamePanel.instance.GetEntity("door").GetComponent<SpriteRenderer>().sprite);
            Assert.False(first.gameObject.activeSelf);

            Player.Run(30);
            Buttons.Press("Confirm");
            Assert.True(Player.RunUntil(() => puzzle.Completed, 1200), string.Join("\n", Player.Errors));
            Assert.Same(openGate, GamePanel.instance.GetEntity("gate").GetComponent<SpriteRenderer>().sprite);
            Assert.True(Player.Errors.Count == 0, string.Join("\n", Player.Errors));
        }
    }
}
