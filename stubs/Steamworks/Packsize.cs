// Stand-in for Steamworks.Packsize (Steamworks.NET): the struct packing check.
namespace Steamworks
{
    /// <summary>
    /// Checks that the wrapper's struct packing fits the platform; the stand-in has no native
    /// structs, so it always fits.
    /// </summary>
    public static class Packsize
    {
        /// <summary>
        /// True: nothing here can mismatch.
        /// </summary>
        public static bool Test()
        {
            return true;
        }
    }
}
