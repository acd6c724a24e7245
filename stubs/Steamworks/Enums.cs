// Stand-in for the Steamworks.NET enums the game reads: EResult, EFriendFlags, EPersonaState (Steam's own values).
using System;

namespace Steamworks
{
    /// <summary>
    /// Result codes of Steam calls.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
    }

    /// <summary>
    /// Which relationships count when listing friends.
    /// </summary>
    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    /// <summary>
    /// A friend's online state.
    /// </summary>
    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0,
        k_EPersonaStateOnline = 1,
    }
}
