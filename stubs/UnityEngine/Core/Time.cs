// Stand-in for UnityEngine.Time: not the engine; only what the game calls.
// Host.Frame moves it.
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, fixedStep = 0.02f, scale = 1f;
        internal static bool inFixedStep;
        internal static float fixedAccumulator;

        public static float time { get; private set; }
        // Inside FixedUpdate it is the fixed step, as in Unity.
        public static float deltaTime => inFixedStep ? fixedStep : scaledDelta;
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }
        public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value > 0.0001f ? value : 0.0001f; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            scaledDelta = dt * scale;
            time += scaledDelta;
            fixedAccumulator += scaledDelta;
        }

        // One fixed step is due while enough scaled time has gathered.
        internal static bool TakeFixedStep()
        {
            if (fixedAccumulator < fixedStep - 1e-6f) return false;
            fixedAccumulator -= fixedStep;
            return true;
        }

        internal static void Reset()
        {
            time = unscaledDeltaTime = realtimeSinceStartup = scaledDelta = fixedAccumulator = 0f;
            frameCount = 0;
            scale = 1f;
            fixedStep = 0.02f;
            inFixedStep = false;
        }
    }
}
