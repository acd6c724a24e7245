// Stand-in for UnityEngine.Time: the stand-in's clock. Each frame lasts a fixed 1/60 s of unscaled time,
// scaled by timeScale; nothing comes from the wall clock, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;
        private static float scale = 1f;
        internal static bool inFixedStep;

        static Time()
        {
            StandIn.Player.Resetting += Reset;
        }

        internal static void Reset()
        {
            scale = 1f;
            time = 0f;
            unscaledTime = 0f;
            fixedTime = 0f;
            frameCount = 0;
            levelLoadTime = 0f;
            fixedDeltaTime = FrameLength;
            maximumDeltaTime = 1f / 3f;
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Mathf.Max(0f, value); }
        }

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : FrameLength * scale; } }
        public static float unscaledDeltaTime { get { return FrameLength; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        // Kept in double as Unity does inside, so tiny scaled steps (timeScale 0.0001) still add up late in a scene.
        internal static double timeAsDoubleValue;
        public static float time { get { return (float)timeAsDoubleValue; } internal set { timeAsDoubleValue = value; } }
        public static double timeAsDouble { get { return timeAsDoubleValue; } }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = FrameLength;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; internal set; }
        internal static float levelLoadTime;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
    }
}
