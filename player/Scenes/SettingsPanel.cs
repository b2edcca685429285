// The settings panel, used in Gameplay's overlay and in SettingsScene: SettingsController with its controls.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneBuilders
    {
        // The back button's click is the caller's (onBack, or wire transform.Find("BackButton") yourself).
        public static GameObject SettingsPanel(Transform parent, UnityAction onBack = null)
        {
            GameObject panel = Build.Obj("SettingsMenu", parent, typeof(Image));
            // With no parent, or no canvas above it, the panel gets its own Canvas, CanvasScaler
            // and GraphicRaycaster, since UI elements draw and take clicks only beneath a canvas.
            if (parent == null || parent.GetComponentInParent<Canvas>() == null)
            {
                panel.AddComponent<Canvas>();
                panel.AddComponent<CanvasScaler>();
                panel.AddComponent<GraphicRaycaster>();
            }
            ((RectTransform)panel.transform).sizeDelta = new Vector2(460f, 420f);
            // The Image gives the panel its dark, nearly opaque background, and the size above is
            // 460 by 420.
            panel.GetComponent<Image>().color = new Color(0.16f, 0.16f, 0.18f, 0.95f);
            MenuPlace(Build.Label(panel.transform, "Title", "Settings").transform, 0f, 185f);
            // The controller is added before the helpers below, because each helper wires its
            // control's handler to this controller and names one of its fields for the control.
            var c = panel.AddComponent<SettingsController>();

            // Drop and Slide share one layout: the label, worded by MenuWords, sits at x -110 and
            // the control at x 110, while Check centres its toggle and gives it a child Text named
            // Label.
            void Drop(string label, string name, string field, UnityAction<int> handler)
            {
                MenuPlace(Build.Label(panel.transform, label, MenuWords(label)).transform, -110f, 0f);
                Dropdown d = Build.Control<Dropdown>(panel.transform, name);
                MenuPlace(d.transform, 110f, 0f);
                d.onValueChanged.AddListener(handler);
                Build.Set(c, field, d);
            }
            void Slide(string label, string name, string field, UnityAction<float> handler)
            {
                MenuPlace(Build.Label(panel.transform, label, MenuWords(label)).transform, -110f, 0f);
                Slider s = Build.Control<Slider>(panel.transform, name);
                MenuPlace(s.transform, 110f, 0f);
                s.onValueChanged.AddListener(handler);
                Build.Set(c, field, s);
            }
            void Check(string name, string text, string field, UnityAction<bool> handler)
            {
                Toggle t = Build.Control<Toggle>(panel.transform, name);
                MenuPlace(t.transform, 0f, 0f);
                Build.Obj("Label", t.transform, typeof(Text)).GetComponent<Text>().text = text;
                t.onValueChanged.AddListener(handler);
                Build.Set(c, field, t);
            }

            Drop("FrameRateLabel", "FrameRateDropdown", "frameRateDropdown", c.OnFrameRateOptionChanged);
            Drop("DisplayModeLabel", "DisplayModeDropdown", "displayModeDropdown", c.OnDisplayModeChanged);
            Drop("ResolutionLabel", "ResolutionDropdown", "resolutionDropdown", c.OnResolutionChanged);
            Check("FPSCounterToggle", "Show FPS counter", "fpsCounterToggle", c.OnFPSCounterToggled);
            Check("CameraSwayToggle", "Camera sway", "cameraSwayToggle", c.OnCameraSwayToggled);
            Slide("MasterVolumeLabel", "MasterVolumeSlider", "masterVolumeSlider", c.OnMasterVolumeChanged);
            Slide("MusicVolumeLabel", "MusicVolumeSlider", "musicVolumeSlider", c.OnMusicVolumeChanged);
            Slide("SFXVolumeLabel", "SFXVolumeSlider", "sfxVolumeSlider", c.OnSFXVolumeChanged);
            Build.Button(panel.transform, "UnlockAllLevelsButton", "Unlock all levels", c.OnUnlockAllLevelsPressed);
            Build.Button(panel.transform, "ClearSaveDataButton", "Clear save data", c.OnClearSaveDataPressed);
            MenuPlace(Build.Button(panel.transform, "BackButton", "Back", onBack).transform, 0f, -180f);
            return panel;
        }

        /// <summary>
        /// This throws InvalidCastException when t is not a RectTransform, so it only suits UI
        /// objects.
        /// </summary>
        static void MenuPlace(Transform t, float x, float y) => ((RectTransform)t).anchoredPosition = new Vector2(x, y);

        // "MasterVolumeLabel" -> "Master volume", "SFXVolumeLabel" -> "SFX volume".
        static string MenuWords(string name)
        {
            // Every "Label" in the name is removed, not only a trailing one.
            string s = name.Replace("Label", "");
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // A capital starts a new word when it follows a lowercase letter or comes before
                // one, so a run of capitals stays one word. In "SFXVolume", S, F and X have only
                // capital neighbours, while V is followed by "o", which gives "SFX volume".
                bool wordStart = i > 0 && char.IsUpper(s[i]) && (char.IsLower(s[i - 1]) || i + 1 < s.Length && char.IsLower(s[i + 1]));
                if (wordStart) sb.Append(' ');
                // Word-starting capitals are lowercased, so only the first letter and acronyms
                // keep their case, and "FrameRate" becomes "Frame rate".
                sb.Append(sb.Length > 0 && wordStart ? char.ToLower(s[i]) : s[i]);
            }
            return sb.ToString();
        }
    }
}
