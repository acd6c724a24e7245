// Stand-in for UnityEngine.Cursor and CursorLockMode: the hardware cursor's lock state and
// visibility. (The game has its own global Cursor class; this one is reached fully qualified.)
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Cursor
    {
        static Cursor()
        {
            Player.Resetting += () =>
            {
                lockState = CursorLockMode.None;
                visible = true;
            };
        }

        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
}
