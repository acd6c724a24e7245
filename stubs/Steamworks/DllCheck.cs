// Stand-in for Steamworks.DllCheck (Steamworks.NET): the native library version check.
namespace Steamworks
{
    /// <summary>
    /// Checks the Steam native libraries' versions; there are none to mismatch here.
    /// </summary>
    public static class DllCheck
    {
        /// <summary>
        /// True: no wrong-version library is loaded.
        /// </summary>
        public static bool Test()
        {
            return true;
        }
    }
}
