/*
 * Plays the sorceress flashback end to end under xUnit. Each test builds its area with the base
 * class's builders and places triggers or clickable objects. It then drives held buttons, typed
 * keys or mouse clicks, and waits with Player.RunUntil, under a run limit, for a scene change, a
 * flag or a UI state. Battles go from an overworld area to flashback_sorceress_battle and back,
 * and battle objects are made only after the battle scene is active. Results are read from the
 * static GameData.SorceressData, SaveManager and EventManager state, and each test ends by
 * asserting that Player.Errors is empty.
 */
using System.Reflection;
using FlashbackSorceress;
using SaveLoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class SorceressTests : SorceressTest
    {
        [Fact]
        public void WalkingIntoADoorSavesThePositionAndLoadsTheNextArea()
        {
            Overworld("flashback_sorceress_2");
            // The saved position (the area's start, -12, 7.5) places the player below the door.
            Hero(new Vector2(0f, 0f), true);
            GameObject door = new GameObject("Door");
            // The door stands three units above the saved start at y 7.5, in the path the held
            // EnterDoor input is expected to take.
            door.transform.position = new Vector3(-12f, 10.5f, 0f);
            door.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldDoorVolume volume = door.AddComponent<OverworldDoorVolume>();
            Set(volume, "newScene", "flashback_sorceress_1");
            // The adjust is expected back as the stored facing and as a one-unit drop in the saved
            // position.
            Set(volume, "savedPositionAdjust", new Vector2(0f, -1f));
            // A few runs pass before any input is held.
            Player.Run(3);

            Buttons.Hold("EnterDoor");
            // 600 runs bound the walk; on failure, the collected errors become the message.
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_1", 600), string.Join("\n", Player.Errors));

            // Reading the save back from file checks what was written, not just the copy in
            // memory.
            SaveManager.LoadFromFile();
            SorceressFlashbackData.PositionEntry saved = SaveManager.saveFile.sorceressData.overworldPositions.Find(x => x.scene == "flashback_sorceress_2");
            // The door's default 1-unit collider has its bottom edge at 10, so the player's 0.5
            // box meets it near y 9.75; one unit lower gives about 8.75, inside the checked range.
            Assert.InRange(saved.position.y, 8.5f, 9.5f);
            Assert.Equal(new Vector2(0f, -1f), saved.facing);
            Assert.Empty(Player.Errors);
        }
    
        [Fact]
        public void TypingTheSecretNameOpensTheHiddenForest()
        {
            Overworld("flashback_sorceress_1");
            GameObject root = new GameObject("NameEntry");
            root.SetActive(false);
            KeyboardInputHandler keyboard = root.AddComponent<KeyboardInputHandler>();
            NameEntryUI entry = root.AddComponent<NameEntryUI>();
            System.Collections.Generic.List<TMPro.TextMeshPro> slots = new System.Collections.Generic.List<TMPro.TextMeshPro>();
            // Nine slots hold the nine letters of the full name.
            for (int i = 0; i < 9; i++)
            {
                slots.Add(new GameObject("Slot" + i).AddComponent<TMPro.TextMeshPro>());
            }
            Set(entry, "letterSlots", slots);
            GameObject forest = new GameObject("Forest");
            GameObject endervale = new GameObject("Endervale");
            endervale.SetActive(false);
            Set(entry, "forest", forest);
            Set(entry, "endervale", endervale);
            Set(entry, "volumes", new GameObject("Volumes"));
            Set(entry, "uiTop", new GameObject("Top"));
            Set(entry, "uiBottom", new GameObject("Bottom"));
            root.SetActive(true);
            Player.Run(2);
            // The UI is shown only after two runs, once its components have woken with their
            // fields set.
            entry.SetShown(true);

            Keys.Type("Enterval");
            Player.Run(2);
            // Eight typed letters fill eight of the nine slots, shown in upper case, and the
            // forest is still active.
            Assert.Equal("ENTERVAL", string.Concat(slots.ConvertAll(x => x.text)));
            Assert.True(forest.activeSelf);
            Assert.True(entry.firstButtonPressed);

            // The ninth letter completes the name, swapping the forest for Endervale; the
            // keyboard's raw input is compared in lower case.
            Keys.Type("e");
            Player.Run(2);

            Assert.False(forest.activeSelf);
            Assert.True(endervale.activeSelf);
            Assert.Equal("entervale", keyboard.KeyboardInput.ToLower());
            Assert.Empty(Player.Errors);
        }
    
        [Fact]
        public void TouchingAnEnemyStartsABattleAndALostBattleWakesThePartyInTown()
        {
            Overworld("flashback_sorceress_2");
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f), true);
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.introText = "A slime appears!";
            data.enemyUnits = new System.Collections.Generic.List<EncounterData.EnemySpawn>();
            GameObject slime = new GameObject("Slime");
            // The slime's trigger sits two units above the hero, in the path of the held EnterDoor
            // input.
            slime.transform.position = new Vector3(-12f, 9.5f, 0f);
            slime.AddComponent<BoxCollider2D>().isTrigger = true;
            slime.AddComponent<OverworldEnemyEncounter>().encounter = data;
            Player.Run(3);

            Buttons.Hold("EnterDoor");
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            Buttons.Release("EnterDoor");
            Assert.True(EncounterManager.EncounterOccurring);
            // The area the battle started from is recorded before the battle begins.
            Assert.Equal("flashback_sorceress_2", GameData.SorceressData.overworldScene);
            // No Chandrelle unit and no enemies are built; from there the test expects the
            // lost-battle path into flashback_sorceress_1.
            Battle();

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_1", 3000), string.Join("\n", Player.Errors));
            Assert.False(EncounterManager.EncounterOccurring);
            Assert.False(OverworldEnemyEncounter.enemyTriggered);
            Assert.Equal("flashback_sorceress_1", GameData.SorceressData.overworldScene);
            // The party wakes at the town's fixed spot (-2.75, 33.65), stored in that scene's
            // position entry.
            Assert.Equal(new Vector2(-2.75f, 33.65f), GameData.SorceressData.overworldPositions.Find(x => x.scene == "flashback_sorceress_1").position);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        /// <summary>A speaker with an animated body (inside a turning parent) and a face with eyes.</summary>
        private static DialogueSpeaker Actor(string id, float x, bool active = true)
        {
            GameObject root = new GameObject(id);
            root.transform.position = new Vector3(x, 0f, 0f);
            // HumanDialogue is the DialogueSpeaker handed back to the caller.
            DialogueSpeaker speaker = root.AddComponent<HumanDialogue>();
            GameObject turn = new GameObject("Turn");
            turn.transform.SetParent(root.transform, false);
            GameObject body = new GameObject("Body");
            // The body sits under an extra Turn object, two levels below the root.
            body.transform.SetParent(turn.transform, false);
            body.AddComponent<SpriteRenderer>();
            body.AddComponent<Animator>();
            body.AddComponent<RecursiveSortingOrder>();
            GameObject face = new GameObject("Face");
            face.transform.SetParent(body.transform, false);
            CharacterFace characterFace = face.AddComponent<CharacterFace>();
            characterFace.eyes = face.AddComponent<CharacterEyes>();
            // The active flag applies only to the root, and only after all its children exist.
            root.SetActive(active);
            return speaker;
        }

        [Fact]
        public void EndingReturnsToTheTavernWhenItsSequencePlaysOut()
        {
            Overworld("flashback_sorceress_ending");
            GameObject root = new GameObject("Ending");
            root.SetActive(false);
            EndSceneSequence ending = root.AddComponent<EndSceneSequence>();
            GameObject bulb = new GameObject("Bulb");
            Set(ending, "lightBulb", bulb.AddComponent<SpriteRenderer>());
            Set(ending, "lightObj", new GameObject("Light"));
            Set(ending, "litScene", new GameObject("Lit"));
            Set(ending, "effects", Camera.main.GetComponent<ScreenEffects>());
            Set(ending, "door", new GameObject("Door").AddComponent<Animation>());
            Set(ending, "irvingDialogue", Actor("Irving", 2.4f, false));
            Set(ending, "sorceressDialogue", Actor("Sorceress", -1f));
            Set(ending, "spacemarineDialogue", Actor("Spacemarine", 1f));
            GameObject glitching = new GameObject("Glitching");
            // The glitching spacemarine and Vallamir are each wrapped in a parent that starts
            // inactive, and that parent is what the sequence receives.
            Actor("GlitchingSpacemarine", 1f).transform.SetParent(glitching.transform, false);
            glitching.SetActive(false);
            Set(ending, "glitchingSpacemarine", glitching);
            GameObject vallamir = new GameObject("Vallamir");
            Actor("Vallamir", 0f).transform.SetParent(vallamir.transform, false);
            vallamir.SetActive(false);
            Set(ending, "vallamirObj", vallamir);
            Set(ending, "cameraMove", Camera.main.gameObject.AddComponent<LerpPosition>());
            root.SetActive(true);

            // Vallamir's parent turning on marks how far the sequence gets on its own; 6000 runs
            // bound it.
            Assert.True(Player.RunUntil(() => vallamir.activeSelf, 6000), string.Join("\n", Player.Errors));
            Player.Run(240);
            // The possess and hit-ground steps are sent by hand with SendMessage, which calls
            // methods of those names on the root's components, 240 and then 60 runs apart.
            root.SendMessage("OnSorceressPossess");
            Player.Run(60);
            root.SendMessage("OnSorceressHitGround");

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "scene1", 1200), string.Join("\n", Player.Errors));
            // The sequence ends in scene1 with the flashback-return flag set.
            Assert.True(FlashbackManager.returningFromFlashback);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        [Fact]
        public void AWonBattlePaysItsGoldMarksTheEnemyBeatenAndReturnsToTheArea()
        {
            Overworld("flashback_sorceress_2");
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            Hero(new Vector2(-12f, 7.5f), true);
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.enemyUnits = new System.Collections.Generic.List<EncounterData.EnemySpawn>();
            data.goldReward = 30;
            GameObject slime = new GameObject("Slime");
            // The slime stands on the hero's start, so the encounter begins without any input.
            slime.transform.position = new Vector3(-12f, 7.5f, 0f);
            slime.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldEnemyEncounter enemy = slime.AddComponent<OverworldEnemyEncounter>();
            enemy.encounter = data;
            // This numeric ID is looked up below as the string "4242" in objectStates.
            enemy.saveLoadID = 4242;
            // Gold is read before the battle, so the reward is checked as a difference: 10 before
            // should be 40 after.
            int gold = GameData.SorceressData.gold;

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            // Battle with Chandrelle and an empty enemy list, which the test expects to end in a
            // win.
            Battle(true);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_2", 3000), string.Join("\n", Player.Errors));

            Assert.Equal(gold + 30, GameData.SorceressData.gold);
            // A beaten enemy's object state is stored as inactive.
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "4242").active);
            Assert.False(EncounterManager.EncounterOccurring);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        [Fact]
        public void LevellingUpAfterABattleAppliesTheTalentThePlayerClicks()
        {
            Overworld("flashback_sorceress_2");
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            Hero(new Vector2(-12f, 7.5f), true);
            // The first party member's info is read again after the battle for Level and maxMana.
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            // The fresh save's tree offers max mana as the second choice of level 2.
            Talent mana = chandrelle.TalentTree.GetTalentsForLevel(2).choice2;
            Assert.Equal(TalentType.Mana, mana.type);
            int maxMana = chandrelle.maxMana;
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.enemyUnits = new System.Collections.Generic.List<EncounterData.EnemySpawn>();
            // 100 experience is expected to bring Chandrelle to level 2.
            data.expReward = 100;
            GameObject slime = new GameObject("Slime");
            slime.transform.position = new Vector3(-12f, 7.5f, 0f);
            slime.AddComponent<BoxCollider2D>().isTrigger = true;
            slime.AddComponent<OverworldEnemyEncounter>().encounter = data;

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            // The battle scene gets its own MainCamera-tagged camera at z -10, so Camera.main can
            // map the button's world position to the screen.
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            BattleManager manager = Battle(true);
            // Button2 is the right-hand button, expected to offer choice2, the mana talent.
            Transform second = BattleUI.instance.levelUpPanel.transform.Find("Button2");
            Player.Run(1);
            // The click waits until Button2's collider is enabled.
            Assert.True(Player.RunUntil(() => second.GetComponent<Collider2D>().enabled, 3000), string.Join("\n", Player.Errors));

            // These steps match Click.
            Vector3 screen = Camera.main.WorldToScreenPoint(second.position);
            Mouse.Position = screen;
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
            Assert.True(BattleUI.instance.levelUpPanel.SelectedTalent != null);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_2", 3000), string.Join("\n", Player.Errors));

            Assert.Equal(2, chandrelle.Level);
            // For example, maxMana 20 and a mana talent of magnitude 5 should leave 25; the
            // magnitude is cast to int first.
            Assert.Equal(maxMana + (int)mana.magnitude, chandrelle.maxMana);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        [Fact]
        public void WalkingToTheBikeMountsItAndUnlocksItForGood()
        {
            Overworld("flashback_sorceress_2");
            TwitchChatDisplayer chat = Chat();
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f), true);
            GameObject trail = new GameObject("Trail");
            trail.transform.SetParent(player.transform, false);
            // The trail renderer fills the movement's vehicleTrail field.
            Set(player.GetComponent<OverworldMovement>(), "vehicleTrail", trail.AddComponent<TrailRenderer>());
            GameObject bike = new GameObject("Bike");
            bike.transform.position = new Vector3(-12f, 10f, 0f);
            OverworldSavedObject bikeObj = bike.AddComponent<OverworldSavedObject>();
            bikeObj.saveLoadID = 777;
            GameObject volume = new GameObject("BikeVolume");
            volume.transform.position = new Vector3(-12f, 9.5f, 0f);
            volume.AddComponent<BoxCollider2D>().isTrigger = true;
            // The pickup volume at y 9.5 lies on the way up to the bike at y 10 and is given the
            // bike's saved object.
            Set(volume.AddComponent<BikePickupVolume>(), "bikeObj", bikeObj);
            Player.Run(3);

            Buttons.Hold("EnterDoor");
            // The wait is on the unlock flag rather than a scene, since the player stays in the
            // area.
            Assert.True(Player.RunUntil(() => GameData.SorceressData.HasFlag("BikeUnlocked"), 600), string.Join("\n", Player.Errors));
            Buttons.Release("EnterDoor");
            // 120 more runs let the mount finish before the checks.
            Player.Run(120);

            Assert.True(player.GetComponent<OverworldMovement>().vehicle);
            // Mounted speed is 6, up from the 4 that Hero sets.
            Assert.Equal(6f, player.GetComponent<OverworldMovement>().moveSpeed);
            Assert.False(bike.activeSelf);
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "777").active);
            Assert.True(chat.displaying);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        [Fact]
        public void ClickingAChestOpensItOnceAndAddsItsGold()
        {
            Overworld("flashback_sorceress_2");
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f), true);
            BattleTextDisplayer text = TextBox();
            GameObject items = new GameObject("ItemPanel");
            items.SetActive(false);
            ItemUseManager itemUse = items.AddComponent<ItemUseManager>();
            Set(itemUse, "overworldUnitPanel", Panel());
            Set(itemUse, "overworldLazarusPanel", Panel());
            ItemPanelInteractable panel = items.AddComponent<ItemPanelInteractable>();
            TMPro.TextMeshPro goldText = new GameObject("Gold").AddComponent<TMPro.TextMeshPro>();
            Set(panel, "goldText", goldText);
            items.SetActive(true);
            AddCursor();
            GameObject chestObject = new GameObject("Chest");
            chestObject.transform.position = new Vector3(-10f, 7.5f, 0f);
            chestObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            chestObject.AddComponent<Animation>();
            OverworldChestInteractable chest = chestObject.AddComponent<OverworldChestInteractable>();
            chest.saveLoadID = 555;
            // A sprite made here can be compared by identity with Assert.Same below.
            Sprite openSprite = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            Set(chest, "chest", chestObject.AddComponent<SpriteRenderer>());
            Set(chest, "openSprite", openSprite);
            Set(chest, "gold", 25);
            int gold = GameData.SorceressData.gold;
            Player.Run(30);

            Mouse.Position = Camera.main.WorldToScreenPoint(chestObject.transform.position);
            Player.Run(3);
            // Confirm is pressed twice; with 25 gold in the chest, a second opening would show
            // gold + 50, so the +25 below shows it opened only once.
            Buttons.Press("Confirm");
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(3);

            Assert.Equal(gold + 25, GameData.SorceressData.gold);
            Assert.Equal((gold + 25).ToString(), goldText.text);
            Assert.Same(openSprite, chestObject.GetComponent<SpriteRenderer>().sprite);
            // An opened chest's state is stored as active, unlike a beaten enemy or a taken bike.
            Assert.True(GameData.SorceressData.objectStates.Find(x => x.id == "555").active);
            Assert.True(text.displaying);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        [Fact]
        public void ClickingASignShowsItsText()
        {
            Overworld("flashback_sorceress_2");
            Hero(new Vector2(-12f, 7.5f), true);
            AddCursor();
            GameObject signObject = new GameObject("Sign");
            signObject.SetActive(false);
            signObject.transform.position = new Vector3(-10f, 7.5f, 0f);
            signObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            // The sign's dialogue component is marked as a sign before the object wakes.
            Set(signObject.AddComponent<OverworldDialogue>(), "isSign", true);
            Set(signObject.AddComponent<OverworldSignInteractable>(), "signText", "East: the desert");
            signObject.SetActive(true);
            Player.Run(30);

            Mouse.Position = Camera.main.WorldToScreenPoint(signObject.transform.position);
            Player.Run(3);
            Buttons.Press("Confirm");
            DialogueSpeaker speaker = signObject.GetComponent<DialogueSpeaker>();
            // The bubble a speaker shows is held in the private currentBubble field, read by
            // reflection.
            FieldInfo current = typeof(DialogueSpeaker).GetField("currentBubble", BindingFlags.Instance | BindingFlags.NonPublic);
            string shown = null;
            Assert.True(Player.RunUntil(() =>
            {
                DialogueBubble bubble = (DialogueBubble)current.GetValue(speaker);
                // While the bubble is null, the last text seen is kept so the failure message can
                // show it; tags between < and > are stripped before comparing.
                shown = bubble == null ? shown : DialogueParser.GetUnformattedMessage(bubble.text.GetComponent<TMPro.TextMeshPro>().text, "<", ">");
                return shown == "East: the desert";
            }, 300), shown + string.Join("\n", Player.Errors));

            Assert.True(speaker.isSpeaking);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void PickingAMoveAndATargetHitsTheEnemyWhichStrikesBackUntilItFalls()
        {
            Overworld("flashback_sorceress_2");
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            Hero(new Vector2(-12f, 7.5f), true);
            // The fresh save's first spell, without crits so that two casts, and not one, fell the wolf.
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            BattleMoveData strike = chandrelle.Moves[0];
            // Crit chance is zeroed, so two casts are needed to fell the wolf.
            chandrelle.critChance = 0f;
            // For example, BaseDamage 10 and damageModifier 2 give hit 12; with variance 3, the
            // wolf gets 15 health.
            int hit = strike.BaseDamage + chandrelle.damageModifier;
            BattleMoveData bite = Move("Bite", 7);
            EncounterData.EnemySpawn spawn = new EncounterData.EnemySpawn();
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            // Chat messages are turned off for this battle.
            data.showTwitchMessages = false;
            data.goldReward = 12;
            data.enemyUnits = new System.Collections.Generic.List<EncounterData.EnemySpawn> { spawn };
            GameObject slime = new GameObject("Slime");
            slime.transform.position = new Vector3(-12f, 7.5f, 0f);
            slime.AddComponent<BoxCollider2D>().isTrigger = true;
            slime.AddComponent<OverworldEnemyEncounter>().encounter = data;
            int health = chandrelle.currentHealth;
            int gold = GameData.SorceressData.gold;

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            // The enemy's prefab, kept away from the field.
            GameObject wolf = new GameObject("Wolf");
            // The template is parked at x 100, away from the field.
            wolf.transform.position = new Vector3(100f, 0f, 0f);
            EnemyBattleUnit enemyTemplate = Fighter<EnemyBattleUnit>(wolf);
            enemyTemplate.info = new UnitInfo { displayedName = "Wolf", maxHealth = hit + strike.variance, hasFixedMoves = true };
            enemyTemplate.info.currentHealth = enemyTemplate.info.maxHealth;
            Set(enemyTemplate.info, "moves", new System.Collections.Generic.List<BattleMoveData> { bite });
            // The prefab and spot are filled in only now, with the battle scene active; the wolf
            // spawns at x 4, opposite the hero placed at x -4.
            spawn.prefab = wolf;
            spawn.localPosition = new Vector2(4f, 0f);
            Effect(bite);
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            BattleManager manager = Battle(true);
            PlayerBattleUnit hero = manager.GetComponentInChildren<PlayerBattleUnit>(true);
            hero.transform.localPosition = new Vector3(-4f, 0f, 0f);
            // The enemy UI is replaced with a full Panel plus the SecondaryPosition it is expected
            // to carry.
            BattleUI.instance.enemyUI = Panel();
            BattleUI.instance.enemyUI.gameObject.AddComponent<SecondaryPosition>();
            Fighter<PlayerBattleUnit>(hero.gameObject);
            GameObject button = new GameObject("MoveButton");
            button.transform.position = new Vector3(-6f, -3f, 0f);
            button.AddComponent<SpriteRenderer>();
            button.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            button.AddComponent<LerpPosition>();
            // Passing true keeps the button's world position (-6, -3) when it joins the player UI.
            button.transform.SetParent(BattleUI.instance.playerUI.transform, true);
            MoveInteractable moveButton = button.AddComponent<MoveInteractable>();
            Set(moveButton, "text", new GameObject("MoveText").AddComponent<TMPro.TextMeshPro>());
            Set(BattleUI.instance.playerUI, "moveButtons", new System.Collections.Generic.List<MoveInteractable> { moveButton });
            GameObject items = new GameObject("ItemPanel");
            // The item panel is placed far off at x -100, with no slots.
            items.transform.position = new Vector3(-100f, 0f, 0f);
            items.AddComponent<BoxCollider2D>();
            items.AddComponent<SecondaryPosition>();
            items.AddComponent<LerpPosition>();
            BattleUI.instance.itemPanel = items.AddComponent<ItemPanelInteractable>();
            Set(BattleUI.instance.itemPanel, "slots", new System.Collections.Generic.List<InventorySlotInteractable>());
            Set(BattleUI.instance.itemPanel, "descriptionPanel", new GameObject("ItemDescription"));

            for (int turn = 0; turn < 2; turn++)
            {
                // Each turn waits for the hero's turn, a move on the button, its collider enabled,
                // and the button settled within 0.01 of its LerpPosition target, so the click
                // lands where it sits.
                Assert.True(Player.RunUntil(() => hero.doingTurn && moveButton.moveData != null && button.GetComponent<Collider2D>().enabled && Vector2.Distance(button.transform.localPosition, button.GetComponent<LerpPosition>().LocalPosition) < 0.01f, 1200), string.Join("\n", Player.Errors));
                Click(button.transform.position);
                Assert.Same(strike, hero.currentMove);
                EnemyBattleUnit enemy = manager.GetComponentInChildren<EnemyBattleUnit>();
                Click(enemy.transform.position);
                Assert.Same(enemy, Assert.Single(hero.currentTargets));
                if (turn == 0)
                {
                    Assert.True(Player.RunUntil(() => chandrelle.currentHealth < health, 1200), string.Join("\n", Player.Errors));
                    // In the example, 15 health minus the first cast should leave 1 to 3, so the
                    // wolf survives and bites before the second cast.
                    Assert.InRange(enemy.info.currentHealth, 1, strike.variance);
                    // This check assumes mana was full before the first cast.
                    Assert.Equal(chandrelle.maxMana - strike.manaCost, chandrelle.currentMana);
                    // Bite takes exactly 7.
                    Assert.Equal(health - 7, chandrelle.currentHealth);
                }
            }

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_2", 3000), string.Join("\n", Player.Errors));
            Assert.Equal(gold + 12, GameData.SorceressData.gold);
            // Health is still down by 7 after the battle, so the wolf struck only once, between
            // the two casts.
            Assert.Equal(health - 7, chandrelle.currentHealth);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    
        /// <summary>A dialogue event between the given actors with one line by the last of them.</summary>
        private static void Talk(string id, string line, params string[] actors)
        {
            DialogueEvent e = new DialogueEvent();
            e.id = id;
            e.conditions.actorIds.AddRange(actors);
            // The one line is given to the last actor, and every actor id becomes a condition.
            e.mainLines.Add(new DialogueEvent.Line(actors[actors.Length - 1], line));
            // The list is static; the tests call EventManager.Initialize before adding to it.
            EventManager.dialogueEvents.Add(e);
        }

        /// <summary>
        /// Returns the text of the speaker's current bubble with tags between &lt; and &gt;
        /// removed, or null when no bubble is shown.
        /// </summary>
        private static string Shown(DialogueSpeaker speaker)
        {
            DialogueBubble bubble = (DialogueBubble)typeof(DialogueSpeaker).GetField("currentBubble", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(speaker);
            return bubble == null ? null : DialogueParser.GetUnformattedMessage(bubble.text.GetComponent<TMPro.TextMeshPro>().text, "<", ">");
        }

        /// <summary>The player's own speaker, a child named by its actor id.</summary>
        private static OverworldDialogue Voice(Component owner, string actorId)
        {
            // The voice object is named by actor id, which the party test uses to pick out
            // speakers.
            GameObject voice = new GameObject(actorId);
            voice.transform.SetParent(owner.transform, false);
            return voice.AddComponent<OverworldDialogue>();
        }

        [Fact]
        public void ClickingAnNpcPlaysTheTalkItsProgressFlagPicks()
        {
            EventManager.Initialize(true);
            Talk("BakerHello", "Fresh bread!", "Sorceress", "Baker");
            // The second event's actor joins the NPC's name to its progress modifier; with MetKing
            // flagged, the test expects this line over the plain Baker one.
            Talk("BakerAfterKing", "The king ate my bread!", "Sorceress", "BakerMetKing");
            Overworld("flashback_sorceress_2");
            // The flag is added after Overworld has loaded the fresh save.
            GameData.SorceressData.AddFlag("MetKing");
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f), true);
            Voice(player, "Sorceress");
            AddCursor();
            GameObject baker = new GameObject("Baker");
            baker.SetActive(false);
            baker.transform.position = new Vector3(-10f, 7.5f, 0f);
            baker.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            OverworldDialogue speaker = baker.AddComponent<OverworldDialogue>();
            OverworldNPCInteractable npc = baker.AddComponent<OverworldNPCInteractable>();
            Set(npc, "npcSpeaker", speaker);
            Set(npc, "progressModifiers", new System.Collections.Generic.List<string> { "MetKing" });
            baker.SetActive(true);
            Player.Run(30);

            Click(baker.transform.position);
            string shown = null;
            // The last non-null text is kept across runs, so the failure message shows it.
            Assert.True(Player.RunUntil(() => (shown = Shown(speaker) ?? shown) == "The king ate my bread!", 600), shown + string.Join("\n", Player.Errors));

            // The interaction is still running once the line is shown.
            Assert.True(DialogueHandler.instance.interactionOccurring);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void WalkingIntoAPartyEventLetsTheCompanionTalkThenSetsItsFlag()
        {
            EventManager.Initialize(true);
            Talk("CompanionJoke", "Want to hear a joke?", "Sorceress", "Spacemarine");
            Overworld("flashback_sorceress_2");
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f), true);
            Voice(player, "Sorceress");
            GameObject trigger = new GameObject("PartyEvent");
            trigger.transform.position = new Vector3(-12f, 9.5f, 0f);
            trigger.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldPartyEvent partyEvent = trigger.AddComponent<OverworldPartyEvent>();
            // The event id, move-out direction and progress flag are set by name before the first
            // runs.
            Set(partyEvent, "eventId", "CompanionJoke");
            Set(partyEvent, "moveOutDirection", Vector2.right);
            Set(partyEvent, "progressFlag", "HeardJoke");
            Player.Run(3);

            Buttons.Hold("EnterDoor");
            // Entering the trigger starts the event, which stops the player's movement.
            Assert.True(Player.RunUntil(() => partyEvent.eventOccurring, 600), string.Join("\n", Player.Errors));
            Buttons.Release("EnterDoor");
            Assert.False(player.movementEnabled);
            string shown = null;
            Assert.True(Player.RunUntil(() =>
            {
                // The test builds no Spacemarine speaker itself, so each run searches every
                // OverworldDialogue by name.
                foreach (OverworldDialogue voice in Object.FindObjectsOfType<OverworldDialogue>())
                {
                    shown = voice.name == "Spacemarine" ? Shown(voice) ?? shown : shown;
                }
                return shown == "Want to hear a joke?";
            }, 600), shown + string.Join("\n", Player.Errors));

            // The flag is set only after the talk, and movement comes back with it.
            Assert.True(Player.RunUntil(() => GameData.SorceressData.HasFlag("HeardJoke"), 3000), string.Join("\n", Player.Errors));
            Assert.True(player.movementEnabled);
            Assert.False(partyEvent.eventOccurring);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    }
}
