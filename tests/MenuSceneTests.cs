// The map's menu buttons open each menu scene, which shows its content with no error logged.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Each case clicks one of the map's buttons on a fresh start and checks the scene that opens, its
/// content and that nothing went wrong on the way.
/// </summary>
public class MenuSceneTests
{
    /// <summary>
    /// Each case gives the button, how many frames run before the dump, the scene expected, and
    /// text the dump must contain; Credits gets 180 frames against 2 for the rest.
    /// </summary>
    [Theory]
    [InlineData("InfoButton", 2, "InfoScene", "WebsiteButton")]
    [InlineData("SettingsButton", 2, "SettingsScene", "FrameRateDropdown (")]
    [InlineData("CreditsButton", 180, "Credits", "Thank you for playing!")]
    [InlineData("CustomLevelsButton", 2, "CustomLevelSelectMenu", "")]
    public void MapButtonOpensItsScene(string button, int frames, string scene, string shown)
    {
        var errors = new List<string>();
        // Only errors and exceptions are collected; warnings and plain log lines pass.
        void Log(string message, string stack, LogType type) { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); }
        Application.logMessageReceived += Log;
        // The handler is removed in finally, so a failed assert leaves no listener attached for
        // later tests.
        try
        {
            var game = TestGame.Start();
            game.Run("frames 20");
            game.Run($"click {button}");
            game.Run($"frames {frames}");
            string dump = game.Run("dump");
            Assert.StartsWith($"scene {scene}\n", dump);
            // CustomLevelSelectMenu's expected text is empty, so that case only checks the scene
            // name and the absence of errors.
            Assert.Contains(shown, dump);
            Assert.Empty(errors);
        }
        finally { Application.logMessageReceived -= Log; }
    }
}
