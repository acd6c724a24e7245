// Stand-in for Steamworks.CGameID (Steamworks.NET): a 64-bit game id made from an app id.
namespace Steamworks
{
    /// <summary>
    /// A game id; for a plain app it holds the app id in its low 24 bits (type bits zero).
    /// </summary>
    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId & 0xFFFFFFul;
        }

        public static explicit operator ulong(CGameID that)
        {
            return that.m_GameID;
        }

        public override string ToString()
        {
            return m_GameID.ToString();
        }
    }
}
