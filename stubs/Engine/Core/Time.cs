// Stand-in for Unity's Time (UnityEngine): deterministic frame clock advanced by EngineHost.step.
namespace UnityEngine
{
    public static class Time
    {
        internal const float frameDt = 1f / 60f;
        internal static double now, real, levelStart;
        internal static float delta = frameDt;
        static float scale = 1f;

        public static float time { get { return (float)now; } }
        public static float deltaTime { get { return delta; } }
        /// <summary>
        /// This is simply the frame delta, 1/60 by default, whereas Unity keeps a separate,
        /// settable fixed step of 0.02 by default.
        /// </summary>
        public static float fixedDeltaTime { get { return delta; } }
        public static float realtimeSinceStartup { get { return (float)real; } }
        public static float timeSinceLevelLoad { get { return (float)(now - levelStart); } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get { return scale; } set { scale = value < 0f ? 0f : value; } }

        internal static void reset()
        {
            now = real = levelStart = 0;
            scale = 1f;
            delta = frameDt;
            frameCount = 0;
        }
    }
}
