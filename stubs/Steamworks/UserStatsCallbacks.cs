// Stand-in for the Steamworks.NET user-stats callback structs: UserStatsReceived_t, UserStatsStored_t, UserAchievementStored_t.
namespace Steamworks
{
    /// <summary>
    /// Sent when a stats request finishes.
    /// </summary>
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    /// <summary>
    /// Sent when a store of stats finishes.
    /// </summary>
    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    /// <summary>
    /// Sent when an achievement is stored or its progress reported.
    /// </summary>
    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }
}
