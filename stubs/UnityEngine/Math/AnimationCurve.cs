// Stand-in for UnityEngine.AnimationCurve: keys evaluated by cubic Hermite interpolation,
// clamped to the first and last key outside their time range.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A curve of keyframes, sorted by time.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys; setting replaces them (sorted by time).</summary>
        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_Keys.Count; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        /// <summary>Adds a key with flat tangents; returns its index, or -1 if a key already sits at that time.</summary>
        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (m_Keys[i].time == key.time) return -1;
            }
            int index = 0;
            while (index < m_Keys.Count && m_Keys[index].time < key.time) index++;
            m_Keys.Insert(index, key);
            return index;
        }

        /// <summary>Replaces the key at index; returns its new index after re-sorting.</summary>
        public int MoveKey(int index, Keyframe key)
        {
            m_Keys.RemoveAt(index);
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            m_Keys.Insert(i, key);
            return i;
        }

        public void RemoveKey(int index)
        {
            m_Keys.RemoveAt(index);
        }

        /// <summary>Value of the curve at the given time.</summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            Keyframe first = m_Keys[0];
            if (count == 1 || time <= first.time) return first.value;
            Keyframe last = m_Keys[count - 1];
            if (time >= last.time) return last.value;

            int i = 0;
            while (i < count - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            // An infinite tangent makes a stepped (constant) segment.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value
                + (t3 - 2f * t2 + t) * m0
                + (-2f * t3 + 3f * t2) * k1.value
                + (t3 - t2) * m1;
        }

        /// <summary>Straight line between two points.</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>S-curve with flat tangents at both ends.</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// <summary>Flat curve of one value.</summary>
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return EaseInOut(timeStart, value, timeEnd, value);
        }
    }
}
