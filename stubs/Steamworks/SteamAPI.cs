// Stand-in for Steamworks.SteamAPI (Steamworks.NET): answers as a machine where the Steam client is not running.
namespace Steamworks
{
    /// <summary>
    /// Start-up and shutdown of the Steam session. Steam is never available here: the app never
    /// needs a relaunch through Steam, Init fails and the other calls do nothing.
    /// </summary>
    public static class SteamAPI
    {
        /// <summary>
        /// True, as on a machine without Steam: a copy not started by Steam is asked to quit and be
        /// relaunched through it.
        /// </summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return true;
        }

        /// <summary>
        /// False: no Steam client is running, so the API cannot start.
        /// </summary>
        public static bool Init()
        {
            return false;
        }

        /// <summary>
        /// Nothing to shut down.
        /// </summary>
        public static void Shutdown()
        {
        }

        /// <summary>
        /// No callbacks are ever pending.
        /// </summary>
        public static void RunCallbacks()
        {
        }
    }
}
