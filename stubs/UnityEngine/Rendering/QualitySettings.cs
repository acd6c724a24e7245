// Stand-in for UnityEngine.QualitySettings: three quality levels (Low, Medium, High), High current.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly string[] levelNames = { "Low", "Medium", "High" };
        private static int level = levelNames.Length - 1;

        static QualitySettings()
        {
            Player.Resetting += () => level = levelNames.Length - 1;
        }

        public static string[] names
        {
            get { return (string[])levelNames.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        /// <summary>Sets the level, clamped to the levels that exist.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Math.Max(0, Math.Min(levelNames.Length - 1, index));
        }
    }
}
