// The menu music through the menu scenes, and the credits from the map's credits button to their end.
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CreditsTests
{
    /// <summary>
    /// Null when no MenuMusic object exists, so callers can assert its absence as well as its
    /// state.
    /// </summary>
    static AudioSource MenuMusic() => GameObject.Find("MenuMusic")?.GetComponent<AudioSource>();

    [Fact]
    public void MenuMusicPlaysAtMasterTimesMusicInTheMenusAndFadesIntoTheRollingCreditsThatADoubleEscapeSkips()
    {
        var game = TestGame.Start();
        game.Run("click SettingsButton");
        Assert.Null(MenuMusic());
        foreach (string command in new[] { "click TabAudioButton", "set MasterVolumeSlider 0.5", "set MusicVolumeSlider 0.6", "click BackButton" }) game.Run(command);
        // The volume is master times music: 0.5 × 0.6 = 0.3.
        Assert.Contains("\nMenuMusic (0, 0, 0) [audio menu volume 0.3 playing]\n", game.Run("dump"));
        AudioSource music = MenuMusic();
        foreach (string command in new[] { "click CustomLevelsButton", "key Escape", "click InfoButton", "key Escape" })
        {
            game.Run(command);
            // Comparing references checks that each scene change keeps the same AudioSource and
            // does not make a new one, and that it never stops playing.
            Assert.True(MenuMusic() == music && music.isPlaying, $"music after {command}");
        }

        game.Run("click CreditsButton");
        game.Run("frames 59");
        string fading = game.Run("dump");
        Assert.Contains("CreditsFadeCanvas (960, 540, 0)\n  Overlay (960, 540, 0) [image none colour(0.16,0.11,0.08,0.5)]", fading);
        // After 59 frames the fade is halfway: the overlay's alpha is 0.5 and the music is at
        // 0.15, half of 0.3.
        Assert.Contains("MenuMusic (0, 0, 0) [audio menu volume 0.15 playing]", fading);
        game.Run("frames 62");
        string credits = game.Run("dump");
        Assert.StartsWith("scene Credits\n", credits);
        // Once the Credits scene is up, the menu music object is gone and the credits song plays
        // at the same 0.3.
        Assert.DoesNotContain("MenuMusic (", credits);
        Assert.Contains("CreditsRoll (0, 0, 0) <CreditsRoll> [audio cutecatparty volume 0.3]", credits);
        Assert.Contains("[text \"<size=64><b>Hard to Convey</b></size>\"]", credits);

        // The roll starts at the third bar of the song (about 4.3 s) and moves up 55 units a second.
        float ContentY() => float.Parse(Regex.Match(game.Run("dump Content"), @"\nContent \(960, ([\d.]+),").Groups[1].Value, CultureInfo.InvariantCulture);
        game.Run("frames 300");
        float y = ContentY();
        game.Run("frames 60");
        // A gap of 60 frames stands for one second here, so the roll must rise 55 units. Precision
        // 0 compares both values rounded to whole units.
        Assert.Equal(55f, ContentY() - y, 0);

        game.Run("key Escape");
        Assert.Equal("Credits", SceneManager.GetActiveScene().name);
        // The first Escape must not leave Credits; only the second goes back to the map, where the
        // menu music plays again.
        game.Run("key Escape");
        Assert.Equal("LevelSelect", SceneManager.GetActiveScene().name);
        Assert.True(MenuMusic().isPlaying);
    }

    [Fact]
    public void OnA2160pScreenTheCreditsPlaceTheirTitleAndFirstHeaderThenEndOnTheMapWithoutTheMenuMusic()
    {
        string data = TestGame.NewTempDir();
        // The resolution saved in PlayerPrefs is read at start, which gives the 3840 × 2160 layout
        // that the positions below assume (x 1920 is the centre).
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"SETTINGS_ResolutionWidth\": 3840, \"SETTINGS_ResolutionHeight\": 2160}");
        var game = TestGame.Start("Credits", dataDir: data);
        // Canvas scale 2: the title rests 80 units above the centre, "Game Design" 30 below the bottom edge.
        game.Run("frames 20");
        string laidOut = game.Run("dump Content");
        Assert.Contains("Line (1920, 1160, 0) [text \"<size=64><b>Hard to Convey</b></size>\"]", laidOut);
        Assert.Contains("Line (1920, -30, 0) [text \"<size=44><b>Game Design</b></size>\"]", laidOut);
        game.Run("frames 5050");
        // After 20 + 5050 frames the credits are still on screen.
        Assert.Equal("Credits", SceneManager.GetActiveScene().name);
        // The closing line was snapped to the centre.
        Assert.Contains("\n  Line (1920, 1080, 0) [text \"<size=48><b>Thank you for playing!</b></size>\"]", game.Run("dump CreditsCanvas"));
        game.Run("frames 20");
        string map = game.Run("dump");
        Assert.StartsWith("scene LevelSelect\n", map);
        // Unlike the skip by Escape, the credits that end on their own reach the map with no menu
        // music.
        Assert.DoesNotContain("MenuMusic (", map);
    }
}
