using UnityEngine;

/// <summary>
/// The player's settings, kept in PlayerPrefs under SETTINGS_ keys. Each setter applies its value
/// right away and saves it; ApplyPersistedSettings puts the saved engine settings back in effect at
/// launch. ProgressMeownager.DeleteAllData leaves these keys alone, while PlayerPrefs.DeleteAll
/// (the save-version migration) resets every setting to its default.
/// </summary>
public static class SettingsManager {
    private const string MasterVolumeKey = "SETTINGS_MasterVolume";
    private const string MusicVolumeKey = "SETTINGS_MusicVolume";
    private const string SFXVolumeKey = "SETTINGS_SFXVolume";
    private const string ShowFPSCounterKey = "SETTINGS_ShowFPSCounter";
    private const string EnableCameraSwayKey = "SETTINGS_EnableCameraSway";
    private const string FrameRateOptionKey = "SETTINGS_FrameRateOption";
    private const string FullScreenModeKey = "SETTINGS_FullScreenMode";
    private const string ResolutionWidthKey = "SETTINGS_ResolutionWidth";
    private const string ResolutionHeightKey = "SETTINGS_ResolutionHeight";

    // Labels and values are paired by index, and the saved setting is that index, so new options
    // only go at the end. -1 is Unity's "as fast as the platform allows".
    private static readonly string[] frameRateLabels = { "30", "60", "120", "144", "Unlimited" };
    private static readonly int[] frameRateValues = { 30, 60, 120, 144, -1 };
    private const int DefaultFrameRateOptionIndex = 1;

    // Same pairing as the frame rates. Exclusive full screen is left out since macOS lacks it.
    private static readonly string[] fullScreenModeLabels = { "Fullscreen", "Windowed" };
    private static readonly FullScreenMode[] fullScreenModeValues = { FullScreenMode.FullScreenWindow, FullScreenMode.Windowed };
    private const int DefaultFullScreenModeIndex = 0;

    /// <summary>
    /// Called once before the first scene loads. The volumes and toggles need nothing here: they
    /// are read from PlayerPrefs whenever something asks for them.
    /// </summary>
    public static void ApplyPersistedSettings() {
        Application.targetFrameRate = frameRateValues[FrameRateOptionIndex];

        var mode = fullScreenModeValues[FullScreenModeIndex];
        // A resolution is only saved once the player picks one; until then (0 here) the window
        // keeps the size the platform chose and only the mode is applied.
        var width = PlayerPrefs.GetInt(ResolutionWidthKey, 0);
        var height = PlayerPrefs.GetInt(ResolutionHeightKey, 0);
        if (width > 0 && height > 0) {
            Screen.SetResolution(width, height, mode);
        } else {
            Screen.fullScreenMode = mode;
        }
    }

    public static float MasterVolume => PlayerPrefs.GetFloat(MasterVolumeKey, 1f);
    public static float MusicVolume => PlayerPrefs.GetFloat(MusicVolumeKey, 1f);
    public static float SFXVolume => PlayerPrefs.GetFloat(SFXVolumeKey, 1f);

    // Master scales both channels, so e.g. master 0.5 and music 0.8 play music at 0.4.
    public static float EffectiveMusicVolume => MasterVolume * MusicVolume;
    public static float EffectiveSFXVolume => MasterVolume * SFXVolume;

    public static bool ShowFPSCounter => PlayerPrefs.GetInt(ShowFPSCounterKey, 0) == 1;
    public static bool EnableCameraSway => PlayerPrefs.GetInt(EnableCameraSwayKey, 1) == 1;

    public static string[] FrameRateLabels => frameRateLabels;
    public static string[] FullScreenModeLabels => fullScreenModeLabels;

    // Clamped on read, so a saved index from a build with more options still picks a valid one.
    public static int FrameRateOptionIndex => Mathf.Clamp(PlayerPrefs.GetInt(FrameRateOptionKey, DefaultFrameRateOptionIndex), 0, frameRateValues.Length - 1);
    public static int FullScreenModeIndex => Mathf.Clamp(PlayerPrefs.GetInt(FullScreenModeKey, DefaultFullScreenModeIndex), 0, fullScreenModeValues.Length - 1);

    // Volumes are clamped to 0..1 before saving, since AudioSource and PlayOneShot take that range.
    public static void SetMasterVolume(float value) {
        SaveFloat(MasterVolumeKey, Mathf.Clamp01(value));
    }

    public static void SetMusicVolume(float value) {
        SaveFloat(MusicVolumeKey, Mathf.Clamp01(value));
    }

    public static void SetSFXVolume(float value) {
        SaveFloat(SFXVolumeKey, Mathf.Clamp01(value));
    }

    public static void SetShowFPSCounter(bool show) {
        SaveInt(ShowFPSCounterKey, show ? 1 : 0);
    }

    public static void SetEnableCameraSway(bool enable) {
        SaveInt(EnableCameraSwayKey, enable ? 1 : 0);
    }

    public static void SetFrameRateOptionIndex(int index) {
        index = Mathf.Clamp(index, 0, frameRateValues.Length - 1);
        Application.targetFrameRate = frameRateValues[index];
        SaveInt(FrameRateOptionKey, index);
    }

    public static void SetFullScreenModeIndex(int index) {
        index = Mathf.Clamp(index, 0, fullScreenModeValues.Length - 1);
        Screen.fullScreenMode = fullScreenModeValues[index];
        SaveInt(FullScreenModeKey, index);
    }

    /// <summary>
    /// Keeps the current display mode; only the size changes.
    /// </summary>
    public static void SetResolution(Resolution resolution) {
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreenMode);
        PlayerPrefs.SetInt(ResolutionWidthKey, resolution.width);
        PlayerPrefs.SetInt(ResolutionHeightKey, resolution.height);
        PlayerPrefs.Save();
    }

    // Every change is saved at once, so a crash or a forced quit doesn't lose it.
    private static void SaveFloat(string key, float value) {
        PlayerPrefs.SetFloat(key, value);
        PlayerPrefs.Save();
    }

    private static void SaveInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
