// Stand-in for Steamworks.SteamFriends (Steamworks.NET): the friends list, empty without Steam.
namespace Steamworks
{
    /// <summary>
    /// Friends of the signed-in user. Nobody is signed in, so there are no friends, names are
    /// empty and no avatar is set.
    /// </summary>
    public static class SteamFriends
    {
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return 0;
        }

        /// <summary>
        /// The nil id, as Steam answers for an index outside the list.
        /// </summary>
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return new CSteamID(0);
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return EPersonaState.k_EPersonaStateOffline;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return string.Empty;
        }

        /// <summary>
        /// 0: no avatar set.
        /// </summary>
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }
    }
}
