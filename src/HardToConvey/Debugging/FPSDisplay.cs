/*
 * Draws an on-screen FPS label. The rate is recomputed every half second of unscaled time as
 * frames counted divided by time elapsed; e.g. 30 frames in 0.5 s shows 60. Drawing is skipped
 * when the setting is off or the Credits scene is active.
 */
using UnityEngine;

namespace HardToConvey.Debugging
{
    public class FPSDisplay : MonoBehaviour
    {
        private int frameCount;
        private float elapsed;
        private float fps;
        private GUIStyle style;

        void Update()
        {
            frameCount++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= 0.5f)
            {
                fps = frameCount / elapsed;
                frameCount = 0;
                elapsed = 0f;
            }
        }

        void OnGUI()
        {
            if (!SettingsManager.ShowFPSCounter) return;
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Credits") return;
            // The style is created on the first drawn frame and reused afterwards.
            if (style == null)
                style = new GUIStyle(GUI.skin.label) { fontSize = 24, normal = { textColor = Color.black } };
            GUI.Label(new Rect(10f, 10f, 200f, 30f), $"FPS: {fps:F0}", style);
        }
    }
}
