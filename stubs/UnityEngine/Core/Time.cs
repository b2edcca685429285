// Stand-in for the Unity engine (not the engine): deterministic time, each frame lasting 1/60 s.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; } = FrameLength;
        public static float unscaledDeltaTime => FrameLength;
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// Advances only once per frame here, unlike Unity's real clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        static float levelLoadTime;

        internal static void BeginFrame()
        {
            frameCount++;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
            unscaledTime += FrameLength;
        }
        internal static void SceneLoaded() => levelLoadTime = time;
        internal static void ResetState() { time = unscaledTime = levelLoadTime = 0; frameCount = 0; timeScale = 1f; deltaTime = FrameLength; }
    }
}
