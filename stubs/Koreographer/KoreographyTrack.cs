// Stand-in for SonicBloom.Koreo.KoreographyTrack (Koreographer): the events of one event id.
using System.Collections.Generic;

namespace SonicBloom.Koreo
{
    /// <summary>
    /// A list of events, kept in start order, that listeners register for by EventID.
    /// </summary>
    public class KoreographyTrack
    {
        public string EventID = string.Empty;

        private readonly List<KoreographyEvent> events = new List<KoreographyEvent>();

        /// <summary>
        /// Adds an event in start-time order; false if it is null or already held.
        /// </summary>
        public bool AddEvent(KoreographyEvent addEvent)
        {
            if (addEvent == null || events.Contains(addEvent))
            {
                return false;
            }

            int index = events.Count;
            while (index > 0 && events[index - 1].StartSample > addEvent.StartSample)
            {
                index--;
            }
            events.Insert(index, addEvent);
            return true;
        }

        /// <summary>
        /// Adds to the list the events that start within [startTime, endTime].
        /// </summary>
        public void GetEventsInRange(int startTime, int endTime, List<KoreographyEvent> listToFill)
        {
            foreach (KoreographyEvent koreoEvent in events)
            {
                if (koreoEvent.StartSample >= startTime && koreoEvent.StartSample <= endTime)
                {
                    listToFill.Add(koreoEvent);
                }
            }
        }
    }
}
