// Stand-in for UnityEngine.Application: data folders under GAME_DATA_DIR, platform and language
// answers, frame rate setting, and Quit/OpenURL recorded for the host and tests.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>Facts about the running player and requests to it.</summary>
    public static class Application
    {
        /// <summary>Environment variable naming the folder that holds the game's data folders.</summary>
        private const string DataDirVariable = "GAME_DATA_DIR";

        private static int frameRate = -1;

        static Application()
        {
            StandIn.Player.Resetting += () => frameRate = -1;
        }

        /// <summary>Writable per-user folder: $GAME_DATA_DIR/persistent, created on use.</summary>
        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        /// <summary>The game's data folder: $GAME_DATA_DIR/data, created on use.</summary>
        public static string dataPath
        {
            get { return Folder("data"); }
        }

        /// <summary>Always true: the game's code only runs in play.</summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>Always false: this is a player, not the editor.</summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>The player platform of the machine's operating system.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>The user's language; English here.</summary>
        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        /// <summary>The frame rate asked for (-1: platform default); kept only, frames are fixed steps.</summary>
        public static int targetFrameRate
        {
            get { return frameRate; }
            set { frameRate = value; }
        }

        /// <summary>The game's version string.</summary>
        public static string version
        {
            get { return "1.0"; }
        }

        /// <summary>Asks the player to end: sets Player.QuitRequested and records the call.</summary>
        public static void Quit()
        {
            StandIn.ApplicationRecord.NoteQuit();
            StandIn.Player.QuitRequested = true;
        }

        /// <summary>Records the address; nothing is opened.</summary>
        public static void OpenURL(string url)
        {
            StandIn.ApplicationRecord.NoteUrl(url);
        }

        /// <summary>A folder under $GAME_DATA_DIR (or ~/.game-standin), read afresh and created each time.</summary>
        private static string Folder(string name)
        {
            string root = Environment.GetEnvironmentVariable(DataDirVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-standin");
            }
            string path = Path.GetFullPath(Path.Combine(root, name));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
