// Stand-in for Steamworks.SteamUserStats (Steamworks.NET): stats and achievements, which are unavailable without Steam.
namespace Steamworks
{
    /// <summary>
    /// Stats and achievements. Without a Steam session nothing is requested or stored, every call
    /// reports failure and no achievement is known.
    /// </summary>
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        /// <summary>
        /// Fails; pbAchieved is false.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        /// <summary>
        /// Empty, as Steam answers for an unknown achievement or key.
        /// </summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return string.Empty;
        }
    }
}
