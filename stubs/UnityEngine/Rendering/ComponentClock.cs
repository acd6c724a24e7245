// Stand-in helper (no Unity counterpart): once per frame, after LateUpdate, moves on the playback
// time of sounds, animations, videos, movies and particle systems.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Something whose playback moves on each frame.</summary>
    internal interface IClockDriven
    {
        /// <summary>Moves playback on by one frame, if it is playing.</summary>
        void Advance();
    }

    /// <summary>
    /// Keeps the clock-driven objects (each adds itself when made, so copies made by Instantiate
    /// are kept too) and advances those still alive once per frame.
    /// </summary>
    internal static class ComponentClock
    {
        private static readonly List<IClockDriven> items = new List<IClockDriven>();

        static ComponentClock()
        {
            Player.LateFrame += Tick;
            Player.Resetting += items.Clear;
        }

        public static void Add(IClockDriven item)
        {
            items.Add(item);
        }

        /// <summary>True when a component is in a loaded scene and active there.</summary>
        internal static bool IsRunning(Component component)
        {
            GameObject go = component.gameObject;
            return !ReferenceEquals(go, null) && go.IsLive && go.activeInHierarchy;
        }

        private static void Tick()
        {
            items.RemoveAll(item => item is Object o && o == null);
            foreach (IClockDriven item in items.ToArray())
            {
                try
                {
                    item.Advance();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
