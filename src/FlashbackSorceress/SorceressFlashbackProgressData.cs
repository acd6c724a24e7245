/*
 * Holds the saved progress of the sorceress flashback: party members, item and enchantment
 * references, gold, ankhs, object states, a position entry per scene and a list of progress flags.
 * InitializeData seeds a fresh save with the starting positions, two items and Chandrelle. Later
 * methods index partyData[0] and partyData[1], so they rely on InitializeData and
 * AddSpacemarineToParty having run first. ResetInTown and OnTeleport move positions between the
 * per-scene entries, START_POSITIONS and deathPosition. AddFlag and AddSpacemarineToParty write
 * the save through SaveManager right away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using SaveLoad;

namespace FlashbackSorceress {
    [Serializable]
    public class OverworldObjectState
    {
        public string id;
        public bool active;

        public OverworldObjectState() {}

        public OverworldObjectState(string id, bool active) {
            this.id = id;
            this.active = active;
        }
    }

    [Serializable]
    public class SorceressFlashbackData {
        private const string SCENE_1 = "flashback_sorceress_1";
        private const string SCENE_2 = "flashback_sorceress_2";
        private const string SCENE_3 = "flashback_sorceress_3";
        private const string SCENE_3_PYRAMID = "flashback_sorceress_3_pyramid";
        private const string SCENE_4 = "flashback_sorceress_4";

        /// <summary>
        /// Default spawn point for each scene. InitializeData copies these into overworldPositions,
        /// and ResetInTown reads them back to reset a scene, so a scene missing here would make
        /// that lookup return null.
        /// </summary>
        private readonly List<PositionEntry> START_POSITIONS =
            new List<PositionEntry>() {
                new PositionEntry(SCENE_1, new Vector2(-18f, 0.25f)),
                new PositionEntry(SCENE_2, new Vector2(-12f, 7.5f)),
                new PositionEntry(SCENE_3, new Vector2(-1.1f, -2)),
                new PositionEntry(SCENE_3_PYRAMID, new Vector2(-0.14f, -3.31f)),
                new PositionEntry(SCENE_4, new Vector2(0.35f, -1.3f))
            };

        public List<UnitInfo> partyData = new List<UnitInfo>();
        public List<ScriptableObjectReference> inventoryRefs = new List<ScriptableObjectReference>();
        public List<ScriptableObjectReference> enchantmentRefs = new List<ScriptableObjectReference>();
        public int gold;

        public int ankhs;

        public List<OverworldObjectState> objectStates = new List<OverworldObjectState>();

        public string overworldScene;
        public List<PositionEntry> overworldPositions = new List<PositionEntry>();
        public PositionEntry deathPosition;
        [SerializeField]
        private List<string> progressFlags = new List<string>();

        public PositionEntry OverworldPosition {
            get {
                // Uses the scene Unity has active, not overworldScene, and yields null when that
                // scene has no entry.
                string sceneName = SceneManager.GetActiveScene().name;
                return overworldPositions.Find(x => x.scene == sceneName);
            }
        }

        public bool LazarusUnlocked {
            get {
                return partyData.Count > 1;
            }
        }

        public bool InventoryFull {
            get {
                // Inventory rebuilds the whole item list from references on each read, so this
                // check converts every reference; ten or more items counts as full.
                return Inventory.Count >= 10;
            }
        }

        public List<ItemData> Inventory {
            get {
                return ScriptableObjectReference.ConvertList<ItemData>(inventoryRefs);
            }
        }

        public List<EnchantmentData> Enchantments {
            get {
                return ScriptableObjectReference.ConvertList<EnchantmentData>(enchantmentRefs);
            }
        }

        public void InitializeData() {
            // An empty party marks a fresh save; a loaded save already has Chandrelle, so the
            // seeding is skipped and nothing is duplicated.
            if (partyData.Count == 0) {
                foreach(PositionEntry entry in START_POSITIONS) {
                    // New entries are created because PositionEntry is a class; adding the
                    // START_POSITIONS objects themselves would let later position edits change the
                    // defaults.
                    overworldPositions.Add(new PositionEntry(entry.scene, entry.position));
                }
                AddItem(Resources.Load<ItemData>("Data/FlashbackSorceress/Items/EvilBook"));
                AddItem(Resources.Load<ItemData>("Data/FlashbackSorceress/Items/ManaPotion"));

                UnitInfo partyMemberA = new UnitInfo();
                partyMemberA.displayedName = "Chandrelle";
                partyMemberA.maxHealth = partyMemberA.currentHealth = 200;
                partyMemberA.maxMana = partyMemberA.currentMana = 100;
                partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Tutorial_EtherSplash"));
                partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Tutorial_SummonFrost"));
                partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Tutorial_TwinkleMissile"));
                partyMemberA.SetTalentTree(Resources.Load<TalentTree>("Data/FlashbackSorceress/Talents/TalentTree_Chandrelle"));
                partyData.Add(partyMemberA);
            }
        }

        public void AddFlag(string flag) {
            if (!progressFlags.Contains(flag))
                progressFlags.Add(flag);
            // Saves on every call, even when the flag was already present.
            SaveManager.Save();
        }

        public bool HasFlag(string flag) {
            return progressFlags.Contains(flag);
        }

        public void AddItem(ItemData item) {
            inventoryRefs.Add(new ScriptableObjectReference("Data/FlashbackSorceress/Items/", item));
        }

        public void RemoveItem(ItemData item) {
            // Matches on the asset name and removes only the first matching reference, so one call
            // drops one copy of an item held more than once.
            ScriptableObjectReference result = inventoryRefs.Find(x => x.fileName == item.name);
            inventoryRefs.Remove(result);
        }

        public void AddEnchantment(EnchantmentData enchantment) {
            enchantmentRefs.Add(new ScriptableObjectReference("Data/FlashbackSorceress/Enchantments/", enchantment));
        }

        public bool HasEnchantmentOfType(EnchantmentType type) {
            // Find yields the first matching asset or null, and Unity's implicit object-to-bool
            // conversion turns that into true or false.
            return Enchantments.Find(x => x.type == type);
        }

        public float GetEnchantmentMagnitude(EnchantmentType type) {
            EnchantmentData enchantment = Enchantments.Find(x => x.type == type);
            if (enchantment != null)
                return enchantment.magnitude;
            return 0f;
        }

        public void UpgradeSorceress() {
            // Index 0 is Chandrelle, added by InitializeData; her old moves are discarded before
            // the three upgraded ones are added.
            UnitInfo partyMemberA = partyData[0];
            partyMemberA.moveRefs.Clear();

            partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/VoidZoneSpell"));
            partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/HellStormSpell"));
            partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/BloodPactSpell"));
        }

        public void AddAnkhSpell() {
            UnitInfo partyMemberA = partyData[0];
            // The name check keeps a repeat call from replacing another move. The move at index 1
            // is removed and AnkhStormSpell is appended at the end, so this needs at least two
            // moves.
            if (!partyMemberA.Moves.Find(x => x.name == "AnkhStormSpell")) {
                partyMemberA.RemoveMove(partyMemberA.Moves[1]);
                partyMemberA.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/AnkhStormSpell"));
            }
        }

        public void AddSpacemarineToParty() {
            // Only a one-member party gets Lazarus, so repeated calls never add a second copy.
            if (partyData.Count == 1) {
                UnitInfo partyMemberB = new UnitInfo();
                partyMemberB.displayedName = "Lazarus";
                partyMemberB.maxHealth = partyMemberB.currentHealth = 300;
                partyMemberB.maxMana = partyMemberB.currentMana = 0;
                partyMemberB.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Lazarus_XSlash"));
                partyMemberB.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Lazarus_HoneBlade"));
                partyMemberB.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Lazarus_WideSlash"));
                partyMemberB.SetTalentTree(Resources.Load<TalentTree>("Data/FlashbackSorceress/Talents/TalentTree_Lazarus"));
                partyData.Add(partyMemberB);

                SaveManager.Save();
            }
        }

        public void UpgradeSpacemarine() {
            // Index 1 exists only after AddSpacemarineToParty. The LazarusDarkSword flag added
            // below is what WestAreaDoorVolume checks before sending the player to the void scene.
            UnitInfo partyMemberB = partyData[1];
            partyMemberB.moveRefs.Clear();

            partyMemberB.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Lazarus_Void_Slash"));
            partyMemberB.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Lazarus_Void_Utility"));
            partyMemberB.AddMove(Resources.Load<BattleMoveData>("Data/FlashbackSorceress/Moves/Lazarus_Void_WideSlash"));

            progressFlags.Add("LazarusDarkSword");
        }

        public void SetPartyMemberLevel(int partyIndex, int level) {
            // Experience is ((level - 1) * 10) squared, read from the GameData.SorceressData
            // instance. Level 1 gives 0 and level 3 gives 20 * 20 = 400.
            GameData.SorceressData.partyData[partyIndex].experience = (int)Mathf.Pow((level - 1) * 10, 2);

            // Level 1 has no talent, so the loop starts at 2 and applies the first choice of every
            // level up to the target. Level 3 applies the choice1 talents of levels 2 and 3.
            for (int i = 2; i < level + 1; i++) {
                GameData.SorceressData.partyData[partyIndex].ApplyTalent(GameData.SorceressData.partyData[partyIndex].TalentTree.GetTalentsForLevel(i).choice1);
            }
        }

        public void RestoreHealthAndMana() {
            foreach(UnitInfo info in partyData)
                info.RestoreHealthAndMana();
        }

        public void ResetInTown(bool fromGameOver = true) {
            RestoreHealthAndMana();

            // After a game over in scene 2, deathPosition remembers the scene 2 spot. Scene 2 is
            // then reset to (-12, 7.5), and the player goes to scene 1 at (-2.75, 33.65).
            PositionEntry scenePos = overworldPositions.Find(x => x.scene == overworldScene);
            if (scenePos != null) {
                if (fromGameOver && scenePos.scene != SCENE_1)
                    deathPosition = new PositionEntry(scenePos.scene, scenePos.position);
                scenePos.position = START_POSITIONS.Find(x => x.scene == scenePos.scene).position;
            }

            overworldScene = SCENE_1;
            // A game over and a plain return to town use different spawn points in scene 1.
            overworldPositions.Find(x => x.scene == SCENE_1).position = fromGameOver ? new Vector2(-2.75f, 33.65f) : new Vector2(-6.76f, 33.73f);
        }

        public bool DeathPositionSet() {
            // Both a null entry and an entry with an empty scene name count as no death position.
            return deathPosition != null && !string.IsNullOrEmpty(deathPosition.scene);
        }

        public void OnTeleport() {
            // Expects DeathPositionSet to be true. It writes the remembered spot back into that
            // scene's entry, then clears it so the teleport can be used only once.
            PositionEntry deathEntry = overworldPositions.Find(x => x.scene == deathPosition.scene);
            deathEntry.position = deathPosition.position;
            deathPosition = null;
        }

        [Serializable]
        public class PositionEntry {
            public string scene;
            public Vector2 position;
            /// <summary>
            /// The constructor does not set facing, so it starts at zero.
            /// </summary>
            public Vector2 facing;

            public PositionEntry(string scene, Vector2 position) {
                this.scene = scene;
                this.position = position;
            }
        }
    }
}
