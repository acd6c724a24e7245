/*
 * Tests the sorceress flashback's fishing spot, rune-roller door, orbs and altar, the stream
 * chat's hints, and the orbs-placed event, each against a scene its test builds by hand. The
 * private helpers each make one object the way its prefab would, wiring private fields through
 * Set. Objects are mostly created inactive, wired, then activated, so Unity runs their start-up
 * code only once every reference is in place. Each test loads a scene with Overworld, then drives
 * play with Player.Run, Player.RunUntil, Click and Buttons.Press. Each test ends by requiring
 * Player.Errors to be empty.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSorceress;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The sorceress flashback's side jobs: fishing, the rune-roller door, the orbs and the stream chat.</summary>
    public class SorceressPuzzleTests : SorceressTest
    {
        /// <summary>The text box that tells of finds, and the item panel that follows the bag.</summary>
        private static BattleTextDisplayer TextBoxAndItems()
        {
            // The Animation and TextMeshPro are added first, so the displayer's "anim" field and
            // the SequentialText can be pointed at components that already exist.
            GameObject box = new GameObject("BattleText");
            box.AddComponent<Animation>();
            box.AddComponent<TMPro.TextMeshPro>();
            BattleTextDisplayer text = box.AddComponent<BattleTextDisplayer>();
            Set(text, "anim", box.GetComponent<Animation>());
            Set(text, "text", box.AddComponent<SequentialText>());
            // The item panel starts inactive and is switched on only after both unit panels and
            // the gold text are set, so its start-up code never sees them unset.
            GameObject items = new GameObject("ItemPanel");
            items.SetActive(false);
            ItemUseManager itemUse = items.AddComponent<ItemUseManager>();
            Set(itemUse, "overworldUnitPanel", Panel());
            Set(itemUse, "overworldLazarusPanel", Panel());
            Set(items.AddComponent<ItemPanelInteractable>(), "goldText", new GameObject("Gold").AddComponent<TMPro.TextMeshPro>());
            items.SetActive(true);
            // Callers ignore the return value; what matters is that both objects now exist in the
            // scene.
            return text;
        }

        /// <summary>
        /// Gives sprite fields a 1 by 1 rect with no texture and a zero pivot; no assertion in this
        /// file reads a sprite's pixels.
        /// </summary>
        private static Sprite Blank()
        {
            return Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        }

        [Fact]
        public void ConfirmWhileTheHookIsBittenCatchesAFishButTooEarlyCatchesNothing()
        {
            Overworld("flashback_sorceress_2");
            TextBoxAndItems();
            // The rod's side-quest state is set before the spot activates, so the spot sees it on
            // its first trigger.
            GameData.GetSideQuestState("FishingRod").intVal = 1;
            // The locket is already found, so every find is this fish, gold or an ambush.
            GameData.GetSideQuestState("Locket").intVal = 2;
            // The carp is registered under this path with Asset, and the same instance fills the
            // bottle, good and bad lists, so whichever catch happens can be checked with
            // Assert.Same.
            ItemData fish = ScriptableObject.CreateInstance<ItemData>();
            fish.name = "Carp";
            Asset("Data/FlashbackSorceress/Items/Carp", fish);
            // The hero stands exactly where the spot's trigger will be, so activating the spot
            // overlaps the hero at once.
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f));
            Animator rod = player.transform.Find("Anim/fishingRod").GetComponent<Animator>();
            GameObject spot = new GameObject("FishingSpot");
            spot.SetActive(false);
            spot.transform.position = new Vector3(-12f, 7.5f, 0f);
            spot.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldFishingVolume volume = spot.AddComponent<OverworldFishingVolume>();
            Set(volume, "messageInBottle", fish);
            Set(volume, "goodFish", new List<ItemData> { fish });
            Set(volume, "badFish", new List<ItemData> { fish });
            spot.SetActive(true);
            // These are baselines: a catch must add exactly one item and leave gold unchanged.
            int gold = GameData.SorceressData.gold;
            int items = GameData.SorceressData.Inventory.Count;

            // Too early: the line comes back empty.
            Assert.True(Player.RunUntil(() => !player.movementEnabled, 60), string.Join("\n", Player.Errors));
            // Confirm comes only 10 steps into the cast, before any bite, so the line must come
            // back with the inventory count unchanged.
            Player.Run(10);
            Buttons.Press("Confirm");
            Player.Run(3);
            Assert.True(player.movementEnabled);
            Assert.Equal(items, GameData.SorceressData.Inventory.Count);

            // Cast again and wait for a bite.
            spot.SetActive(false);
            Player.Run(2);
            spot.SetActive(true);
            Assert.True(Player.RunUntil(() => !player.movementEnabled, 60), string.Join("\n", Player.Errors));
            // A bite is read from the rod Animator's "bitten" bool, with up to 600 steps allowed
            // for it.
            Assert.True(Player.RunUntil(() => rod.GetBool("bitten"), 600), string.Join("\n", Player.Errors));
            Buttons.Press("Confirm");
            Player.Run(10);

            Assert.True(player.movementEnabled);
            // The catch is appended, so it sits at the old count: with 3 items before, the carp is
            // at index 3 and the count is 4.
            Assert.Equal(items + 1, GameData.SorceressData.Inventory.Count);
            Assert.Same(fish, GameData.SorceressData.Inventory[items]);
            Assert.Equal(gold, GameData.SorceressData.gold);
            // The battle text box must still be showing the find after 10 steps.
            Assert.True(BattleTextDisplayer.instance.displaying);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        /// <summary>A rune roller as its prefab holds it: seven runes, its clickable box and its spin animation.</summary>
        private static PuzzleRollerInteractable Roller(float x)
        {
            // The roller stays inactive until its sprites and renderers are set; its 1 by 1 box
            // centred on (x, 9) is what a Click at its position hits.
            GameObject root = new GameObject("Roller");
            root.SetActive(false);
            root.transform.position = new Vector3(x, 9f, 0f);
            root.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            AnimationClip spin = new AnimationClip();
            spin.name = "puzzledoor_roller_spin";
            // The spin clip becomes the Animation's default clip, so a click can start it; Roll
            // asserts that it is playing.
            root.AddComponent<Animation>().clip = spin;
            PuzzleRollerInteractable roller = root.AddComponent<PuzzleRollerInteractable>();
            List<Sprite> runes = new List<Sprite>();
            // Seven runes, with one list shared by iconSprites and backSprites.
            for (int i = 0; i < 7; i++)
            {
                runes.Add(Blank());
            }
            Set(roller, "iconSprites", runes);
            Set(roller, "backSprites", runes);
            Set(roller, "icon", root.AddComponent<SpriteRenderer>());
            Set(roller, "back", new GameObject("Back").AddComponent<SpriteRenderer>());
            root.SetActive(true);
            return roller;
        }

        /// <summary>The door the rollers open, saved by its id, and its puzzle watching the rollers.</summary>
        private static GameObject Door(List<PuzzleRollerInteractable> rollers, List<int> answer, OverworldCameraVolume volume)
        {
            // The door is saved under id 8181; tests look up its saved state by the string "8181".
            GameObject doorObject = new GameObject("PuzzleDoor");
            OverworldSavedObject door = doorObject.AddComponent<OverworldSavedObject>();
            door.saveLoadID = 8181;
            OverworldPuzzleDoor puzzle = new GameObject("Puzzle").AddComponent<OverworldPuzzleDoor>();
            Set(puzzle, "door", door);
            Set(puzzle, "rollers", rollers);
            Set(puzzle, "correctConfig", answer);
            // The camera volume may be null, as in the first door test.
            Set(puzzle, "doorCameraVolume", volume);
            return doorObject;
        }

        private static void Roll(PuzzleRollerInteractable roller)
        {
            // Clicking must start the spin. The new clip has no events, so the OnRollerSwitch call
            // its event would make is sent by hand, then 30 steps let the roller settle.
            Click(roller.transform.position);
            Assert.True(roller.GetComponent<Animation>().isPlaying);
            roller.SendMessage("OnRollerSwitch");
            Player.Run(30);
        }

        [Fact]
        public void RollingTheRunesToTheAnswerOpensTheDoorForGood()
        {
            Overworld("flashback_sorceress_3_pyramid");
            Hero(new Vector2(-12f, 7.5f));
            AddCursor();
            PuzzleRollerInteractable first = Roller(-14f);
            PuzzleRollerInteractable second = Roller(-10f);
            // The answer is first roller on 1 and second on 2.
            GameObject doorObject = Door(new List<PuzzleRollerInteractable> { first, second }, new List<int> { 1, 2 }, null);
            Player.Run(30);

            // Each click spins a roller; its animation's event moves it on by one rune.
            foreach (PuzzleRollerInteractable roller in new[] { first, second, second })
            {
                Roll(roller);
            }

            Assert.Equal(1, first.rollerPosition);
            Assert.Equal(2, second.rollerPosition);
            // Solving sets the puzzle flag straight away and disables the rollers.
            Assert.True(GameData.SorceressData.HasFlag("PuzzleDoorCompleted"));
            Assert.False(first.enabled);
            // The door object may take up to 600 steps to go inactive; its saved state must then
            // read inactive as well.
            Assert.True(Player.RunUntil(() => !doorObject.activeSelf, 600), string.Join("\n", Player.Errors));
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "8181").active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        /// <summary>
        /// All three orbs share one teleporter; only orbNumber tells them apart.
        /// </summary>
        private static GameObject Orb(int number, float x, OverworldTeleporter teleporter)
        {
            GameObject root = new GameObject("Orb" + number);
            root.transform.position = new Vector3(x, 9f, 0f);
            root.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            PowerOrbInteractable orb = root.AddComponent<PowerOrbInteractable>();
            Set(orb, "orbNumber", number);
            Set(orb, "townTeleporter", teleporter);
            return root;
        }

        [Fact]
        public void TheThreeOrbsAreFoundThenPlacedOneByOneOnTheAltar()
        {
            Overworld("flashback_sorceress_1");
            TextBoxAndItems();
            Hero(new Vector2(-12f, 7.5f));
            AddCursor();
            // The dragon and the sphinx lie beaten, as their won battles saved them.
            GameData.SorceressData.objectStates.Add(new OverworldObjectState { id = "54602", active = false });
            GameData.SorceressData.objectStates.Add(new OverworldObjectState { id = SphinxBossEvent.SPHINX_SAVE_ID.ToString(), active = false });
            // The teleporter is built inactive with toTown on and flagToSetOn "Orb3Found"; before
            // any orb is found its collider must be off.
            GameObject teleporterObject = new GameObject("TownTeleporter");
            teleporterObject.SetActive(false);
            teleporterObject.AddComponent<SpriteRenderer>();
            teleporterObject.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldTeleporter teleporter = teleporterObject.AddComponent<OverworldTeleporter>();
            Set(teleporter, "anim", teleporterObject.AddComponent<Animation>());
            Set(teleporter, "toTown", true);
            Set(teleporter, "flagToSetOn", "Orb3Found");
            Set(teleporter, "onSprite", Blank());
            teleporterObject.SetActive(true);
            // Orbs sit at x -16, -14 and -10, all at y 9, so each click hits one orb only.
            List<GameObject> found = new List<GameObject> { Orb(1, -16f, teleporter), Orb(2, -14f, teleporter), Orb(3, -10f, teleporter) };
            GameObject altarObject = new GameObject("Altar");
            altarObject.transform.position = new Vector3(-12f, 11f, 0f);
            altarObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            List<OverworldSavedObject> placed = new List<OverworldSavedObject>();
            // Placed orbs get ids 9101 to 9103 and start disabled; the altar shows them in list
            // order.
            for (int i = 1; i <= 3; i++)
            {
                OverworldSavedObject orb = new GameObject("PlacedOrb" + i).AddComponent<OverworldSavedObject>();
                orb.saveLoadID = 9100 + i;
                orb.initialStateIsDisabled = true;
                placed.Add(orb);
            }
            Set(altarObject.AddComponent<ChurchAltarInteractable>(), "orbs", placed);
            Player.Run(30);
            Assert.False(teleporterObject.GetComponent<BoxCollider2D>().enabled);

            foreach (GameObject orb in found)
            {
                // Each click sets that orb's OrbNFound flag and hides it; after the third, the
                // teleporter's collider must be on.
                Click(orb.transform.position);
            }
            Assert.True(GameData.SorceressData.HasFlag("Orb1Found") && GameData.SorceressData.HasFlag("Orb2Found") && GameData.SorceressData.HasFlag("Orb3Found"));
            Assert.True(found.TrueForAll(x => !x.activeSelf));
            Assert.True(teleporterObject.GetComponent<BoxCollider2D>().enabled);

            // Every altar click shows the next placed orb and saves its state as active;
            // AllOrbsPlaced must stay unset until after the third click.
            for (int i = 0; i < 3; i++)
            {
                Assert.False(GameData.SorceressData.HasFlag("AllOrbsPlaced"));
                Click(altarObject.transform.position);
                Assert.True(placed[i].gameObject.activeSelf);
                Assert.True(placed[i].GetState().active);
            }
            Assert.True(GameData.SorceressData.HasFlag("AllOrbsPlaced"));
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }


        [Fact]
        public void TheStreamChatHintsAtTheRunesThenScoldsTheSpoilerOnceTheDoorOpens()
        {
            Overworld("flashback_sorceress_3_pyramid");
            TwitchChatDisplayer chat = Chat();
            GameData.SorceressData.AddFlag("JackalSpokenTo");
            // rollCount is static and would otherwise carry over from earlier tests, so it is
            // reset before any rolls.
            PuzzleRollerInteractable.rollCount = 0;
            GameObject room = new GameObject("DoorRoom");
            room.transform.position = new Vector3(-12f, 8f, 0f);
            room.AddComponent<BoxCollider2D>().isTrigger = true;
            // The 10 by 6 box centred on (-12, 8) spans x -17 to -7 and y 5 to 11, covering both
            // the hero at y 7.5 and the roller at y 9.
            room.GetComponent<BoxCollider2D>().size = new Vector2(10f, 6f);
            OverworldCameraVolume volume = room.AddComponent<OverworldCameraVolume>();
            Hero(new Vector2(-12f, 7.5f));
            AddCursor();
            PuzzleRollerInteractable roller = Roller(-12f);
            // The chat window and its text are private, so they are read by reflection to check
            // what the chat shows.
            GameObject window = (GameObject)typeof(TwitchChatDisplayer).GetField("window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chat);
            TMPro.TextMeshPro text = (TMPro.TextMeshPro)typeof(TwitchChatDisplayer).GetField("textMesh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chat);
            // With one roller and an answer of 5, the door opens on the fifth roll.
            Door(new List<PuzzleRollerInteractable> { roller }, new List<int> { 5 }, volume);
            Player.Run(30);
            Assert.Same(volume, OverworldCameraController.instance.CurrentVolume);

            // Four rolls put the roller on 4, one short of the answer; with JackalSpokenTo set
            // this must bring the chat's hint lines while the door stays shut.
            for (int i = 0; i < 4; i++)
            {
                Roll(roller);
            }
            Assert.True(Player.RunUntil(() => text.text.Contains("hold on I think I know the answer"), 300), string.Join("\n", Player.Errors));
            Assert.True(window.activeSelf);
            Assert.Contains("bandito7", text.text);
            // The full rune-order message may take up to 1500 steps to appear.
            Assert.True(Player.RunUntil(() => text.text.Contains("CIRCLE then QUESTION MARK then UPSIDE-DOWN TRIANGLE then ANKH"), 1500), string.Join("\n", Player.Errors));

            // The fifth roll reaches 5 and solves the door, after which the chat must scold the
            // spoiler and then close its window.
            Roll(roller);
            Assert.True(GameData.SorceressData.HasFlag("PuzzleDoorCompleted"));
            Assert.True(Player.RunUntil(() => text.text.Contains("come on dude, let her solve it"), 1200), string.Join("\n", Player.Errors));
            Assert.Contains("no spoilers, jfc...", text.text);
            Assert.True(Player.RunUntil(() => !chat.displaying, 600), string.Join("\n", Player.Errors));
            Assert.False(window.activeSelf);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        /// <summary>A walker as the overworld's characters are built (body, mover, animated views) with its own voice.</summary>
        private static OverworldMovement Walker(string name, Vector2 position)
        {
            // Built inactive so OverworldMovement starts with its anim already set; moveSpeed is
            // 4.
            GameObject root = new GameObject(name);
            root.SetActive(false);
            root.transform.position = position;
            root.AddComponent<Rigidbody2D>();
            root.AddComponent<SpriteRenderer>();
            GameObject body = new GameObject("Anim");
            body.transform.SetParent(root.transform, false);
            OverworldCharacterAnim anim = body.AddComponent<OverworldCharacterAnim>();
            // Each view's Animator is written into the anim field of the same name as the view.
            foreach (string side in new[] { "frontAnim", "backAnim", "sideAnim" })
            {
                GameObject view = new GameObject(side);
                view.transform.SetParent(body.transform, false);
                view.AddComponent<SpriteRenderer>();
                Set(anim, side, view.AddComponent<Animator>());
            }
            OverworldMovement movement = root.AddComponent<OverworldMovement>();
            movement.moveSpeed = 4f;
            Set(movement, "anim", anim);
            // The walker's voice uses the walker's name as its actor id.
            Voice(root, name);
            root.SetActive(true);
            return movement;
        }

        private static OverworldDialogue Voice(GameObject owner, string actorId)
        {
            // The dialogue component sits on a child named after the actor id.
            GameObject voice = new GameObject(actorId);
            voice.transform.SetParent(owner.transform, false);
            return voice.AddComponent<OverworldDialogue>();
        }

        [Fact]
        public void WithTheOrbsPlacedTheOldManTakesThemAndReleasesTheVillain()
        {
            // EventManager is initialised before the scene loads, ahead of the event being built.
            EventManager.Initialize(true);
            Overworld("flashback_sorceress_1");
            // The event's precondition, all orbs placed, is set as a flag directly.
            GameData.SorceressData.AddFlag("AllOrbsPlaced");
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f));
            Voice(player.gameObject, "Sorceress");
            // The trigger is built inactive at the hero's position and activated last, so it
            // overlaps the hero only once every field is wired.
            GameObject trigger = new GameObject("OrbsPlacedEvent");
            trigger.SetActive(false);
            trigger.transform.position = new Vector3(-12f, 7.5f, 0f);
            trigger.AddComponent<BoxCollider2D>().isTrigger = true;
            OrbsPlacedEvent orbsEvent = trigger.AddComponent<OrbsPlacedEvent>();
            Set(orbsEvent, "eventId", "FlashbackOrbsPlaced");
            Set(orbsEvent, "moveOutDirection", Vector2.right);
            Set(orbsEvent, "additionalSpeakers", new List<DialogueSpeaker> { new GameObject("MrsQuarrel").AddComponent<HumanDialogue>() });
            Set(orbsEvent, "actualOldMan", Walker("OldMan", new Vector2(-11f, 4.5f)));
            Set(orbsEvent, "vallamirOldMan", new GameObject("OldManOnAltar").AddComponent<Animator>());
            // Vallamir starts hidden with an animated body and a voice; the event must show him
            // within 3000 steps.
            GameObject vallamir = new GameObject("Vallamir");
            vallamir.SetActive(false);
            new GameObject("Body").AddComponent<Animator>().transform.SetParent(vallamir.transform, false);
            Voice(vallamir, "Vallamir");
            Set(orbsEvent, "vallamirObj", vallamir);
            // Both hands start hidden and must be shown by the time VallamirReleased is set.
            List<GameObject> hands = new List<GameObject> { new GameObject("Hand1"), new GameObject("Hand2") };
            hands.ForEach(x => x.SetActive(false));
            Set(orbsEvent, "vallamirHand1", hands[0]);
            Set(orbsEvent, "vallamirHand2", hands[1]);
            Set(orbsEvent, "screenEdgeEffect", new GameObject("Edge"));
            Set(orbsEvent, "orbs", new List<GameObject> { new GameObject("Orb1"), new GameObject("Orb2"), new GameObject("Orb3") });
            Set(orbsEvent, "churchLights", new List<SpriteRenderer>());
            trigger.SetActive(true);

            Assert.True(Player.RunUntil(() => orbsEvent.eventOccurring, 60), string.Join("\n", Player.Errors));
            Assert.True(Player.RunUntil(() => vallamir.activeSelf, 3000), string.Join("\n", Player.Errors));
            Assert.False(player.movementEnabled);
            // Release may take up to 6000 steps, and the player stays frozen until then.
            Assert.True(Player.RunUntil(() => GameData.SorceressData.HasFlag("VallamirReleased"), 6000), string.Join("\n", Player.Errors));

            Assert.True(hands.TrueForAll(x => x.activeSelf));
            // Afterwards the trigger's collider must be off, movement must return within 300
            // steps, and no dialogue may still be running.
            Assert.False(trigger.GetComponent<BoxCollider2D>().enabled);
            Assert.True(Player.RunUntil(() => player.movementEnabled, 300), string.Join("\n", Player.Errors));
            Assert.False(DialogueHandler.instance.interactionOccurring);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    }
}
