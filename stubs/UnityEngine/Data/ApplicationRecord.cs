// Stand-in support for UnityEngine.Application: what the game asked of the player (quits, opened
// addresses), kept for the host and tests to read.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>Record of Application.Quit and Application.OpenURL calls since the last reset.</summary>
    public static class ApplicationRecord
    {
        private static readonly List<string> urls = new List<string>();

        static ApplicationRecord()
        {
            Player.Resetting += () =>
            {
                QuitCount = 0;
                urls.Clear();
            };
        }

        /// <summary>How many times Application.Quit was called.</summary>
        public static int QuitCount { get; private set; }

        /// <summary>The addresses given to Application.OpenURL, in order.</summary>
        public static IReadOnlyList<string> OpenedUrls
        {
            get { return urls; }
        }

        internal static void NoteQuit()
        {
            QuitCount++;
        }

        internal static void NoteUrl(string url)
        {
            urls.Add(url);
        }
    }
}
