/*
 * Builds debug save files that jump straight to chosen points in the story. Each preset writes
 * flags, room and item placements and environment states into SaveManager.saveFile. Every preset
 * reaches ConfigCommon, either directly or through a chain of earlier presets, so it starts from a
 * reset save and layers its own changes on top. The base call must therefore come first, or it
 * would wipe the changes that follow it. PostGame and ResetHeadlamp never reset and only edit the
 * save file already loaded.
 */
using System;
using System.Collections.Generic;
using FlashbackFighter;
using FlashbackFPP;
using FlashbackSorceress;
using FlashbackSpacemarine;
using FlashbackSurvivor;
using UnityEngine;

namespace SaveLoad {
public class SaveConfigs : MonoBehaviour {
  /// <summary>
  /// Item ids in the save are strings, so these constants are compared with ItemPlacement.itemId by
  /// string equality, as in the Find calls below.
  /// </summary>
  private const string LANTERN_SAVE_ID = "65";
  private const string KITCHEN_KEY_SAVE_ID = "147";
  private const string LAB_KEY_SAVE_ID = "234";
  /// <summary>
  /// Unlike the numeric ids, this state id carries a name prefix. PostSorceressFlashback builds
  /// "Wardrobe" + 87475986, which gives "Wardrobe87475986", a different state from this one.
  /// </summary>
  private const string WARDROBE_SAVE_ID = "Wardrobe87475989";


#region Debug Save Configuration
	/// <summary>
	/// Shared base for nearly all presets: it calls ResetSaveFile(false), puts the player in
	/// "scene1" and marks the opening elevator steps as done. Anything written before a call to
	/// this is lost.
	/// </summary>
	public static void ConfigCommon () {
		SaveManager.ResetSaveFile(false);
		SaveManager.saveFile.sceneId = "scene1";
		GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.ElevatorGeneratorCranked, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.ElevatorPowered, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.KeyInstructionsGiven, true);
		EnvironmentState elevatorGeneratorState = GameData.CreateEnvironmentState("_ElevatorGenerator");
		elevatorGeneratorState.boolVal = true;
	}


	public static void PrePlatformerFlashback () {
		ConfigCommon();
		SaveManager.saveFile.activeCharacter = Character.Type.Platformer;
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Platformer;
		placement.roomName = "SECOND FLOOR";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
	}


	/// <summary>
	/// Leaves the kitchen key active and assigned to the Platformer on the first floor. It also
	/// places the Platformer in the crawlspace with the flashback-started flag set.
	/// </summary>
	public static void PostPlatformerFlashback () {
		ConfigCommon();
		MarkButlerSeen(2);
		MarkButlerSeen(3);
		SaveManager.saveFile.activeCharacter = Character.Type.Platformer;
		ItemPlacement keyPlacement = new ItemPlacement();
		keyPlacement.itemId = KITCHEN_KEY_SAVE_ID;
		keyPlacement.active = true;
		keyPlacement.characterId = Character.Type.Platformer;
		keyPlacement.roomName = "FIRST FLOOR";
		SaveManager.saveFile.itemPlacements.Add(keyPlacement);
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Platformer;
		placement.position = new Vector2(-4, -33.5f);
		placement.roomName = "SECOND FLOOR CRAWLSPACE";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
		GameData.SetFlagValue(GameData.MainProgressFlag.PlatformerFlashbackStarted, true);
	}


	/// <summary>
	/// MarkButlerSeen runs after PostPlatformerFlashback, whose ConfigCommon call resets the save
	/// file, so appearances 6 and 1 stay marked.
	/// </summary>
	public static void PieMaking () {
		PostPlatformerFlashback();
		MarkButlerSeen(6);
		MarkButlerSeen(1);
		// HideKitchenKey appends a second placement with the kitchen key id rather than editing
		// the active one that PostPlatformerFlashback added, so the list then holds two entries
		// for id "147".
		HideKitchenKey();
		// Clearing drops the crawlspace placement set by PostPlatformerFlashback, which leaves no
		// character room placement at all.
		SaveManager.saveFile.characterRoomPlacements.Clear();
	}


	/// <summary>
	/// Rebuilds from ConfigCommon instead of chaining from PieMaking, so it repeats the butler
	/// markers and key hiding itself. Of the butler ids used in this file, only 5 is left unset
	/// here.
	/// </summary>
	public static void PreFighterFlashback () {
		ConfigCommon();
		HideKitchenKey();
		MarkButlerSeen(4);
		MarkButlerSeen(6);
		MarkButlerSeen(1);
		MarkButlerSeen(2);
		MarkButlerSeen(3);
		SaveManager.saveFile.activeCharacter = Character.Type.Fighter;
		ItemPlacement pieFinder = new ItemPlacement();
		pieFinder.active = true;
		pieFinder.characterId = Character.Type.Fighter;
		pieFinder.roomName = "FIRST FLOOR";
		pieFinder.itemId = "38";
		// PostFighterFlashback later looks up this item "38" entry by id and moves it, so a change
		// to the id here must be made there too.
		SaveManager.saveFile.itemPlacements.Add(pieFinder);
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Fighter;
		placement.position = new Vector2(-4.2f, 7.97f);
		placement.roomName = "GUEST ROOM #2";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
		GameData.SetFlagValue(GameData.MainProgressFlag.PlatformerFlashbackStarted, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.PieGivenToBarkeep, true);
	}


	public static void PostFighterFlashback () {
		PreFighterFlashback();
		GameData.SetFlagValue(GameData.MainProgressFlag.FighterFlashbackStarted, true);
		UnlockKitchen();
		// List.Find returns the first placement with id "38", or null if PreFighterFlashback no
		// longer adds one, in which case the next line would throw.
		ItemPlacement pieFinder =
			SaveManager.saveFile.itemPlacements.Find(x => x.itemId == "38");
		// Reassigns the item from the Fighter to Character.Type.Other and gives it a fixed spot in
		// GUEST ROOM #2, the room where PreFighterFlashback put the Fighter.
		pieFinder.characterId = Character.Type.Other;
		pieFinder.position = new Vector2(-7.95f, 8.23f);
		pieFinder.roomName = "GUEST ROOM #2";
	}


	public static void MidFighterFlashback () {
		PostFighterFlashback();
		// Each patch is loaded from Resources by path, so the three paths must match assets under
		// a Resources folder for AddPatch to receive them.
		GameData.FighterData.AddPatch(
			Resources.Load<PatchData>("Data/FlashbackFighter/Patches/StuddedGloves"));
		GameData.FighterData.AddPatch(
			Resources.Load<PatchData>("Data/FlashbackFighter/Patches/SteeltoedBoots"));
		GameData.FighterData.AddPatch(
			Resources.Load<PatchData>("Data/FlashbackFighter/Patches/ComboMaster"));
	}


	/// <summary>
	/// Standalone preset that does not chain from the fighter presets and sets their flags itself.
	/// It unlocks the kitchen, marks butler appearances 1 to 4 and 6, and puts the Sorceress on the
	/// cellar floor with the lantern and lab key assigned to her.
	/// </summary>
	public static void Laboratory () {
		ConfigCommon();
		UnlockKitchen();
		HideKitchenKey();
		MarkButlerSeen(1);
		MarkButlerSeen(2);
		MarkButlerSeen(3);
		MarkButlerSeen(4);
		MarkButlerSeen(6);
		GameData.SetFlagValue(GameData.MainProgressFlag.PlatformerFlashbackStarted, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.FighterFlashbackStarted, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.PieKeyFound, true);
		SaveManager.saveFile.activeCharacter = Character.Type.Sorceress;
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Sorceress;
		placement.position = new Vector2(7.25f, 0);
		placement.roomName = "CELLAR FLOOR";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
		ItemPlacement itemPlacement = new ItemPlacement();
		itemPlacement.active = true;
		itemPlacement.characterId = Character.Type.Sorceress;
		itemPlacement.roomName = "CELLAR FLOOR";
		itemPlacement.itemId = LANTERN_SAVE_ID;
		SaveManager.saveFile.itemPlacements.Add(itemPlacement);
		ItemPlacement labKeyPlacement = new ItemPlacement();
		labKeyPlacement.active = true;
		labKeyPlacement.characterId = Character.Type.Sorceress;
		labKeyPlacement.roomName = "CELLAR FLOOR";
		labKeyPlacement.itemId = LAB_KEY_SAVE_ID;
		SaveManager.saveFile.itemPlacements.Add(labKeyPlacement);
		EnvironmentState wardropeState = new EnvironmentState();
		wardropeState.stateId = WARDROBE_SAVE_ID;
		wardropeState.intVal = 2;
		SaveManager.saveFile.environmentStates.Add(wardropeState);
		EnvironmentState holeState = GameData.CreateEnvironmentState("TeleporterDropEvent244");
		holeState.intVal = int.MaxValue;
	}


	public static void PostSorceressFlashback () {
		Laboratory();
		UnlockCellar();
		MarkButlerSeen(5);
		// Relies on Laboratory having added the lab key placement. Find hands back that same
		// object, so editing it here changes the entry already in the list.
		ItemPlacement keyPlacement = SaveManager.saveFile.itemPlacements.Find(x => x.itemId == LAB_KEY_SAVE_ID);
		keyPlacement.characterId = Character.Type.Other;
		keyPlacement.active = false;
		GameData.SetFlagValue(GameData.MainProgressFlag.SorceressFlashbackStarted, true);
		// Drops the cellar-floor placement from Laboratory before placing the Sorceress in the
		// laboratory, so only one placement remains.
		SaveManager.saveFile.characterRoomPlacements.Clear();
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Sorceress;
		placement.position = new Vector2(18.7f, 0);
		placement.roomName = "CELLAR LABORATORY";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
		EnvironmentState labLightSwitch1State = GameData.CreateEnvironmentState("LabLightSwitch1");
		labLightSwitch1State.boolVal = true;
		EnvironmentState labLightSwitch2State = GameData.CreateEnvironmentState("LabLightSwitch2");
		labLightSwitch2State.boolVal = true;
		EnvironmentState labLightSwitch3State = GameData.CreateEnvironmentState("LabLightSwitch3");
		labLightSwitch3State.boolVal = true;
		EnvironmentState cauldronState = GameData.CreateEnvironmentState("Cauldron");
		cauldronState.boolVal = true;
		cauldronState.intVal = 3;
		EnvironmentState monaLisaState = GameData.CreateEnvironmentState("Wardrobe" + 87475986);
		monaLisaState.intVal = 2;
	}


	/// <summary>
	/// Skips past the Sorceress tutorial inside the flashback scene by upgrading the Sorceress,
	/// raising party member 0 to level 2 and setting the first overworld position to (0, 30).
	/// </summary>
	public static void SorceressFlashbackPostTutorial () {
		PostSorceressFlashback();
		SaveManager.saveFile.sceneId = "flashback_sorceress_1";
		var s = GameData.SorceressData;
		s.UpgradeSorceress();
		s.SetPartyMemberLevel(0, 2);
		s.AddFlag("TutorialComplete");
		s.overworldPositions[0].position = new Vector2(0,30);
		// The book is removed only if it is present, so the preset works whether or not the
		// inventory holds it.
		ItemData bookItem = GameData.SorceressData.Inventory.Find(x => x.ItemId == "EvilBook");
		if (bookItem != null) {
			GameData.SorceressData.RemoveItem(bookItem);
		}
		OverworldObjectState cabinState = new OverworldObjectState("5", false);
		GameData.SorceressData.objectStates.Add(cabinState);
		OverworldObjectState wallState = new OverworldObjectState("101", false);
		GameData.SorceressData.objectStates.Add(wallState);
		OverworldObjectState blockState = new OverworldObjectState("66", false);
		GameData.SorceressData.objectStates.Add(blockState);
	}


	/// <summary>
	/// Extends the post-tutorial state with the Spacemarine in the party and party members 0 and 1
	/// at level 3. It also adds orb, biker and bike flags, 36 ankhs and a run of object states set
	/// to false.
	/// </summary>
	public static void SorceressFlashbackShip () {
		SorceressFlashbackPostTutorial();
		GameData.SorceressData.AddSpacemarineToParty();
		GameData.SorceressData.UpgradeSpacemarine();
		GameData.SorceressData.SetPartyMemberLevel(0, 3);
		GameData.SorceressData.SetPartyMemberLevel(1, 3);
		GameData.SorceressData.AddFlag("Orb1Found");
		GameData.SorceressData.AddFlag("Orb2Found");
		OverworldObjectState startWarpState = new OverworldObjectState("112233", false);
		GameData.SorceressData.objectStates.Add(startWarpState);
		OverworldObjectState dockGateState = new OverworldObjectState("499", false);
		GameData.SorceressData.objectStates.Add(dockGateState);
		OverworldObjectState megaTentacleChestState = new OverworldObjectState("4993", false);
		GameData.SorceressData.objectStates.Add(megaTentacleChestState);
		OverworldObjectState kingTentacleChestState = new OverworldObjectState("54602", false);
		GameData.SorceressData.objectStates.Add(kingTentacleChestState);
		OverworldObjectState cryoChamberState = new OverworldObjectState("546021", false);
		GameData.SorceressData.objectStates.Add(cryoChamberState);
		GameData.SorceressData.ankhs = 36;
		GameData.SorceressData.AddFlag("BikerSaved");
		GameData.SorceressData.AddFlag("JackalSpokenTo");
		GameData.SorceressData.AddFlag("BikeUnlocked");
		OverworldObjectState nodeChestState = new OverworldObjectState("14314", false);
		GameData.SorceressData.objectStates.Add(nodeChestState);
		OverworldObjectState gateRedButtonState = new OverworldObjectState("745847", false);
		GameData.SorceressData.objectStates.Add(gateRedButtonState);
		OverworldObjectState minotaurChestState = new OverworldObjectState("60046005", false);
		GameData.SorceressData.objectStates.Add(minotaurChestState);
		OverworldObjectState castleGreenButtonState = new OverworldObjectState("594128", false);
		GameData.SorceressData.objectStates.Add(castleGreenButtonState);
		OverworldObjectState templeChestState = new OverworldObjectState("4820", false);
		GameData.SorceressData.objectStates.Add(templeChestState);
		OverworldObjectState hobbitChestState = new OverworldObjectState("8153", false);
		GameData.SorceressData.objectStates.Add(hobbitChestState);
	}


	/// <summary>
	/// Unlike SurvivorSecondFloor, this clears room placements and adds none, and it does not set
	/// HologramsEnabled.
	/// </summary>
	public static void SurvivorFirstFloor () {
		PostSorceressFlashback();
		GameData.SetFlagValue(GameData.MainProgressFlag.VallamirReleased, true);
		SaveManager.saveFile.characterRoomPlacements.Clear();
		SaveManager.saveFile.activeCharacter = Character.Type.Survivor;
	}


	public static void SurvivorSecondFloor () {
		PostSorceressFlashback();
		GameData.SetFlagValue(GameData.MainProgressFlag.HologramsEnabled, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.VallamirReleased, true);
		SaveManager.saveFile.activeCharacter = Character.Type.Survivor;
		SaveManager.saveFile.characterRoomPlacements.Clear();
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Survivor;
		placement.position = new Vector2(11.5f, 0);
		placement.roomName = "SECOND FLOOR";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
	}


	/// <summary>
	/// Matches SurvivorSecondFloor except for the Survivor's placement, which is here in THE ATTIC
	/// at (-2.6, 0).
	/// </summary>
	public static void PreSurvivorFlashback () {
		PostSorceressFlashback();
		GameData.SetFlagValue(GameData.MainProgressFlag.HologramsEnabled, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.VallamirReleased, true);
		SaveManager.saveFile.activeCharacter = Character.Type.Survivor;
		SaveManager.saveFile.characterRoomPlacements.Clear();
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Survivor;
		placement.position = new Vector2(-2.6f, 0f);
		placement.roomName = "THE ATTIC";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
	}
	

	/// <summary>
	/// Chains from PostSurvivorFlashback, declared further down. The survivor presets stack, so
	/// progressFlags grow with each stage: 3 flags here, 5 after SurvivorFlashbackBossRush and 9
	/// after SurvivorFlashbackHardcore. sceneId and the overworld node are overwritten by the
	/// latest stage.
	/// </summary>
	public static void SurvivorFlashbackAliens () {
		PostSurvivorFlashback();
		SaveManager.saveFile.sceneId = "flashback_survivor_map";
		var s = GameData.SurvivorData;
		s.overworldFacing = Facing.Down;
		s.overworldNodeId = 5;
		string[] progressFlags =
			{"Part1Complete", "flashback_survivor_1", "flashback_survivor_2"};
		s.progressFlags.AddRange(progressFlags);
	}


	public static void SurvivorFlashbackBossRush () {
		SurvivorFlashbackAliens();
		SaveManager.saveFile.sceneId = "flashback_survivor_5";
		var s = GameData.SurvivorData;
		s.overworldFacing = Facing.Up;
		s.overworldNodeId = 54;
		string[] progressFlags =
			{"flashback_survivor_3", "flashback_survivor_4"};
		s.progressFlags.AddRange(progressFlags);
	}


	public static void SurvivorFlashbackHardcore () {
		SurvivorFlashbackBossRush();
		SaveManager.saveFile.sceneId = "flashback_survivor_8";
		string[] progressFlags =
			{"flashback_survivor_5", "flashback_survivor_6", "flashback_survivor_7", "HardcoreModeStarted"};
		GameData.SurvivorData.progressFlags.AddRange(progressFlags);
	}


	/// <summary>
	/// Adds the survivor-started flag and marks Rocky hologram events 40747 to 40749 on top of
	/// PreSurvivorFlashback, keeping its attic placement.
	/// </summary>
	public static void PostSurvivorFlashback () {
		PreSurvivorFlashback();
		GameData.SetFlagValue(GameData.MainProgressFlag.SurvivorFlashbackStarted, true);
		MarkRockySeen(40747);
		MarkRockySeen(40748);
		MarkRockySeen(40749);
	}


	public static void SpacemarineFirstFloor () {
		PostSurvivorFlashback();
		SaveManager.saveFile.activeCharacter = Character.Type.Spacemarine;
	}


	public static void PreSpacemarineFlashback () {
		SpacemarineFirstFloor();
		GameData.SetFlagValue(GameData.MainProgressFlag.MachineGunFound, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.ControlRoomUnlocked, true);
		// Added without clearing, so the list now holds both the Survivor's attic placement and
		// this kitchen placement.
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Spacemarine;
		placement.position = new Vector2(-9.5f, 0);
		placement.roomName = "KITCHEN ROOM";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
	}


	/// <summary>
	/// Builds on PostSpacemarineFlashback, not PreSpacemarineFlashback, then appends a scene state
	/// read from a DebugSceneStateContainer asset. Resources.Load returns null when no asset of
	/// that type sits at the path, so the asset must exist there.
	/// </summary>
	public static void SpacemarinePostFirefight () {
		PostSpacemarineFlashback();
		DebugSceneStateContainer state =
			Resources.Load<DebugSceneStateContainer>("Data/FlashbackSpacemarine/SceneState_Scene1_ChapterSelect");
		GameData.SpacemarineData.sceneStates.Add(state.state);
	}


	/// <summary>
	/// Sets the same flags as PreSpacemarineFlashback plus SpacemarineFlashbackStarted, and places
	/// the Spacemarine on the first floor at (-15, 0) instead of the kitchen.
	/// </summary>
	public static void PostSpacemarineFlashback () {
		SpacemarineFirstFloor();
		GameData.SetFlagValue(GameData.MainProgressFlag.MachineGunFound, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.ControlRoomUnlocked, true);
		GameData.SetFlagValue(GameData.MainProgressFlag.SpacemarineFlashbackStarted, true);
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.Spacemarine;
		placement.position = new Vector2(-15, 0);
		placement.roomName = "FIRST FLOOR";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
	}


	public static void FPPFirstFloor () {
		PostSpacemarineFlashback();
		SaveManager.saveFile.activeCharacter = Character.Type.FirstPersonProtagonist;
	}


	public static void FPPCabin () {
		FPPFirstFloor();
		GameData.SetFlagValue(GameData.MainProgressFlag.FrontDoorsRevealed, true);
		RoomPlacement placement = new RoomPlacement();
		placement.character = Character.Type.FirstPersonProtagonist;
		placement.position = new Vector2(53, 0);
		placement.roomName = "CABIN";
		SaveManager.saveFile.characterRoomPlacements.Add(placement);
	}


	/// <summary>
	/// Edits the scene state returned by GetSceneState, marking the room reached and setting
	/// phaseIndex to 2.
	/// </summary>
	public static void FPPLaunchParty () {
		FPPCabin();
		SaveManager.saveFile.sceneId = "flashback_firstpersonprotagonist_2";
		var flashbackSaveState = GameData.FPPData.GetSceneState("flashback_firstpersonprotagonist_2");
		flashbackSaveState.reachedRoom = true;
		flashbackSaveState.phaseIndex = 2;
	}


	/// <summary>
	/// Does not reset the save. It only sends the player to "scene1" and, if a first-person
	/// protagonist placement exists, moves it to the cabin at (53, 0), the spot FPPCabin uses.
	/// </summary>
	public static void PostGame () {
		SaveManager.saveFile.sceneId = "scene1";
		RoomPlacement placement = SaveManager.saveFile.characterRoomPlacements.Find(
			x => x.character == Character.Type.FirstPersonProtagonist
		);
		if (placement != null) {
			placement.position = new Vector2(53, 0);
			placement.roomName = "CABIN";
		}
	}


	/// <summary>
	/// Removes the lantern placement only when the Survivor holds it. Find returns the first match,
	/// so at most one entry is removed per call.
	/// </summary>
	public static void ResetHeadlamp () {
		ItemPlacement lanternPlacement =
			SaveManager.saveFile.itemPlacements.Find(x => x.itemId == LANTERN_SAVE_ID);
		if (lanternPlacement != null && lanternPlacement.characterId == Character.Type.Survivor) {
			SaveManager.saveFile.itemPlacements.Remove(lanternPlacement);
		}
	}


	#endregion


	/// <summary>
	/// Builds the id by interpolation, so 40747 becomes "RockyHologramEvent40747", and sets intVal
	/// to int.MaxValue, as MarkButlerSeen does for "ButlerAppearance" ids.
	/// </summary>
	private static void MarkRockySeen (int appearanceId) {
		EnvironmentState rockySeenState = GameData.CreateEnvironmentState($"RockyHologramEvent{appearanceId}");
		rockySeenState.intVal = int.MaxValue;
	}


	private static void MarkButlerSeen (int appearanceId) {
		EnvironmentState butlerSeenState = GameData.CreateEnvironmentState($"ButlerAppearance{appearanceId}");
		butlerSeenState.intVal = int.MaxValue;
	}


	/// <summary>
	/// Appends an inactive placement for the kitchen key. characterId keeps the ItemPlacement
	/// default Character.Type.Other, and no room is set.
	/// </summary>
	private static void HideKitchenKey () {
		ItemPlacement placement = new ItemPlacement();
		placement.itemId = KITCHEN_KEY_SAVE_ID;
		placement.active = false;
		SaveManager.saveFile.itemPlacements.Add(placement);
	}


	/// <summary>
	/// Sets the kitchen door and doorframe states false and the kitchen generator true, then adds
	/// an inactive placement for item "85".
	/// </summary>
	private static void UnlockKitchen () {
		EnvironmentState kitchenDoorState = GameData.CreateEnvironmentState("KitchenDoor");
		kitchenDoorState.boolVal = false;
		EnvironmentState kitchenDoorframeState = GameData.CreateEnvironmentState("InnerDoorframeKitchen");
		kitchenDoorframeState.boolVal = false;
		EnvironmentState generatorState = GameData.CreateEnvironmentState("_KitchenGenerator");
		generatorState.boolVal = true;
		ItemPlacement keyPlacement = new ItemPlacement();
		// ItemPlacement is a class, so fields set after Add still change the entry in the list.
		SaveManager.saveFile.itemPlacements.Add(keyPlacement);
		keyPlacement.itemId = "85";
		keyPlacement.active = false;
	}


	private static void UnlockCellar () {
		EnvironmentState labDoorState = GameData.CreateEnvironmentState("LaboratoryDoor");
		labDoorState.boolVal = false;
	}
}
}
