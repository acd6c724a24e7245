using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFPP
{
    /// <summary>
    /// Timed subtitle lines of one voice-over clip, kept in Resources at "Data/Subtitles/" plus the
    /// clip's id. Each line shows from its start time until the next line starts.
    /// </summary>
    public class SubtitleData : ScriptableObject
    {
        [SerializeField]
        private List<Line> lines = new List<Line>();

        /// <summary>
        /// The line showing at the time into the clip; empty before the first line.
        /// </summary>
        public string GetLineAtTime(float seconds)
        {
            string current = string.Empty;
            float latestStart = float.NegativeInfinity;
            foreach (Line line in lines)
            {
                if (line.time <= seconds && line.time >= latestStart)
                {
                    latestStart = line.time;
                    current = line.text;
                }
            }
            return current;
        }

        [System.Serializable]
        public class Line
        {
            public float time;
            [TextArea]
            public string text;
        }
    }
}
