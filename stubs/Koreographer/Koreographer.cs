// Stand-in for SonicBloom.Koreo.Koreographer (Koreographer): sends the events the music passes to their listeners.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace SonicBloom.Koreo
{
    /// <summary>
    /// Holds the loaded Koreographies and the listeners per event id. A music player reports
    /// each stretch of music time it played through ProcessKoreography; every event of a loaded
    /// Koreography that starts inside it is sent to the listeners of its track's event id.
    /// </summary>
    public class Koreographer
    {
        private static Koreographer instance;

        private readonly List<Koreography> loadedKoreography = new List<Koreography>();
        private readonly Dictionary<string, List<KoreographyEventCallback>> listeners =
            new Dictionary<string, List<KoreographyEventCallback>>();
        private readonly Dictionary<Koreography, int> musicTimes = new Dictionary<Koreography, int>();

        static Koreographer()
        {
            Player.Resetting += () => instance = null;
        }

        /// <summary>
        /// The one Koreographer, made on first use.
        /// </summary>
        public static Koreographer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Koreographer();
                }
                return instance;
            }
        }

        /// <summary>
        /// Makes a Koreography's events playable; loading it again does nothing.
        /// </summary>
        public void LoadKoreography(Koreography koreo)
        {
            if (koreo != null && !loadedKoreography.Contains(koreo))
            {
                loadedKoreography.Add(koreo);
            }
        }

        /// <summary>
        /// Stops a Koreography's events and forgets its music time.
        /// </summary>
        public void UnloadKoreography(Koreography koreo)
        {
            loadedKoreography.Remove(koreo);
            if (koreo != null)
            {
                musicTimes.Remove(koreo);
            }
        }

        /// <summary>
        /// Adds a listener for the events of tracks with this event id.
        /// </summary>
        public void RegisterForEvents(string eventID, KoreographyEventCallback callback)
        {
            if (string.IsNullOrEmpty(eventID) || callback == null)
            {
                return;
            }
            List<KoreographyEventCallback> list;
            if (!listeners.TryGetValue(eventID, out list))
            {
                list = new List<KoreographyEventCallback>();
                listeners[eventID] = list;
            }
            list.Add(callback);
        }

        /// <summary>
        /// Removes one registration of this listener for this event id.
        /// </summary>
        public void UnregisterForEvents(string eventID, KoreographyEventCallback callback)
        {
            List<KoreographyEventCallback> list;
            if (eventID != null && listeners.TryGetValue(eventID, out list))
            {
                list.Remove(callback);
            }
        }

        /// <summary>
        /// Removes every listener whose target is the given object, for all event ids.
        /// </summary>
        public void UnregisterForAllEvents(object obj)
        {
            foreach (List<KoreographyEventCallback> list in listeners.Values)
            {
                list.RemoveAll(callback => callback.Target == obj);
            }
        }

        /// <summary>
        /// Sends, in start order, the events of a loaded Koreography that start within
        /// [startTime, endTime] (samples) to their listeners, and records endTime as its music time.
        /// </summary>
        public void ProcessKoreography(Koreography koreo, int startTime, int endTime)
        {
            if (koreo == null || !loadedKoreography.Contains(koreo))
            {
                return;
            }
            musicTimes[koreo] = endTime;

            List<KoreographyEvent> found = new List<KoreographyEvent>();
            foreach (KoreographyTrack track in koreo.Tracks)
            {
                List<KoreographyEventCallback> list;
                if (!listeners.TryGetValue(track.EventID, out list) || list.Count == 0)
                {
                    continue;
                }
                found.Clear();
                track.GetEventsInRange(startTime, endTime, found);
                foreach (KoreographyEvent koreoEvent in found)
                {
                    // A copy, so a listener may unregister while being called.
                    foreach (KoreographyEventCallback callback in list.ToArray())
                    {
                        callback(koreoEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a loaded Koreography's music time to newTime (samples) and sends the events it
        /// passes: those after the last time and up to newTime. A jump back (a loop or a restart)
        /// sends only the events that start exactly at newTime.
        /// </summary>
        public void SetMusicTime(Koreography koreo, int newTime)
        {
            if (koreo == null || !loadedKoreography.Contains(koreo))
            {
                return;
            }
            int lastTime;
            if (!musicTimes.TryGetValue(koreo, out lastTime))
            {
                lastTime = -1;
            }
            if (newTime > lastTime)
            {
                ProcessKoreography(koreo, lastTime + 1, newTime);
            }
            else
            {
                ProcessKoreography(koreo, newTime, newTime);
            }
        }

        /// <summary>
        /// The loaded Koreography of that name (the music it is made for), or null.
        /// </summary>
        public Koreography GetKoreography(string name)
        {
            return loadedKoreography.Find(k => k.name == name);
        }

        /// <summary>
        /// The last music time reported for a Koreography, or -1 if none yet (or not loaded).
        /// </summary>
        public int GetMusicSampleTime(Koreography koreo)
        {
            int time;
            return koreo != null && musicTimes.TryGetValue(koreo, out time) ? time : -1;
        }
    }
}
