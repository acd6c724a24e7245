// Stand-in for SonicBloom.Koreo.Koreography (Koreographer): the tracks of one piece of music.
using System.Collections.Generic;

namespace SonicBloom.Koreo
{
    /// <summary>
    /// Groups the event tracks of one piece of music, timed in samples at SampleRate.
    /// </summary>
    public class Koreography
    {
        public string name = string.Empty;
        public int SampleRate = 44100;

        private readonly List<KoreographyTrack> tracks = new List<KoreographyTrack>();

        /// <summary>
        /// Adds a track; false if it is null, already held, or its EventID is taken.
        /// </summary>
        public bool AddTrack(KoreographyTrack track)
        {
            if (track == null || tracks.Contains(track) || GetTrackByID(track.EventID) != null)
            {
                return false;
            }
            tracks.Add(track);
            return true;
        }

        /// <summary>
        /// The track with the given event id, or null.
        /// </summary>
        public KoreographyTrack GetTrackByID(string eventID)
        {
            foreach (KoreographyTrack track in tracks)
            {
                if (track.EventID == eventID)
                {
                    return track;
                }
            }
            return null;
        }

        /// <summary>
        /// A copy of the track list.
        /// </summary>
        public List<KoreographyTrack> Tracks
        {
            get { return new List<KoreographyTrack>(tracks); }
        }

        /// <summary>
        /// The sample at the given time in seconds.
        /// </summary>
        public int GetSampleTimeFromSeconds(float seconds)
        {
            return (int)(seconds * SampleRate);
        }
    }
}
