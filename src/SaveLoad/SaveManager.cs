/*
 * Defines the serializable data that makes up a save. SaveFile gathers story flags, dialogue,
 * placements, environment states and per-flashback data, and the small classes below are its list
 * entries. SaveFile's constructor fills every list and nested object, so presets such as those in
 * SaveConfigs can add to them without null checks. OptionsSaveData holds settings with their
 * defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SaveLoad {
  [Serializable]
  public class SaveFile {
    public string sceneId;
    public List<DialogueEventState> dialogueStates;
    public DialogueHistory dialogueHistory;
    public GameData.MainProgression mainProgression;
    public Character.Type activeCharacter;
    public List<RoomPlacement> characterRoomPlacements;
    public List<ItemPlacement> itemPlacements;
    public List<EnvironmentState> environmentStates;

    public int tokensFound;
    public List<string> machinesCracked;
    public List<GameData.CharacterProgression> characterProgression;

    public List<SaveState> flashbackSaveStates;
    public FlashbackFighter.FighterFlashbackData fighterData;
    public FlashbackSorceress.SorceressFlashbackData sorceressData;
    public FlashbackSurvivor.SurvivorFlashbackData survivorData;
    public FlashbackSpacemarine.SpacemarineFlashbackData spacemarineData;
    public FlashbackFPP.FPPFlashbackData fppData;

    public bool gameComplete;
    public List<SaveState> sideQuestSaveStates;

    public float playTime;


    /// <summary>
    /// Gives the scene id an empty string and makes Platformer the active character. tokensFound,
    /// gameComplete and playTime keep their defaults of 0, false and 0.
    /// </summary>
    public SaveFile () {
      sceneId = string.Empty;
      dialogueStates = new List<DialogueEventState>();
      dialogueHistory = new DialogueHistory();
      mainProgression = new GameData.MainProgression();
      activeCharacter = Character.Type.Platformer;
      characterRoomPlacements = new List<RoomPlacement>();
      itemPlacements = new List<ItemPlacement>();
      environmentStates = new List<EnvironmentState>();
      machinesCracked = new List<string>();
      // One progression entry for each of the six types listed; Character.Type.Other gets none.
      characterProgression = new List<GameData.CharacterProgression>() {
        new GameData.CharacterProgression(Character.Type.Spacemarine),
        new GameData.CharacterProgression(Character.Type.FirstPersonProtagonist),
        new GameData.CharacterProgression(Character.Type.Fighter),
        new GameData.CharacterProgression(Character.Type.Sorceress),
        new GameData.CharacterProgression(Character.Type.Platformer),
        new GameData.CharacterProgression(Character.Type.Survivor)
      };
      flashbackSaveStates = new List<SaveState>();
      fighterData = new FlashbackFighter.FighterFlashbackData();
      sorceressData = new FlashbackSorceress.SorceressFlashbackData();
      survivorData = new FlashbackSurvivor.SurvivorFlashbackData();
      spacemarineData = new FlashbackSpacemarine.SpacemarineFlashbackData();
      fppData = new FlashbackFPP.FPPFlashbackData();
      sideQuestSaveStates = new List<SaveState>();
    }
  }


  [Serializable]
  public class OptionsSaveData {
    public float gamma;
    public bool skippableDialogue;
    public Language language;
    /// <summary>
    /// Field initializers supply these defaults, while gamma and skippableDialogue stay at 0 and
    /// false.
    /// </summary>
    public int dialogueSpeed = 3;
    public float audioVolume = 1;
    public float mouseSensitivity = 1.65f;
    public bool noiseEffectEnabled = true;
  }


  [Serializable]
  public class DialogueEventState {
    public int saveLoadId;
    public int repeatCount;
  }


  [Serializable]
  public class RoomPlacement {
    public Character.Type character;
    public string roomName;
    public Vector2 position;
    public bool outside;
  }


  [Serializable]
  public class ItemPlacement {
    public string itemId;
    public Vector2 position;
    public string roomName;
    /// <summary>
    /// With these defaults, a placement built without setting them belongs to Character.Type.Other
    /// and is active and activated, as in HideKitchenKey until its active flag is cleared.
    /// </summary>
    public Character.Type characterId = Character.Type.Other;
    public bool active = true;
    public bool activated = true;
  }


  [Serializable]
  public class EnvironmentState : SaveState { }


  [Serializable]
  public class SaveState {
    /// <summary>
    /// One record with a string id and bool, int and string slots. Each user reads the slot it
    /// needs, as SaveConfigs sets boolVal or intVal per state.
    /// </summary>
    public string stateId;
    public bool boolVal;
    public int intVal;
    public string stringVal;
  }
}
