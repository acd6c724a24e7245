/*
 * Keeps the game's save state in one static SaveFile and moves it between memory, a JSON file on
 * disk and the running game. Save copies live data (scene, play time, dialogue repeat counts,
 * character positions) into saveFile and writes it. Load reads the file back and pushes dialogue
 * counts and corrections into the game. ResetSaveFile wipes the save but carries selected
 * collectible progress over. Options are kept separately in PlayerPrefs, and SaveOnQuit is a
 * persistent component that triggers saves and option changes from debug inputs.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FlashbackFPP;

namespace SaveLoad
{
    public class SaveManager
    {
        /// <summary>
        /// The single in-memory save shared by every caller; Save writes from it, Load replaces it,
        /// and ResetSaveFile briefly sets it to null before Load rebuilds it.
        /// </summary>
        public static SaveFile saveFile = new SaveFile();

        /// <summary>
        /// Invoked after each save that reached the file; saves skipped by SaveAllowed do not raise
        /// it.
        /// </summary>
        public static System.Action SavedGame;

        private const string SAVE_FILE_NAME = "/SaveData.hexsave";

        /// <summary>
        /// Time.time of the last save or load; play time accumulates only the interval since this
        /// point.
        /// </summary>
        private static float lastSaveTime;

        /// <summary>
        /// Save does nothing while the current scene is one of these.
        /// </summary>
        private static readonly List<string> DoNotSaveScenes = new List<string>()
            {
                "loading_screen",
                "brightness_tuning",
                "splash_screen",
                "start_screen",
                "end_demo",
                "flashback_text",
                "flashback_sorceress_battle",
                "flashback_survivor_map_battle",
                "fpp_credits",
                "credits_1",
                "credits_2",
                "credits_vallamir",
                "end_credits_video"
            };

        /// <summary>
        /// Environment state ids that ApplyPersistentData keeps across a reset, compared against
        /// the lower-cased state id.
        /// </summary>
        private const string MACHINE_1_ID = "interactable4444";

        private const string MACHINE_2_ID = "interactable44442";

        private const string MACHINE_3_ID = "interactable44443";

        public static string SaveDataPath
        {
            get
            {
                // Steam builds keep saves in a SaveData folder, under persistentDataPath on macOS
                // and next to the data folder elsewhere, and create it on every access if absent;
                // other builds use persistentDataPath directly.
                if (ScriptDefines.STEAM_BUILD)
                {
                    string path;
                    if (Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        path = Application.persistentDataPath + "/SaveData/";
                    }
                    else
                    {
                        path = Application.dataPath + "/../SaveData/";
                    }
                    Directory.CreateDirectory(path);
                    return path;
                }
                return Application.persistentDataPath;
            }
        }

        public static float TimeSinceSaved
        {
            get { return Time.time - lastSaveTime; }
        }

        /// <summary>
        /// Only runs when a save is in memory and the current scene is not excluded.
        /// </summary>
        public static void Save()
        {
            if (SaveAllowed())
            {
                saveFile.sceneId = SceneLoader.CurrentScene;
                // Example: last save at Time.time 100 and now 160 adds 60 seconds; lastSaveTime is
                // then moved to 160, so the next save adds only newer time.
                saveFile.playTime += TimeSinceSaved;
                // Dialogue counts and character placements are gathered only when a
                // CharacterSelector exists; otherwise the values already in saveFile are written
                // unchanged.
                if (CharacterSelector.instance != null)
                {
                    foreach (DialogueEvent e in EventManager.dialogueEvents)
                    {
                        // Updates the stored state with the same saveLoadId, or adds one, so each
                        // event has at most one entry.
                        DialogueEventState eventState = saveFile.dialogueStates.Find(x => x.saveLoadId == e.saveLoadId);
                        if (eventState == null)
                        {
                            eventState = new DialogueEventState();
                            eventState.saveLoadId = e.saveLoadId;
                            saveFile.dialogueStates.Add(eventState);
                        }
                        eventState.repeatCount = e.repeatCount;
                    }
                    saveFile.activeCharacter = CharacterSelector.instance.currentCharacter.type;
                    // Rebuilt from scratch on each save, so a character skipped this time loses
                    // its earlier placement.
                    saveFile.characterRoomPlacements = new List<RoomPlacement>();
                    foreach (Character character in CharacterSelector.instance.Characters)
                    {
                        if (character.currentRoom != null && SaveCharacterRoomPosition(character))
                        {
                            RoomPlacement placement = new RoomPlacement();
                            placement.character = character.type;
                            placement.roomName = character.currentRoom.name;
                            placement.position = character.transform.position;
                            if (character.currentRoom.IsFloor)
                            {
                                // On floor rooms x is clamped to at least -21: a position of (-30,
                                // 2) is stored as (-21, 2).
                                placement.position = new Vector2(Mathf.Max(-21, placement.position.x), placement.position.y);
                            }
                            placement.outside = character.Outside;
                            saveFile.characterRoomPlacements.Add(placement);
                        }
                    }
                }
                SaveToFile();
                SaveManager.lastSaveTime = Time.time;
                if (SavedGame != null)
                {
                    SavedGame();
                }
            }
        }

        /// <summary>
        /// If reading is disabled or no file exists, the save already in memory is kept; it becomes
        /// an empty SaveFile when parsing throws or saveFile was null. Stored dialogue counts and
        /// corrections are then pushed into the game. The play-time clock restarts so time before
        /// loading is not counted.
        /// </summary>
        public static void Load()
        {
            if (ScriptDefines.SAVELOAD_ENABLED)
            {
                LoadFromFile();
            }
            if (saveFile == null)
            {
                saveFile = new SaveFile();
            }
            saveFile.sorceressData.InitializeData();
            ApplyDialogueStates();
            ApplySaveCorrections();
            lastSaveTime = Time.time;
        }

        public static void CreateEmptyFile()
        {
            saveFile = new SaveFile();
            SaveToFile();
        }

        public static void SaveToFile()
        {
            string data = GetJSONFromSaveData();
            // File.Create truncates any existing file, so each write replaces the whole save.
            FileStream file = File.Create(SaveDataPath + SAVE_FILE_NAME);
            using (StreamWriter fileWriter = new StreamWriter(file))
            {
                fileWriter.Write(data);
            }
            file.Close();
        }

        public static string GetJSONFromSaveData()
        {
            string json = JsonUtility.ToJson(saveFile);
            return json;
        }

        /// <summary>
        /// With no file present saveFile is left as it was; a parse exception sets it to null, and
        /// Load then substitutes an empty save.
        /// </summary>
        public static void LoadFromFile()
        {
            if (File.Exists(SaveDataPath + SAVE_FILE_NAME))
            {
                string json = LoadJSONFromFile();
                try 
                {
                    saveFile = JsonUtility.FromJson<SaveFile>(json);
                }
                catch 
                {
                    saveFile = null;
                }
            }
        }

        public static string LoadJSONFromFile()
        {
            string json = string.Empty;
            if (File.Exists(SaveDataPath + SAVE_FILE_NAME))
            {
                FileStream file = File.Open(SaveDataPath + SAVE_FILE_NAME, FileMode.Open);
                using (StreamReader fileReader = new StreamReader(file))
                {
                    json = fileReader.ReadToEnd();
                }
                file.Close();
            }
            return json;
        }

        /// <summary>
        /// Copies persistent progress into a scratch SaveFile, deletes the file and nulls saveFile
        /// so Load builds a fresh one. The progress is copied back unless alsoResetPersistent or
        /// NO_PERSISTENT_SAVEDATA is set. The fresh save is only in memory until the next write.
        /// </summary>
        public static void ResetSaveFile(bool alsoResetPersistent = false)
        {
            // Update these preferences before resetting save
            SaveFile resetFile = new SaveFile();
            ApplyPersistentData(saveFile, resetFile);
            // Reset data in memory and in the save file
            if (File.Exists(SaveDataPath + SAVE_FILE_NAME))
            {
                File.Delete(SaveDataPath + SAVE_FILE_NAME);
            }
            saveFile = null;
            Load();
            if (!alsoResetPersistent && !ScriptDefines.NO_PERSISTENT_SAVEDATA)
            {
                ApplyPersistentData(resetFile, saveFile);
            }
        }

        /// <summary>
        /// machinesCracked and the card lists are cleared and refilled, while the filtered
        /// environment states are appended to whatever toFile already holds.
        /// </summary>
        private static void ApplyPersistentData(SaveFile fromFile, SaveFile toFile)
        {
            toFile.gameComplete = fromFile.gameComplete;
            toFile.sideQuestSaveStates = new List<SaveState>(fromFile.sideQuestSaveStates);
            // Filter environment states for tokens, secret slots, and the respective machines. Leave all others alone
            List<EnvironmentState> savedStates = new List<EnvironmentState>();
            foreach (EnvironmentState state in fromFile.environmentStates)
            {
                // Matching ignores case: a state id "Token_3" is lower-cased to "token_3" and
                // kept, while the machine ids must equal the lower-cased id exactly.
                string stateId = state.stateId.ToLower();
                if (stateId.Contains("token") || stateId.Contains("secretslot") || stateId.Contains("secretwallslot") ||
                    stateId == MACHINE_1_ID || stateId == MACHINE_2_ID || stateId == MACHINE_3_ID)
                {
                    savedStates.Add(state);
                }
            }
            toFile.environmentStates.AddRange(savedStates);
            toFile.tokensFound = fromFile.tokensFound;
            toFile.machinesCracked.Clear();
            toFile.machinesCracked.AddRange(fromFile.machinesCracked);
            // Sorceress data
            toFile.sorceressData.gold = fromFile.sorceressData.gold;
            // Survivor data
            toFile.survivorData.cameraHintShown = fromFile.survivorData.cameraHintShown;
            toFile.survivorData.scrap = fromFile.survivorData.scrap;
            if (fromFile.survivorData.upgradeRefs != null)
            {
                toFile.survivorData.upgradeRefs = new List<ScriptableObjectReference>(fromFile.survivorData.upgradeRefs);
                // Null entries are kept; entries whose file name contains "rockymulti" in any case
                // are dropped from the copy.
                toFile.survivorData.upgradeRefs.RemoveAll(x => x != null && x.fileName.ToLower().Contains("rockymulti"));
            }
            // First person protagonist data
            toFile.fppData.collectedCards.Clear();
            toFile.fppData.collectedCards.AddRange(fromFile.fppData.collectedCards);
            toFile.fppData.readCards.Clear();
            toFile.fppData.readCards.AddRange(fromFile.fppData.readCards);
        }

        public static void SaveGameOptions()
        {
            string json = JsonUtility.ToJson(GameOptions.options);
            PlayerPrefs.SetString("GameOptions", json);
            PlayerPrefs.Save();
        }

        public static void LoadGameOptions()
        {
            // Without stored options GameOptions.options keeps its current values.
            if (!string.IsNullOrEmpty(PlayerPrefs.GetString("GameOptions")))
            {
                string json = PlayerPrefs.GetString("GameOptions");
                GameOptions.options = JsonUtility.FromJson<OptionsSaveData>(json);
            }
        }

        private static void ApplyDialogueStates()
        {
            // Events are re-initialized first so counts land on the current event list; events
            // without a stored state get 0 instead of keeping an earlier count.
            EventManager.Initialize(false);
            foreach (DialogueEvent e in EventManager.dialogueEvents)
            {
                DialogueEventState eventState = saveFile.dialogueStates.Find(x => x.saveLoadId == e.saveLoadId);
                if (eventState != null)
                {
                    e.repeatCount = eventState.repeatCount;
                }
                else
                {
                    e.repeatCount = 0;
                }
            }
        }

        private static void ApplySaveCorrections()
        {
            EnvironmentState doorOpenedState = GameData.GetEnvironmentState("GuestRoom1Door");
            EnvironmentState frameState = GameData.GetEnvironmentState("InnerDoorframeG1");
            // Forces the frame state to false whenever the guest room door state exists and is
            // false, so the two cannot disagree after loading.
            if (frameState != null && doorOpenedState != null && !doorOpenedState.boolVal) 
            {
                frameState.boolVal = false;
            }
        }

        /// <summary>
        /// The active character is always saved and the survivor once its flashback flag is met.
        /// Every character is saved once the space marine flashback flag is met, because that check
        /// has no type test.
        /// </summary>
        private static bool SaveCharacterRoomPosition(Character character)
        {
            // If the character that's currently being played as has to go, we must save their room position!
            if (CharacterSelector.instance.currentCharacter == character)
            {
                return true;
            }
            // You can't play as the survivor in their pre flashback, only their flashback will be saved. Likewise for the space marine. Make sure their position is updated
            if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SurvivorFlashbackStarted) && character.type == Character.Type.Survivor)
            {
                return true;
            }
            if (GameData.ProgressFlagMet(GameData.MainProgressFlag.SpacemarineFlashbackStarted))
            {
                return true;
            }
            return false;
        }

        private static bool SaveAllowed()
        {
            // A null saveFile, as during a reset, also blocks saving.
            return saveFile != null && !DoNotSaveScenes.Contains(SceneLoader.CurrentScene);
        }
    }

    /// <summary>
    /// Survives scene loads and, on each unpaused frame, maps debug inputs to a save, dialogue
    /// speed changes and gamma changes.
    /// </summary>
    public class SaveOnQuit : MonoBehaviour
    {
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }

		private void Update()
		{
            if (InGameOptions.Paused) return;

            if (S6Debug.SaveInputPressed())
			{
				SaveManager.Save();
				Debug.Log("SAVED");
			}
            if (S6Debug.SpeedUpDialoguePressed())
            {
                // dialogueSpeed is an index into DIALOGUE_TIERS clamped to 0..Length-1, so
                // speeding up lowers the index.
                GameOptions.options.dialogueSpeed = Mathf.Max(0, GameOptions.options.dialogueSpeed - 1);
            }
            if (S6Debug.SlowDownDialoguePressed())
            {
                GameOptions.options.dialogueSpeed = Mathf.Min(GameOptions.DIALOGUE_TIERS.Length - 1, GameOptions.options.dialogueSpeed + 1);
            }
            if (S6Debug.IncreaseGammaPressed())
            {
                // Gamma moves in steps of 0.1 and is reapplied through a GammaAdjuster found in
                // the scene.
                GameOptions.options.gamma += 0.1f;
                FindObjectOfType<GammaAdjuster>().RefreshGammaLevel();
            }
            if (S6Debug.DecreaseGammaPressed())
            {
                GameOptions.options.gamma -= 0.1f;
                FindObjectOfType<GammaAdjuster>().RefreshGammaLevel();
            }
		}

        private void OnApplicationQuit()
        {
        }
    }
}
