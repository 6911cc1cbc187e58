// Stand-in for the Unity engine's Time (not the engine itself): the clock the engine loop advances by Engine.FrameTime
// of unscaled time per frame; deltaTime follows timeScale; inside FixedUpdate, time/deltaTime give the fixed step.
namespace UnityEngine
{
    public static class Time
    {
        static float m_TimeScale = 1f;
        internal static double timeD, fixedTimeD, unscaledTimeD;
        internal static float delta, unscaledDelta;
        internal static bool inFixedStep;

        public static float time => (float)(inFixedStep ? fixedTimeD : timeD);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get => m_TimeScale;
            set => m_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            timeD = fixedTimeD = unscaledTimeD = 0;
            delta = unscaledDelta = 0f;
            m_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            unscaledDelta = unscaled;
            unscaledTimeD += unscaled;
            delta = System.Math.Min(unscaled, maximumDeltaTime) * m_TimeScale;
            timeD += delta;
        }
    }
}
