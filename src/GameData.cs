using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Method for accessing data loaded from a save file. 
/// This is used in pairing with SaveLoad functionality to be able to mark various elements of time, 
/// track how many times an event has happened before or how far along the current objective 
/// in various puzzles the player is.
/// </summary>
public class GameData
{
    /// <summary>
    /// Fires whenever a saved progress variable changes within the game data.
    /// Useful for updating some displays when a relevant value has changed in the backend.
    /// </summary>
    public static System.Action ProgressUpdated;

    /// <summary>
    /// True if the player has completed the game at least once in at least one of their save files
    /// </summary>
    public static bool GameCompleted
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.gameComplete;
        }
    }

    public static DialogueHistory DialogueHistory
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.dialogueHistory;
        }
    }

    #region FlashbackData

    /// <summary>
    /// Load and return all fighter-related save data
    /// </summary>
    public static FlashbackFighter.FighterFlashbackData FighterData
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.fighterData;
        }
    }

    /// <summary>
    /// Load and return all sorceress-related save data
    /// </summary>
    public static FlashbackSorceress.SorceressFlashbackData SorceressData
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.sorceressData;
        }
    }

    /// <summary>
    /// Load all survivor-related save data
    /// </summary>
    public static FlashbackSurvivor.SurvivorFlashbackData SurvivorData
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.survivorData;
        }
    }

    /// <summary>
    /// Load all spacemarine-related save data
    /// </summary>
    public static FlashbackSpacemarine.SpacemarineFlashbackData SpacemarineData
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.spacemarineData;
        }
    }

    /// <summary>
    /// Load all fpp-related save data
    /// </summary>
    public static FlashbackFPP.FPPFlashbackData FPPData
    {
        get
        {
            return SaveLoad.SaveManager.saveFile.fppData;
        }
    }

    #endregion

    /// <summary>
    /// Check to see is a dialogue has ever occurred. Often used with ActiveOnFlag or ProgressCharacterOnFlag. 
    /// This can be used for setting main-quest dialogues and events.
    /// </summary>
    /// <param name="eventId"></param>
    /// <returns></returns>
    public static bool DialogueEventOccurred(string eventId)
    {
        // Reads the dialogue list without calling EventManager.Initialize, so it is false until
        // that has loaded.
        DialogueEvent de = EventManager.dialogueEvents.Find(x => x.id == eventId);
        if (de != null && de.repeatCount > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Searches for and returns an enviornment state object that matches the given string ID
    /// </summary>
    /// <param name="stateId">The ID of the state to search</param>
    /// <returns>State object if found, NULL if not </returns>
    public static SaveLoad.EnvironmentState GetEnvironmentState(string stateId)
    {
        return SaveLoad.SaveManager.saveFile.environmentStates.Find(x => x.stateId == stateId);

    }

    /// <summary>
    /// Creates a new state and adds it to the environment state list
    /// </summary>
    /// <param name="stateId">The ID of the state to create</param>
    /// <returns>The newly created state</returns>
    public static SaveLoad.EnvironmentState CreateEnvironmentState(string stateId)
    {
        SaveLoad.EnvironmentState state = new SaveLoad.EnvironmentState();

        state.stateId = stateId;
        SaveLoad.SaveManager.saveFile.environmentStates.Add(state);
        return state;
    }

    /// <summary>
    /// Searches for and returns a flashback state (subclass of save state for flashback-related state) that matches the given string ID
    /// </summary>
    /// <param name="stateId">The ID of the state to find</param>
    /// <returns>State object if found, NULL if not</returns>
    public static SaveLoad.SaveState GetFlashbackState(string stateId)
    {
        return SaveLoad.SaveManager.saveFile.flashbackSaveStates.Find(x => x.stateId == stateId);

    }

    /// <summary>
    /// Creates a new state and adds it to the flashback  state list
    /// </summary>
    /// <param name="stateId">The ID of the state to create</param>
    /// <returns>The newly created state</returns>
    public static SaveLoad.SaveState CreateFlashbackState(string stateId)
    {
        // An EnvironmentState is created even though the list holds SaveState entries.
        SaveLoad.EnvironmentState state = new SaveLoad.EnvironmentState();

        state.stateId = stateId;
        SaveLoad.SaveManager.saveFile.flashbackSaveStates.Add(state);
        return state;
    }


    /// <summary>
    /// Searches for and returns an item state object that matches the given parameters
    /// </summary>
    /// <param name="item">The grabbable item to check</param>
    /// <returns>State object if found, NULL if not </returns>
    public static SaveLoad.ItemPlacement GetItemState(GrabbableObject item)
    {
        return SaveLoad.SaveManager.saveFile.itemPlacements.Find(x => x.itemId == GetItemId(item));

    }

    /// <summary>
    /// Cache an item in the save file
    /// </summary>
    /// <param name="item"></param>
    /// <param name="holder"></param>
    public static void SaveItemState(GrabbableObject item, Character.Type holder)
    {
        SaveLoad.ItemPlacement state = GetItemState(item);

        //Create a new state if necessary
        if (state == null)
        {
            state = new SaveLoad.ItemPlacement();

            SaveLoad.SaveManager.saveFile.itemPlacements.Add(state);
        }

        state.itemId = GetItemId(item);
        state.characterId = holder;
        state.position = item.transform.position;
        state.active = item.gameObject.activeSelf;
        state.activated = !item.Deactivated;

        Room parentRoom = CustomTransform.GetComponentInParent<Room>(item.transform);
        if (parentRoom != null)
            state.roomName = parentRoom.name;
    }

    /// <summary>
    /// Items are keyed by saveLoadID, so two items sharing an ID share one save entry.
    /// </summary>
    private static string GetItemId(GrabbableObject item)
    {
        return item.saveLoadID.ToString() ;
    }

    /// <summary>
    /// Searches for and returns a side quest state that matches the given string ID. If no side quest state is found, create a new one
    /// </summary>
    /// <param name="stateId">The ID of the state to search</param>
    /// <returns>State object if found, otherwise the newly created state</returns>
    public static SaveLoad.SaveState GetSideQuestState(string stateId)
    {
        // A lookup here creates and stores a state when none exists, so even a read adds an entry
        // to the save.
        SaveLoad.SaveState state = SaveLoad.SaveManager.saveFile.sideQuestSaveStates.Find(x => x.stateId == stateId);

        if (state != null)
            return state;
        else
        {
            SaveLoad.SaveState newState = new SaveLoad.SaveState();
            newState.stateId = stateId;
            SaveLoad.SaveManager.saveFile.sideQuestSaveStates.Add(newState);
            return newState;
        }

    }

    /// <summary>
    /// Check to see if the player is continuing the game or if this is their first time playing
    /// </summary>
    /// <returns></returns>
    public static bool IsFirstPlay()
    {
        return !ProgressFlagMet(MainProgressFlag.GameStarted);
    }

    /// <summary>
    /// Marks a specific main tavern progress flag as having been passed
    /// </summary>
    /// <param name="flag"></param>
    public static void SetFlagValue(MainProgressFlag flag, bool saveAfter = true)
    {
        // Adding is idempotent: an already-set flag fires no event and causes no save.
        if (!SaveLoad.SaveManager.saveFile.mainProgression.flags.Contains(flag))
        {
            SaveLoad.SaveManager.saveFile.mainProgression.flags.Add(flag);

            // The event is skipped outside play mode.
            if (ProgressUpdated != null && Application.isPlaying)
            {
                ProgressUpdated();
            }

            //Save file
            if (saveAfter)
                SaveLoad.SaveManager.Save();
        }
    }

    /// <summary>
    /// Returns the integer casting of the flag present within a progress flag id
    /// </summary>
    /// <param name="progressFlag"></param>
    /// <returns></returns>
    public static int GetFlagValue(string progressFlag)
    {
        return (int)GetFlag(progressFlag);
    }

    /// <summary>
    /// Check to see if the main save file has a certain flag
    /// </summary>
    /// <param name="flag"></param>
    /// <returns></returns>
    public static bool ProgressFlagMet(MainProgressFlag flag)
    {
        return SaveLoad.SaveManager.saveFile.mainProgression.flags.Contains(flag);
    }

    /// <summary>
    /// Check to see if the main save file has a certain flag
    /// </summary>
    /// <param name="progressFlag"></param>
    /// <returns></returns>
    public static bool ProgressFlagMet(string progressFlag)
    {
        MainProgressFlag flag;
        try
        {
            flag = (MainProgressFlag)Enum.Parse(typeof(MainProgressFlag), progressFlag);
        }
        catch (System.Exception e)
        {
            Debug.Log("GameData: FLAG NOT FOUND");
            Debug.Log(e.ToString());
            return false;
        }
        return ProgressFlagMet(flag);
    }

    /// <summary>
    /// An unknown name logs and falls back to GameStarted.
    /// </summary>
    static MainProgressFlag GetFlag(string progressFlag)
    {
        try
        {
            return (MainProgressFlag)Enum.Parse(typeof(MainProgressFlag), progressFlag);
        }
        catch (System.Exception e)
        {
            Debug.Log("GameData: FLAG NOT FOUND");
            Debug.Log(e.ToString());
            return MainProgressFlag.GameStarted;
        }
    }

    /// <summary>
    /// Check to see what level the player is on. This is useful 
    /// for educationally charting progress and or displaying to the player.
    /// 
    /// As of 1/28/17 This is a count of how far into the story the player has progressed.
    /// </summary>
    /// <returns></returns>
    public static int GetChapterIndex()
    {
        // Checks go from latest to earliest stage, so the furthest flashback started wins.
        if (ProgressFlagMet(MainProgressFlag.SpacemarineFlashbackStarted))
            return 5;
        if (ProgressFlagMet(MainProgressFlag.SurvivorFlashbackStarted))
            return 4;
        if (ProgressFlagMet(MainProgressFlag.SorceressFlashbackStarted))
            return 3;
        if (ProgressFlagMet(MainProgressFlag.FighterFlashbackStarted))
            return 2;
        if (ProgressFlagMet(MainProgressFlag.PlatformerFlashbackStarted))
            return 1;
        return 0;
    }

    [Serializable]
    public class CharacterProgression
    {
        public CharacterProgression(Character.Type character)
        {
            this.character = character;
        }

        public Character.Type character;
        /// <summary>
        /// Progress starts at 1.
        /// </summary>
        public int progress = 1;
        public int finalProgress;
        
    }

    /// <summary>
    /// Loads and returns character-progression data tied to the current file (avoids reliance on lists and indices).
    /// </summary>
    /// <param name="character"></param>
    /// <returns></returns>
    public static CharacterProgression GetCharacterProgression(Character.Type character)
    {
        // Returns null when the save has no entry for this character.
        return SaveLoad.SaveManager.saveFile.characterProgression.Find(x => x.character == character);
    }

    /// <summary>
    /// Set the progression value for the player-character for the current savefile.
    /// </summary>
    /// <param name="character"></param>
    /// <param name="progress"></param>
    public static void SetCharacterProgression(Character.Type character, int progress)
    {
        CharacterProgression p = GetCharacterProgression(character);

        // Missing characters are skipped silently and no event fires.
        if(p != null)
        {
            p.progress = progress;

            if(ProgressUpdated != null)
            {
                ProgressUpdated();
            }
        }
    }

    /// <summary>
    /// Increment the progression value for the player-character in the current save file.
    /// </summary>
    public static void IncrementCharacterProgression(Character.Type character)
    {
        // This throws when the character has no progression entry, since GetCharacterProgression
        // returns null.
        SetCharacterProgression(character, GetCharacterProgression(character).progress + 1);
    }

    /// <summary>
    /// Data structure to save progress in different character minigames within the save file.
    /// As of 1/24/17, it isn't use in a very meaningful way by the game.
    /// </summary>
    [Serializable]
    public class MainProgression
    {
        public List<MainProgressFlag> flags = new List<MainProgressFlag>();
    }

    //Player will load into a level at some specific point based upon how much of the game they've completed
    public enum MainProgressFlag
    {
        GameStarted, //Character goes into tent

        //Main Tavern
        BreakersFlipped, //Hidden characters appear (Not using this flag but kept it in to keep other flags from moving slots in the enum)
        ElevatorGeneratorCranked, //Character gets key to elevator power (Not using this flag but kept it in to keep other flags from moving slots in the enum)
        ElevatorPowered, //Character loads into one of the guest rooms forward in the game (Not using this flag but kept it in to keep other flags from moving slots in the enum)
        GuestRoom1Unlocked, //Platformer Level 0 unlocked
        GuestRoom2Unlocked, //Platformer Level 1 unlocked
        GuestRoom3Unlocked, //Platformer Level 2 unlocked
        GuestRoom4Unlocked, //Platformer Level 3 unlocked
        LampLit,

        //Platformer Level 0
        PlatformerFlashbackStarted,
        
        //Platformer Level 3
        FighterFlashbackStarted,
        PieGivenToBarkeep,
        KeyInstructionsGiven,
        PieKeyFound,

        //Platformer Level 2
        SorceressFlashbackStarted,
        P1TalkInstructionsGiven,
        VallamirReleased,

        //Platfromer 4
        SurvivorFlashbackStarted,
        HologramsEnabled,
        
        //Platfromer 5
        SpacemarineFlashbackStarted,
        P1TalkedToSpacemarine,
        P1TalkedToFirstPersonProtagonist,
        P1TalkedToFighter,
        P1TalkedToSorceress,
        P1TalkedToSurvivor,

        HeadlampFound,
        ControlRoomUnlocked,

        MachineGunFound,
        FPPFlashbackStarted,
        FrontDoorsRevealed,

        //End 
        FireplaceUnlocked,
        SecretStatueFound,

        None = -1, //No flag required; explicit value so no saved flag moves
    }
}
