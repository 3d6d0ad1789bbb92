// Stand-in for the engine's Time: frame time advanced by the frame loop (Engine.Step), scaled by timeScale.
// Inside FixedUpdate and the physics step, time and deltaTime give the fixed-step values, like the engine.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_FixedTime;
        internal static bool inFixedStep;

        public static float time => inFixedStep ? s_FixedTime : s_Time;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : s_DeltaTime;

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        // Real time of the stand-in is the sum of the frames' unscaled deltas, so runs are repeatable.

        public static int frameCount { get; private set; }

        internal static float fixedTime => s_FixedTime;

        internal static void BeginFrame(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            s_DeltaTime = delta * timeScale;
            s_Time += s_DeltaTime;
        }

        internal static void AdvanceFixed()
        {
            s_FixedTime += fixedDeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_FixedTime = 0f;
            unscaledTime = unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            inFixedStep = false;
        }
    }
}
