// Stand-in for UnityEngine.Time: the game clock, advanced by the stand-in's frame loop.
namespace UnityEngine
{
    /// <summary>Each frame adds the host's frame time to the clock; FixedUpdate steps follow the clock in fixedDeltaTime steps,
    /// and during one deltaTime reads fixedDeltaTime, as in Unity.</summary>
    public static class Time
    {
        static double clock, fixedClock, levelLoadClock;
        static float frameDelta;
        static bool inFixedStep;

        public static float time { get { return (float)clock; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeSinceLevelLoad { get { return (float)(clock - levelLoadClock); } }
        internal static int frameCount { get; private set; }

        internal static void BeginFrame(float delta)
        {
            frameCount++;
            frameDelta = delta;
            clock += delta;
        }

        internal static bool TakeFixedStep()
        {
            if (fixedDeltaTime <= 0 || fixedClock + fixedDeltaTime > clock) return false;
            fixedClock += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() { inFixedStep = false; }
        internal static void LevelLoaded() { levelLoadClock = clock; }

        internal static void Reset()
        {
            clock = fixedClock = levelLoadClock = 0;
            frameDelta = 0;
            frameCount = 0;
            inFixedStep = false;
            fixedDeltaTime = 0.02f;
        }
    }
}
