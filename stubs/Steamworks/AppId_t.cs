// Stand-in for Steamworks.AppId_t (Steamworks.NET): a Steam application id.
namespace Steamworks
{
    /// <summary>
    /// Wraps a Steam app id number.
    /// </summary>
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public override string ToString()
        {
            return m_AppId.ToString();
        }
    }
}
