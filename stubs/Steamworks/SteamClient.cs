// Stand-in for Steamworks.SteamClient and the SteamAPIWarningMessageHook_t delegate (Steamworks.NET).
using System.Text;

namespace Steamworks
{
    /// <summary>
    /// Receives Steam's warning text; Steam never sends any here.
    /// </summary>
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    /// <summary>
    /// Client-wide settings. Without Steam, the warning hook is accepted and never called.
    /// </summary>
    public static class SteamClient
    {
        /// <summary>
        /// Accepts the hook; no warnings ever arrive.
        /// </summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }
}
