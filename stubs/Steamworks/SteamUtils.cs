// Stand-in for Steamworks.SteamUtils (Steamworks.NET): app id and image access, unavailable without Steam.
namespace Steamworks
{
    /// <summary>
    /// Utility calls. Without a Steam session the app id is the invalid id 0 and no image exists.
    /// </summary>
    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(0);
        }

        /// <summary>
        /// False: there is no image behind any handle; the buffer is left untouched.
        /// </summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }
    }
}
