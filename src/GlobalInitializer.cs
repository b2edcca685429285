using UnityEngine;

using HardToConvey.Debugging;

public static class GlobalInitializer {
    // We define global initializers like settings managers and debugging display like FPS
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void InitGlobalSettings() {
        // Runs before the first scene loads, so persisted settings are in effect before any scene
        // object starts.
        SettingsManager.ApplyPersistedSettings();

        var display = new GameObject("FPSDisplay");
        display.AddComponent<FPSDisplay>();
        // Keeps the FPS display alive across scene changes; it is created once per play session.
        Object.DontDestroyOnLoad(display); 
    }
}
