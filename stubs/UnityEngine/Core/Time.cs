// Stand-in for the Unity engine: UnityEngine.Time (advanced by EngineLoop.Step).
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_Unscaled;
        public static float time => (float)s_Time;
        public static double timeAsDouble => s_Time;
        static float s_DeltaTime;
        /// <summary>fixedDeltaTime inside FixedUpdate, as in the engine.</summary>
        public static float deltaTime { get => inFixedTimeStep ? fixedDeltaTime : s_DeltaTime; private set => s_DeltaTime = value; }
        public static float unscaledTime => (float)s_Unscaled;
        public static double unscaledTimeAsDouble => s_Unscaled;
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        /// <summary>
        /// Follows unscaledTime, so it only moves in BeginFrame; Unity reads a real clock here.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => s_Unscaled;
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime => fixedTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        public static float smoothDeltaTime { get; private set; }
        public static float captureDeltaTime { get; set; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get; internal set; }
        static float s_LevelLoadTime;

        internal static void BeginFrame(float dt)
        {
            if (dt < 0f) dt = 0f;
            frameCount++;
            unscaledDeltaTime = dt;
            s_Unscaled += dt;
            // deltaTime is not capped at maximumDeltaTime here, while Unity limits it to that
            // value.
            deltaTime = dt * timeScale;
            s_Time += deltaTime;
            smoothDeltaTime = smoothDeltaTime == 0f ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
        }
        internal static void LevelLoaded() { s_LevelLoadTime = time; }
    }
}
