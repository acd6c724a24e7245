/*
 * Checks the overworld and battle uses of items: drinking a potion, picking up loot, buying from a
 * shop, unlocking a gate, riding a raft and taking a teleporter. Each test builds only the objects
 * its interaction needs around the hero at (-12, 7.5). It then drives the interaction with
 * simulated clicks or held input and checks the inventory, gold, saved object states, scenes and
 * positions. Item registers item assets under the item folder path, and Clickable gives an object
 * a sprite and a 1x1 collider that Click can hit. Components are usually added while their object
 * is inactive and switched on afterwards, so their startup code sees fields already wired by Set.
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
    public class SorceressItemTests : SorceressTest
    {
        /// <summary>An item asset of the game's item folder, so the inventory's references find it.</summary>
        private static ItemData Item(string name, int goldValue = 0)
        {
            // Every item made here is consumable, the rest of its data being left at default
            // values apart from name and gold value.
            ItemData item = ScriptableObject.CreateInstance<ItemData>();
            item.name = name;
            item.goldValue = goldValue;
            item.consumable = true;
            // The asset path ends in the item's name; the loot test expects "SilverRing" as an
            // inventory ref's fileName after a reload.
            Asset("Data/FlashbackSorceress/Items/" + name, item);
            return item;
        }

        private static GameObject Clickable(string name, Vector3 position, Transform parent = null)
        {
            GameObject thing = new GameObject(name);
            thing.transform.position = position;
            // With worldPositionStays true the object keeps its given world position, and with a
            // null parent it stays at the root.
            thing.transform.SetParent(parent, true);
            thing.AddComponent<SpriteRenderer>();
            // The 1x1 box is centred on the object, so a Click at its transform position lands
            // inside it.
            thing.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            return thing;
        }

        /// <summary>
        /// The overworld's item panel (use manager, one slot, gold label) with its yes/no prompt,
        /// the cursor and the text box, as the overworld scenes hold them.
        /// </summary>
        private static ItemPanelInteractable ItemPanel(out SendMessageUpInteractable yes)
        {
            TextBox();
            Cursor cursor = AddCursor();
            GameObject root = new GameObject("ItemPanel");
            // The panel root stays inactive until its slot and prompt are wired, and is switched
            // on at the end.
            root.SetActive(false);
            root.transform.position = new Vector3(-6f, -3f, 0f);
            // The root's own collider is only 0.2 wide, so clicks at the slot one unit above land
            // on the slot.
            root.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            root.AddComponent<SecondaryPosition>();
            ItemUseManager itemUse = root.AddComponent<ItemUseManager>();
            Set(itemUse, "overworldUnitPanel", Panel());
            Set(itemUse, "overworldLazarusPanel", Panel());
            ItemPanelInteractable panel = root.AddComponent<ItemPanelInteractable>();
            Set(panel, "collisionCursor", cursor);
            Set(panel, "goldText", new GameObject("Gold").AddComponent<TMPro.TextMeshPro>());
            Set(panel, "descriptionPanel", new GameObject("Description"));
            Set(panel, "descriptionText", new GameObject("DescriptionText").AddComponent<TMPro.TextMeshPro>());

            GameObject prompt = new GameObject("Confirmation");
            // The prompt starts hidden. The potion test expects it to show after the slot is
            // clicked and to hide again after the yes click.
            prompt.SetActive(false);
            UIConfirmationPanel confirmation = prompt.AddComponent<UIConfirmationPanel>();
            Set(confirmation, "textmesh", new GameObject("PromptText").AddComponent<TMPro.TextMeshPro>());
            yes = null;
            foreach (string answer in new[] { "yesButton", "noButton" })
            {
                // The yes button sits at x = 0 and the no button at x = 3, on the same row.
                GameObject button = Clickable(answer, new Vector3(answer == "yesButton" ? 0f : 3f, -3f, 0f), prompt.transform);
                button.AddComponent<LerpColor>();
                SendMessageUpInteractable interactable = button.AddComponent<SendMessageUpInteractable>();
                Set(confirmation, answer, interactable);
                // The ?? keeps the first interactable made, which is the yes button, as the out
                // value.
                yes = yes ?? interactable;
            }
            Set(panel, "confirmationPanel", confirmation);

            GameObject slotObject = Clickable("Slot", new Vector3(-6f, -2f, 0f), root.transform);
            GameObject icon = new GameObject("Icon");
            icon.transform.SetParent(slotObject.transform, false);
            icon.AddComponent<SpriteRenderer>();
            icon.AddComponent<LerpScale>();
            InventorySlotInteractable slot = slotObject.AddComponent<InventorySlotInteractable>();
            Set(slot, "itemSprite", icon.GetComponent<SpriteRenderer>());
            // The slot and the panel share one confirmation prompt.
            Set(slot, "confirmationPanel", confirmation);
            Set(panel, "slots", new List<InventorySlotInteractable> { slot });
            root.SetActive(true);
            return panel;
        }

        [Fact]
        public void ClickingAPotionInTheItemPanelAndSayingYesRestoresThePartysMana()
        {
            Overworld("flashback_sorceress_2");
            GameData.SorceressData.AddFlag("TutorialComplete");
            // The fresh save's mana potion, alone in the bag.
            ItemData potion = GameData.SorceressData.Inventory.Find(x => x.ItemId == "ManaPotion");
            // Clearing the refs and adding back only the fresh save's potion leaves it as the
            // single item, which fills the panel's only slot.
            GameData.SorceressData.inventoryRefs.Clear();
            GameData.SorceressData.AddItem(potion);
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            // Mana starts at 20 so the potion's gain can be measured.
            chandrelle.currentMana = 20;
            Hero(new Vector2(-12f, 7.5f), true);
            ItemPanelInteractable panel = ItemPanel(out SendMessageUpInteractable yes);
            InventorySlotInteractable slot = panel.GetComponentInChildren<InventorySlotInteractable>();
            Player.Run(30);
            Assert.True(panel.gameObject.activeSelf);
            Assert.Same(potion, slot.item);

            // The first click only opens the prompt; the asserts that follow confirm that mana is
            // unchanged at this point.
            Click(slot.transform.position);
            Assert.True(yes.transform.parent.gameObject.activeSelf);
            Assert.Equal(20, chandrelle.currentMana);
            Click(yes.transform.position);

            // Mana rises by the triggered move's BaseManaGain. For example, a gain of 30 makes 20
            // into 50.
            Assert.Equal(20 + potion.triggeredMove.BaseManaGain, chandrelle.currentMana);
            Assert.Empty(GameData.SorceressData.Inventory);
            // Using the item empties both the bag and the slot.
            Assert.Null(slot.item);
            Assert.False(yes.transform.parent.gameObject.activeSelf);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void ClickingLootPutsItInTheBagAndItStaysGoneAfterReload()
        {
            Overworld("flashback_sorceress_2");
            ItemData ring = Item("SilverRing");
            Hero(new Vector2(-12f, 7.5f), true);
            ItemPanel(out _);
            BattleTextDisplayer text = BattleTextDisplayer.instance;
            // The loot sits 2 units to the right of the hero.
            GameObject loot = Clickable("Ring", new Vector3(-10f, 7.5f, 0f));
            loot.SetActive(false);
            Set(loot.AddComponent<OverworldItemInteractable>(), "item", ring);
            // 9001 is the id later looked up in the saved object states.
            loot.AddComponent<OverworldSavedObject>().saveLoadID = 9001;
            loot.SetActive(true);
            Player.Run(30);

            Click(loot.transform.position);

            Assert.Contains(ring, GameData.SorceressData.Inventory);
            Assert.False(loot.activeSelf);
            // Picking up the ring shows a message in the text box.
            Assert.True(text.displaying);
            // The game is saved and loaded back from file, so the checks read the reloaded
            // saveFile and not the live data.
            SaveManager.Save();
            SaveManager.LoadFromFile();
            Assert.False(SaveManager.saveFile.sorceressData.objectStates.Find(x => x.id == "9001").active);
            Assert.Contains("SilverRing", SaveManager.saveFile.sorceressData.inventoryRefs.ConvertAll(x => x.fileName));

            // Back in the area the ring is not there any more.
            Overworld("flashback_sorceress_2");
            // A fresh ring with the same save id is built in the same way.
            GameObject again = Clickable("Ring", new Vector3(-10f, 7.5f, 0f));
            again.SetActive(false);
            Set(again.AddComponent<OverworldItemInteractable>(), "item", ring);
            again.AddComponent<OverworldSavedObject>().saveLoadID = 9001;
            again.SetActive(true);
            Player.Run(3);
            // Within 3 frames the saved inactive state for 9001 switches the new object off.
            Assert.False(again.activeSelf);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        private static ShopItemInteractable ShopItem(ItemData item, float x, DialogueSpeaker keeper)
        {
            GameObject shelf = Clickable(item.name, new Vector3(x, 7.5f, 0f));
            // The shelf stays inactive until its item, keeper and price tag are wired.
            shelf.SetActive(false);
            ShopItemInteractable shopItem = shelf.AddComponent<ShopItemInteractable>();
            Set(shopItem, "item", item);
            Set(shopItem, "shopKeep", keeper);
            GameObject tag = new GameObject("PriceTag");
            tag.transform.SetParent(shelf.transform, false);
            tag.AddComponent<TMPro.TextMeshPro>();
            // The price tag is a TextMeshPro child, which the test finds by searching child
            // components and expects to read the gold value.
            Set(shopItem, "priceTag", tag);
            shelf.SetActive(true);
            return shopItem;
        }

        [Fact]
        public void BuyingFromTheShopTakesGoldAndTheKeeperRefusesWhatThePlayerCannotAfford()
        {
            Overworld("flashback_sorceress_2");
            // With 30 gold the bread at 20 is affordable and the sword at 50 is not.
            GameData.SorceressData.gold = 30;
            Hero(new Vector2(-12f, 7.5f), true);
            ItemPanel(out _);
            GameObject keeperObject = new GameObject("ShopKeep");
            keeperObject.transform.position = new Vector3(-8f, 9f, 0f);
            OverworldDialogue keeper = keeperObject.AddComponent<OverworldDialogue>();
            // The bread shelf stands at x = -10 and the sword shelf at x = -6, both at y = 7.5.
            ShopItemInteractable bread = ShopItem(Item("Bread", goldValue: 20), -10f, keeper);
            ShopItemInteractable sword = ShopItem(Item("GoldenSword", goldValue: 50), -6f, keeper);
            Player.Run(30);
            Assert.Equal("20", bread.GetComponentInChildren<TMPro.TextMeshPro>().text);

            Click(bread.transform.position);
            // 30 - 20 leaves 10 gold.
            Assert.Equal(10, GameData.SorceressData.gold);
            Assert.Contains("Bread", GameData.SorceressData.Inventory.ConvertAll(x => x.name));
            // A bought item's shelf is switched off.
            Assert.False(bread.gameObject.activeSelf);

            Click(sword.transform.position);
            // The sword costs 50, which is more than the 10 gold left, so the gold stays at 10,
            // the sword stays on its shelf and the keeper starts speaking.
            Assert.Equal(10, GameData.SorceressData.gold);
            Assert.DoesNotContain("GoldenSword", GameData.SorceressData.Inventory.ConvertAll(x => x.name));
            Assert.True(sword.gameObject.activeSelf);
            Assert.True(keeper.isSpeaking);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void WalkingIntoAGateWithItsKeyUsesTheKeyAndOpensTheGateForGood()
        {
            Overworld("flashback_sorceress_2");
            ItemData key = Item("RustyKey");
            // The key must already be in the bag before the hero reaches the gate.
            GameData.SorceressData.AddItem(key);
            Hero(new Vector2(-12f, 7.5f), true);
            ItemPanel(out _);
            GameObject gate = new GameObject("Gate");
            // The gate object sits at y = 10 and its trigger volume at y = 9, between the gate and
            // the hero at 7.5.
            gate.transform.position = new Vector3(-12f, 10f, 0f);
            OverworldSavedObject gateObject = gate.AddComponent<OverworldSavedObject>();
            gateObject.saveLoadID = 321;
            GameObject volume = new GameObject("GateVolume");
            volume.transform.position = new Vector3(-12f, 9f, 0f);
            volume.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldGateVolume gateVolume = volume.AddComponent<OverworldGateVolume>();
            // The volume is given the key to look for and the saved gate object to open.
            Set(gateVolume, "keyItem", key);
            Set(gateVolume, "gateObject", gateObject);
            Player.Run(3);

            // EnterDoor is held until the gate object has been switched off.
            Buttons.Hold("EnterDoor");
            Assert.True(Player.RunUntil(() => !gate.activeSelf, 600), string.Join("\n", Player.Errors));
            Buttons.Release("EnterDoor");

            Assert.DoesNotContain(key, GameData.SorceressData.Inventory);
            // Saved state 321 being inactive is what keeps the gate open after a reload.
            Assert.False(GameData.SorceressData.objectStates.Find(x => x.id == "321").active);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        [Fact]
        public void SteppingOnTheTownTeleporterTakesThePartyBackToTown()
        {
            Overworld("flashback_sorceress_2");
            // The flag added here is the same one later set as the teleporter's flagToSetOn.
            GameData.SorceressData.AddFlag("Orb3Found");
            Hero(new Vector2(-12f, 7.5f), true);
            GameObject pad = new GameObject("Teleporter");
            // The pad stays inactive while its animation and settings are wired.
            pad.SetActive(false);
            pad.transform.position = new Vector3(-12f, 9.5f, 0f);
            pad.AddComponent<BoxCollider2D>().isTrigger = true;
            GameObject glow = new GameObject("Glow");
            glow.transform.SetParent(pad.transform, false);
            glow.AddComponent<SpriteRenderer>();
            OverworldTeleporter teleporter = pad.AddComponent<OverworldTeleporter>();
            Set(teleporter, "anim", glow.AddComponent<Animation>());
            Set(teleporter, "toTown", true);
            Set(teleporter, "flagToSetOn", "Orb3Found");
            pad.SetActive(true);
            Player.Run(3);
            // After startup, with Orb3Found set, the pad's trigger must be enabled.
            Assert.True(pad.GetComponent<BoxCollider2D>().enabled);

            Buttons.Hold("EnterDoor");
            // Holding EnterDoor on the pad must load the town scene.
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_1", 1200), string.Join("\n", Player.Errors));
            Buttons.Release("EnterDoor");

            Assert.True(OverworldTeleporter.teleportedFromLastScene);
            Assert.Equal("flashback_sorceress_1", GameData.SorceressData.overworldScene);
            // The position expected for the town scene is (-6.76, 33.73).
            Assert.Equal(new Vector2(-6.76f, 33.73f), GameData.SorceressData.overworldPositions.Find(x => x.scene == "flashback_sorceress_1").position);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        private static OverworldDockVolume Dock(Vector3 position)
        {
            // Builds one dock. The trigger is inactive while it is wired, the board point is 1.5
            // above the dock, and the raft is hidden with a stand point as its child.
            GameObject dock = new GameObject("Dock");
            dock.SetActive(false);
            dock.transform.position = position;
            dock.AddComponent<BoxCollider2D>().isTrigger = true;
            OverworldDockVolume volume = dock.AddComponent<OverworldDockVolume>();
            GameObject board = new GameObject("Board");
            board.transform.position = position + new Vector3(0f, 1.5f, 0f);
            Set(volume, "boardPosition", board.transform);
            GameObject raft = new GameObject("Raft");
            raft.SetActive(false);
            GameObject stand = new GameObject("Stand");
            stand.transform.SetParent(raft.transform, false);
            Set(volume, "raft", raft);
            Set(volume, "raftStandPosition", stand.transform);
            dock.SetActive(true);
            return volume;
        }

        [Fact]
        public void WalkingOntoTheDockWithTheCoinRidesTheRaftToTheOtherDock()
        {
            Overworld("flashback_sorceress_2");
            ItemData coin = Item("FerryCoin");
            GameData.SorceressData.AddItem(coin);
            OverworldPlayerController player = Hero(new Vector2(-12f, 7.5f), true);
            OverworldDockVolume start = Dock(new Vector3(-12f, 9.5f, 0f));
            // The two docks are 10 apart on the same row.
            OverworldDockVolume island = Dock(new Vector3(-2f, 9.5f, 0f));
            Set(start, "coinItem", coin);
            Set(island, "coinItem", coin);
            // The docks point at each other, and only the second one is marked as the island dock.
            Set(start, "destinationDock", island);
            Set(island, "destinationDock", start);
            Set(island, "islandDock", true);
            Player.Run(3);

            Buttons.Hold("EnterDoor");
            // Movement turning off shows that the ride has begun; EnterDoor is released once that
            // happens.
            Assert.True(Player.RunUntil(() => !player.movementEnabled, 600), string.Join("\n", Player.Errors));
            Buttons.Release("EnterDoor");
            // Movement turning back on marks the end of the ride.
            Assert.True(Player.RunUntil(() => player.movementEnabled, 1200), string.Join("\n", Player.Errors));

            // The hero ends at the island dock's board position, no longer parented to anything,
            // and with a solid collider.
            Assert.Equal(island.BoardPosition, (Vector2)player.transform.position);
            Assert.Null(player.transform.parent);
            Assert.False(player.GetComponent<Collider2D>().isTrigger);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }

        /// <summary>The battle scene's manager with Chandrelle, the rows, the text box and the battle UI (its item panel holding one slot).</summary>
        private static BattleManager Battle(out InventorySlotInteractable slot)
        {
            GameObject root = new GameObject("BattleManager");
            // The root stays inactive until the rows, UI and item panel are wired, and is switched
            // on last.
            root.SetActive(false);
            GameObject chandrelle = new GameObject("Chandrelle");
            chandrelle.transform.SetParent(root.transform, false);
            chandrelle.transform.localPosition = new Vector3(-4f, 0f, 0f);
            PlayerBattleUnit unit = Fighter<PlayerBattleUnit>(chandrelle);
            // A sprite for the item the unit holds is set through Set.
            Set(unit, "itemSprite", new GameObject("HeldItem").AddComponent<SpriteRenderer>());
            BattleManager manager = root.AddComponent<BattleManager>();
            foreach (string row in new[] { "playerPos", "enemyPos", "addsPos" })
            {
                GameObject place = new GameObject(row);
                place.transform.SetParent(root.transform, false);
                Set(manager, row, place.AddComponent<SecondaryPosition>());
            }
            Set(manager, "battleTextDisplayer", TextBox());
            BattleUI ui = new GameObject("BattleUI").AddComponent<BattleUI>();
            ui.targetMask = new GameObject("TargetMask").AddComponent<Animator>();
            ui.playerUI = Panel();
            ui.playerUI.gameObject.AddComponent<SecondaryPosition>();
            ui.enemyUI = Panel();
            ui.enemyUI.gameObject.AddComponent<SecondaryPosition>();
            // The move list is empty, so on this turn the item panel is the only source of
            // actions.
            Set(ui.playerUI, "moveButtons", new List<MoveInteractable>());
            GameObject items = new GameObject("ItemPanel");
            // The item panel is activated before the battle root, with its slot at (-6, 2) just
            // below the panel at (-6, 3).
            items.SetActive(false);
            items.transform.position = new Vector3(-6f, 3f, 0f);
            items.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            items.AddComponent<SecondaryPosition>();
            items.AddComponent<ItemUseManager>();
            ui.itemPanel = items.AddComponent<ItemPanelInteractable>();
            GameObject slotObject = Clickable("Slot", new Vector3(-6f, 2f, 0f), items.transform);
            GameObject icon = new GameObject("Icon");
            icon.transform.SetParent(slotObject.transform, false);
            icon.AddComponent<SpriteRenderer>();
            icon.AddComponent<LerpScale>();
            slot = slotObject.AddComponent<InventorySlotInteractable>();
            Set(slot, "itemSprite", icon.GetComponent<SpriteRenderer>());
            Set(ui.itemPanel, "slots", new List<InventorySlotInteractable> { slot });
            Set(ui.itemPanel, "descriptionPanel", new GameObject("ItemDescription"));
            Set(ui.itemPanel, "descriptionText", new GameObject("ItemDescriptionText").AddComponent<TMPro.TextMeshPro>());
            items.SetActive(true);
            Chat();
            root.SetActive(true);
            return manager;
        }

        [Fact]
        public void UsingAPotionOnTheBattleTurnRestoresChandrellesManaAndUsesItUp()
        {
            Overworld("flashback_sorceress_2");
            // EncounterManager is created here because the test later reads EncounterOccurring.
            new GameObject("EncounterManager").AddComponent<EncounterManager>();
            Hero(new Vector2(-12f, 7.5f), true);
            ItemData potion = GameData.SorceressData.Inventory.Find(x => x.ItemId == "ManaPotion");
            GameData.SorceressData.inventoryRefs.Clear();
            // As in the overworld potion test, the potion ends up as the only item in the bag.
            GameData.SorceressData.AddItem(potion);
            UnitInfo chandrelle = GameData.SorceressData.partyData[0];
            chandrelle.currentMana = 20;
            EncounterData data = ScriptableObject.CreateInstance<EncounterData>();
            data.showTwitchMessages = false;
            // The spawn has no prefab yet; the wolf is assigned at 726, after the scene switch.
            EncounterData.EnemySpawn spawn = new EncounterData.EnemySpawn { localPosition = new Vector2(4f, 0f) };
            data.enemyUnits = new List<EncounterData.EnemySpawn> { spawn };
            GameObject slime = new GameObject("Slime");
            slime.transform.position = new Vector3(-12f, 7.5f, 0f);
            slime.AddComponent<BoxCollider2D>().isTrigger = true;
            // The slime's trigger sits on the hero's starting point, so the battle can start
            // without walking.
            slime.AddComponent<OverworldEnemyEncounter>().encounter = data;

            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_battle", 600), string.Join("\n", Player.Errors));
            // The enemy's prefab, kept away from the field.
            GameObject wolf = new GameObject("Wolf");
            wolf.transform.position = new Vector3(100f, 0f, 0f);
            EnemyBattleUnit enemy = Fighter<EnemyBattleUnit>(wolf);
            enemy.info = new UnitInfo { displayedName = "Wolf", maxHealth = 15, currentHealth = 15, hasFixedMoves = true };
            BattleMoveData crush = ScriptableObject.CreateInstance<BattleMoveData>();
            crush.name = "Crush";
            // Crush targets an enemy, cannot crit and deals 1000 damage against the party.
            crush.targets = MoveTargets.Enemy;
            crush.cannotCrit = true;
            crush.BaseDamage = 1000;
            Effect(crush);
            Set(enemy.info, "moves", new List<BattleMoveData> { crush });
            spawn.prefab = wolf;
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            // The camera is placed at z = -10, looking at the battle field.
            cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
            BattleManager manager = Battle(out InventorySlotInteractable slot);
            PlayerBattleUnit hero = manager.GetComponentInChildren<PlayerBattleUnit>(true);
            // The test waits for Chandrelle's turn with the item panel enabled, then checks that
            // the slot shows the potion.
            Assert.True(Player.RunUntil(() => hero.doingTurn && BattleUI.instance.itemPanel.IsEnabled, 1200), string.Join("\n", Player.Errors));
            Assert.Same(potion, slot.item);

            Click(slot.transform.position);
            // Clicking the slot makes the potion's triggered move the hero's current move and uses
            // the item up at once: the slot empties, the bag empties and the panel is disabled.
            Assert.Same(potion.triggeredMove, hero.currentMove);
            Assert.Null(slot.item);
            Assert.Empty(GameData.SorceressData.Inventory);
            Assert.False(BattleUI.instance.itemPanel.IsEnabled);
            // Mana reaches 20 plus the move's BaseManaGain; the failure message shows the mana
            // value actually reached.
            Assert.True(Player.RunUntil(() => chandrelle.currentMana == 20 + potion.triggeredMove.BaseManaGain, 600), chandrelle.currentMana + string.Join("\n", Player.Errors));
            // The wolf's crushing answer ends the battle, the party waking in town.
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "flashback_sorceress_1", 3000), string.Join("\n", Player.Errors));
            // No encounter is still marked as running after the return to town.
            Assert.False(EncounterManager.EncounterOccurring);
            Assert.True(Player.Errors.Count == 0, string.Join("\n----", Player.Errors));
        }
    }
}
