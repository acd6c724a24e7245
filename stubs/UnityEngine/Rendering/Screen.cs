// Stand-in for UnityEngine.Screen and UnityEngine.Resolution: a 1920x1080 full-screen display with
// a list of supported resolutions; SetResolution and fullScreen change what it reports.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Four fixed 60 Hz modes here, unlike Unity's list, which comes from the display.
        /// </summary>
        private static readonly Resolution[] supported =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        static Screen()
        {
            Player.Resetting += Restore;
            Restore();
        }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }

        /// <summary>The display's resolutions, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get { return (Resolution[])supported.Clone(); }
        }

        /// <summary>The desktop resolution of the display.</summary>
        public static Resolution currentResolution
        {
            get { return supported[supported.Length - 1]; }
        }

        /// <summary>
        /// This takes effect at once here, while Unity switches the resolution only when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        private static void Restore()
        {
            width = 1920;
            height = 1080;
            fullScreen = true;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }
}
