using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsSurviveARestartAndAreAppliedBeforeTheFirstScene()
    {
        string data = TestGame.NewTempDir();
        TestGame.Start(dataDir: data);
        SettingsManager.SetMasterVolume(0.5f);
        SettingsManager.SetMusicVolume(0.8f);
        SettingsManager.SetFrameRateOptionIndex(0);
        SettingsManager.SetFullScreenModeIndex(1);
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        Application.targetFrameRate = -1;

        TestGame.Start(dataDir: data);

        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(0.4f, SettingsManager.EffectiveMusicVolume, 3);
    }
}
