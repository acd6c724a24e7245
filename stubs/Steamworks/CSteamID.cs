// Stand-in for Steamworks.CSteamID (Steamworks.NET): a 64-bit Steam user id.
namespace Steamworks
{
    /// <summary>
    /// A Steam account id; zero is the nil id.
    /// </summary>
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }
}
