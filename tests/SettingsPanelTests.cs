// The settings panel (Gameplay's overlay, SettingsScene), InfoScene, and what survives a restart of the player.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SettingsPanelTests
{
    [Fact]
    public void GameplayOverlayPanelAppliesEachControlAndShowsTheValuesWhenReopened()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay");
        game.Run("click SettingsButton");
        string display = game.Run("dump SettingsMenu");
        // The display tab opens first; each dropdown shows its index and label, e.g. frame rate at
        // index 1, "60".
        NewGame.InOrder(display, "[dropdown 1: 60]", "[dropdown 0: Fullscreen]", "[dropdown 2: 1920 x 1080]", "FPSCounterToggle", "[toggle off]", "CameraSwayToggle", "[toggle on]");
        // No sliders here: volume controls sit on the audio tab.
        Assert.DoesNotContain("Slider", display);

        game.Run("set FrameRateDropdown 0");
        Assert.Equal(30, Application.targetFrameRate);
        game.Run("set FrameRateDropdown 4");
        // Index 4 gives -1, Unity's value for no frame cap, shown as "Unlimited" when the panel is
        // reopened.
        Assert.Equal(-1, Application.targetFrameRate);
        game.Run("set DisplayModeDropdown 1");
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        game.Run("set DisplayModeDropdown 0");
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        game.Run("set FPSCounterToggle on");
        Assert.Matches("\nlabel \"FPS: \\d+\"\n", game.Run("dump"));
        game.Run("set FPSCounterToggle off");
        Assert.DoesNotContain("label \"FPS", game.Run("dump"));

        game.Run("set CameraSwayToggle off");   // its effect on the camera: CameraTests
        game.Run("click TabAudioButton");
        string audio = game.Run("dump SettingsMenu");
        Assert.DoesNotContain("Dropdown", audio);
        // The inactive tab is tinted to alpha 0.4, while the active tab has no tint and is a
        // button.
        Assert.Contains("TabDisplayButton (870, 690, 0) [image none colour(1,1,1,0.4)]", audio);
        Assert.Contains("TabAudioButton (960, 690, 0) [image none] [button]", audio);
        game.Run("set MasterVolumeSlider 0.5");
        game.Run("set MusicVolumeSlider 0.8");
        game.Run("set SFXVolumeSlider 0.25");
        // Each effective volume is master times its own slider: music 0.5 × 0.8 = 0.4, effects 0.5
        // × 0.25 = 0.125.
        Assert.Equal((0.4f, 0.125f), (SettingsManager.EffectiveMusicVolume, SettingsManager.EffectiveSFXVolume));

        game.Run("key Escape");
        Assert.DoesNotContain("SettingsMenu", game.Run("dump"));
        game.Run("click SettingsButton");
        // Escape closed the panel; reopening shows the three slider values as they were set.
        NewGame.InOrder(game.Run("dump SettingsMenu"), "MasterVolumeSlider", "[slider 0.5]", "MusicVolumeSlider", "[slider 0.8]", "SFXVolumeSlider", "[slider 0.25]");
        game.Run("click TabDisplayButton");
        // Back on the display tab, the choices made earlier are still shown, including the camera
        // sway turned off.
        NewGame.InOrder(game.Run("dump SettingsMenu"), "[dropdown 4: Unlimited]", "[dropdown 0: Fullscreen]", "FPSCounterToggle", "[toggle off]", "CameraSwayToggle", "[toggle off]");
        game.Run("click BackButton");
        Assert.DoesNotContain("SettingsMenu", game.Run("dump"));
        // Back closes only the overlay; the level stays loaded.
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ClearSaveDataAsksFirstAndInGameplayWipesProgressAndReturnsToTheMap()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay");
        // Set after the start, so Kept reads a level 1 completion that clearing should remove.
        ProgressMeownager.SetLevelCompleted(1, ProgressMeownager.CompletedState.NormalDone);
        bool Kept() => ProgressMeownager.GetLevelCompleted(1, ProgressMeownager.CompletedState.NormalDone);
        // Master and effects volumes are changed before the clear, so the last check can show that
        // clearing leaves them in place.
        foreach (string command in new[] { "click SettingsButton", "click TabAudioButton", "set MasterVolumeSlider 0.5", "set SFXVolumeSlider 0.6", "click TabGameplayButton", "click ClearSaveDataButton" })
            game.Run(command);
        // Clicking the clear button only opens a confirmation dialog; progress is untouched until
        // Clear is chosen.
        Assert.Contains("[text \"Clear all save data?\nThis cannot be undone.\"]", game.Run("dump ConfirmationDialogDimmer"));
        game.Run("key Escape");
        string dump = game.Run("dump");
        Assert.DoesNotContain("ConfirmationDialog", dump);
        Assert.Contains("ClearSaveDataButton", dump);
        Assert.True(Kept());
        game.Run("click ClearSaveDataButton");
        game.Run("click Cancel Button");
        Assert.DoesNotContain("ConfirmationDialog", game.Run("dump"));
        // Escape and Cancel both close the dialog and keep level 1 completed.
        Assert.True(Kept());

        game.Run("click ClearSaveDataButton");
        game.Run("click Clear Button");
        Assert.False(Kept());
        dump = game.Run("dump");
        // After the wipe, the map opens on level 1's camera position with that node Locked, as on
        // a fresh save before its reveal.
        Assert.StartsWith("scene LevelSelect\nMain Camera (-7.5, 0, -10)", dump);
        Assert.Equal("Locked", NewGame.NodeState(dump, 1));
        game.Run("frames 7");
        // The reveal's sound plays at 0.5 × 0.6 × 0.5 = 0.15 to three decimals, so both volumes
        // outlived the wipe.
        Assert.Equal(0.5f * 0.6f * 0.5f, GameObject.Find("FlashSound").GetComponent<AudioSource>().lastOneShotVolume, 3);
    }

    [Fact]
    public void SettingsSceneUnlocksAllLevelsDeletesProgressAndReturnsToTheMapByBackOrEscape()
    {
        var game = TestGame.Start();
        game.Run("click SettingsButton");
        // In SettingsScene, Escape goes back to the map rather than closing a panel.
        game.Run("key Escape");
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
        game.Run("click SettingsButton");
        game.Run("click UnlockAllButton");
        Assert.True(ProgressMeownager.GetAllLevelsUnlocked());
        game.Run("click DeleteProgressButton");
        // UnlockAll and DeleteProgress set and clear the all-unlocked flag without leaving
        // SettingsScene.
        Assert.False(ProgressMeownager.GetAllLevelsUnlocked());
        Assert.Equal("SettingsScene", SceneManager.GetActiveScene().name);

        game.Run("click TabGameplayButton");
        // The gameplay tab's unlock button leads back to the map; 20 frames later all five nodes
        // show Unlocked and none has the grey locked tile colour.
        game.Run("click UnlockAllLevelsButton");
        game.Run("frames 20");
        string map = game.Run("dump");
        Assert.StartsWith("scene LevelSelect\n", map);
        Assert.Equal(new[] { "Unlocked", "Unlocked", "Unlocked", "Unlocked", "Unlocked" }, Array.ConvertAll(new[] { 1, 2, 3, 4, 5 }, id => NewGame.NodeState(map, id)));
        Assert.DoesNotContain("colour(0.35,0.35,0.35,1)", map);
        Assert.Contains("TimeTraveler(Clone)", map);

        // Clearing from the map's settings returns to the map, relocking level 2 and greying its
        // tile.
        foreach (string command in new[] { "click SettingsButton", "click TabGameplayButton", "click ClearSaveDataButton", "click Clear Button" }) game.Run(command);
        map = game.Run("dump");
        Assert.StartsWith("scene LevelSelect\n", map);
        Assert.Equal("Locked", NewGame.NodeState(map, 2));
        Assert.Matches(@"B \(2\) .*colour\(0.35,0.35,0.35,1\)", map);
        game.Run("click SettingsButton");
        game.Run("click BackButton");
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void InfoSceneFitsItsPanelOpensItsLinksAndReturnsByBackOrEscape()
    {
        var game = TestGame.Start();
        game.Run("click InfoButton");
        string dump = game.Run("dump");
        // The panel is centred at (960, 540); Title and Back sit 410.4 above and below it, at
        // 950.4 and 129.6.
        Assert.Contains("InfoPanel (960, 540, 0)", dump);
        Assert.Contains("Title (960, 950.4, 0)", dump);
        Assert.Contains("BackButton (960, 129.6, 0)", dump);
        // Console.Out is swapped for a StringWriter to catch the OpenURL lines the buttons print,
        // and restored in finally even if a click throws.
        TextWriter console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { game.Run("click WebsiteButton"); game.Run("click CommunityButton"); }
        finally { Console.SetOut(console); }
        // Carriage returns are stripped so the comparison holds whatever line ending the console
        // uses.
        Assert.Equal("OpenURL: https://example.com/\nOpenURL: https://example.com/community\n", printed.ToString().Replace("\r", ""));

        game.Run("click BackButton");
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
        // Escape returns to the map as Back did.
        game.Run("click InfoButton");
        game.Run("key Escape");
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
    }

    // Two runs of the player on one save: the first starts from a save older than the save version, the second finds what the first set.
    [Fact]
    public void FirstStartMigratesAnOldSaveOnceThenSettingsAndProgressSurviveARestartAndQuitEndsThePlayer()
    {
        // A new temporary directory is the save both runs share.
        string data = TestGame.NewTempDir();
        // An old-format PlayerPrefs.json: level progress keyed by level name, and a music volume
        // of 0.1.
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"LEVEL_PROGRESS\": \"{\\\"FirstOrder\\\":\\\"NormalDone\\\"}\", \"SETTINGS_MusicVolume\": 0.1}");
        string first = NewGame.Play(data, "dump", "click SettingsButton", "set FrameRateDropdown 0", "set DisplayModeDropdown 1", "set ResolutionDropdown 0", "dump SettingsMenu",
            "set FPSCounterToggle on", "set CameraSwayToggle off", "click TabAudioButton", "set MasterVolumeSlider 0.5", "set MusicVolumeSlider 0.8",
            "set SFXVolumeSlider 0.3", "click TabGameplayButton", "click UnlockAllLevelsButton", "click QuitButton", "dump");
        // Two scene headings come from the first dump and the settings dump; the dump after
        // QuitButton prints nothing because Quit ends the player.
        Assert.Equal(2, Regex.Matches(first, "^scene ", RegexOptions.Multiline).Count);
        // Resolution index 0 is 1280 x 720, so the panel's centre moves to (640, 360).
        Assert.Contains("\nSettingsMenu (640, 360, 0)", first);
        // NodeState reads the first match, the dump taken before unlocking, where level 2 is still
        // Locked.
        Assert.Equal("Locked", NewGame.NodeState(first, 2));
        // The first dump shows the menu music at volume 1, not the old save's 0.1.
        Assert.Contains("MenuMusic (0, 0, 0) [audio menu volume 1 playing]", first);

        // Split on scene headings, part 1 is the map dump, part 2 the display tab and part 3 the
        // audio tab.
        string[] second = Regex.Split(NewGame.Play(data, "frames 20", "dump", "click SettingsButton", "dump SettingsMenu", "click TabAudioButton", "dump SettingsMenu"), "^scene ", RegexOptions.Multiline);
        Assert.Equal(new[] { "Unlocked", "Unlocked", "Unlocked", "Unlocked", "Unlocked" }, Array.ConvertAll(new[] { 1, 2, 3, 4, 5 }, id => NewGame.NodeState(second[1], id)));
        // The restarted map plays music at 0.5 × 0.8 = 0.4, and every level is unlocked as the
        // first run left it.
        Assert.Contains("MenuMusic (0, 0, 0) [audio menu volume 0.4 playing]", second[1]);
        Assert.Contains("label \"FPS: ", second[1]);
        // The display tab still holds the first run's choices: 30 fps, Windowed, 1280 x 720, FPS
        // counter on, sway off.
        NewGame.InOrder(second[2], "[dropdown 0: 30]", "[dropdown 1: Windowed]", "[dropdown 0: 1280 x 720]", "FPSCounterToggle", "[toggle on]", "CameraSwayToggle", "[toggle off]");
        NewGame.InOrder(second[3], "[slider 0.5]", "[slider 0.8]", "[slider 0.3]");
    }
}
