// Stand-in for UnityEngine.AudioListener: the global volume and pause (a pause holds every source).
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        static AudioListener()
        {
            Player.Resetting += () =>
            {
                volume = 1f;
                pause = false;
            };
        }

        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
