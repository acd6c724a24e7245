// The start: boots the game as the engine would (the boot scene "loading_screen" with LoadingScene, or a
// scene rooted at the component named on the command line), then runs one frame per line of standard
// input until Application.Quit or the end of the input.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
    public static class Program
    {
        private const string BootComponent = "LoadingScene";
        private const string BootScene = "loading_screen";
        /// <summary>Objects of the boot scene that the boot reads through their static instance.</summary>
        private static readonly string[] BootSceneExtras = { "GammaAdjuster" };

        public static int Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR")))
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(home, ".game-data"));
            }
            string componentName = args.Length > 0 ? args[0] : BootComponent;
            Type type = Scenes.FindComponentType(componentName);
            if (type == null)
            {
                Console.Error.WriteLine("No component named " + componentName + " in the game.");
                return 1;
            }
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
            Scenes.Open(type, type.Name == BootComponent ? BootScene : type.Name, type.Name == BootComponent ? BootSceneExtras : new string[0]);
            return RunInput(Console.In);
        }

        /// <summary>Runs one frame per input line until Application.Quit or the end of the input.</summary>
        public static int RunInput(TextReader input)
        {
            string line;
            while (!Player.QuitRequested && (line = input.ReadLine()) != null)
            {
                Scenes.Apply(line.Trim());
                Player.Frame();
            }
            if (Player.QuitRequested)
            {
                Console.WriteLine("[quit] after frame " + Time.frameCount);
            }
            return 0;
        }
    }
}
