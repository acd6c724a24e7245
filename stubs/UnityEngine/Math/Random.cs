// Stand-in for UnityEngine.Random: the engine's random numbers, from a seedable System.Random
// that is reseeded with a fixed seed whenever the stand-in resets, so runs are repeatable.
using System;

namespace UnityEngine
{
    /// <summary>Static random number source.</summary>
    public static class Random
    {
        /// <summary>Seed used at start and after each reset.</summary>
        internal const int DefaultSeed = 12345;

        private static System.Random rng = new System.Random(DefaultSeed);

        static Random()
        {
            StandIn.Player.Resetting += () => InitState(DefaultSeed);
        }

        /// <summary>Restarts the sequence from the given seed.</summary>
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>Random float in 0..1, both ends inclusive.</summary>
        public static float value
        {
            get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); }
        }

        /// <summary>Random float in min..max, both ends inclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>Random int in min..max-1; min when the range is empty. A reversed range gives max+1..min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(rng.NextDouble() * ((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(rng.NextDouble() * ((long)minInclusive - maxExclusive)));
        }

        /// <summary>Uniform point inside the unit circle.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        /// <summary>Uniform point on the unit sphere's surface.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = value * 2f - 1f;
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        /// <summary>Uniform point inside the unit sphere.</summary>
        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
        }

        /// <summary>Uniformly distributed random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value, u3 = value;
                float a = Mathf.Sqrt(1f - u1);
                float b = Mathf.Sqrt(u1);
                return new Quaternion(
                    a * Mathf.Sin(2f * Mathf.PI * u2),
                    a * Mathf.Cos(2f * Mathf.PI * u2),
                    b * Mathf.Sin(2f * Mathf.PI * u3),
                    b * Mathf.Cos(2f * Mathf.PI * u3));
            }
        }

        public static Quaternion rotationUniform { get { return rotation; } }
    }
}
