/*
 * Logs frame-rate statistics once per second of unscaled time. Each frame's delta adds to a frame
 * count, an elapsed total and the shortest and longest frame times. Once a full second has built
 * up, these become average, minimum and maximum FPS, and the counters reset for the next window.
 */
using UnityEngine;

namespace HardToConvey.Debugging
{
    public class FPSCounter : MonoBehaviour
    {
        private int frameCount;
        private float elapsed;
        private float minFrameTime = float.MaxValue;
        private float maxFrameTime;

        void Awake()
        {
            Debug.LogWarning("[FPSCounter] Running. Make sure Console 'Error Pause' is OFF.");
            // Plain logs from here on carry no stack trace, which keeps the once-a-second log
            // output short.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        }

        void Update()
        {
            float dt = Time.unscaledDeltaTime;
            frameCount++;
            elapsed += dt;
            if (dt < minFrameTime) minFrameTime = dt;
            if (dt > maxFrameTime) maxFrameTime = dt;

            if (elapsed >= 1f)
            {
                float avg = frameCount / elapsed;
                // The slowest frame gives the lowest rate, so min divides by the longest frame
                // time; e.g. a 0.05 s frame reports a min of 20.
                float min = 1f / maxFrameTime;
                float max = 1f / minFrameTime;
                Debug.Log($"[FPS] avg: {avg:F1}  min: {min:F1}  max: {max:F1}");
                frameCount = 0;
                elapsed = 0f;
                // Both extremes restart at opposite ends, so the first frame of the next window
                // sets them.
                minFrameTime = float.MaxValue;
                maxFrameTime = 0f;
            }
        }
    }
}
