// The custom levels menu: a new level is made in the editor, saved, listed, played and won; levels are imported
// from and exported to files chosen in the file dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CustomLevelsTests
{
    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void NewLevelIsEditedSavedListedPlayedAndWon()
    {
        var errors = new List<string>();
        // Collects error and exception messages from Unity's log, and the test asserts at the end
        // that there are none. The finally removes the handler so the static event keeps no
        // handler from this test.
        void Log(string message, string stack, LogType type) { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); }
        Application.logMessageReceived += Log;
        try
        {
            string data = TestGame.NewTempDir(), folder = Path.Combine(data, "CreatedLevels", "Level 1");
            var game = TestGame.Start("CustomLevelSelectMenu", dataDir: data);
            game.Run("click NewButton");
            game.Run("frames 60");
            Assert.Equal("LevelEditor", Scene);
            // Making the level writes its thumbnail at once, next to where the JSON is saved on
            // quit.
            Assert.True(File.Exists(Path.Combine(folder, "Level 1 - Image.png")));

            foreach (string command in "tile 2 4;down;up;click CustomerPaletteButton;tile 6 4;down;up;click QuitButton;frames 60".Split(';')) game.Run(command);
            Assert.Equal("CustomLevelSelectMenu", Scene);
            var saved = LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(Path.Combine(folder, "Level 1.json")));
            // The first placement, made before any palette button is pressed, is saved as a
            // Dispenser; the second, after the customer palette is chosen, as a Customer, in that
            // order.
            Assert.Equal(new[] { "Dispenser", "Customer" }, saved.GetMachineBlueprints().Select(b => (string)b["type"]));
            string menu = game.Run("dump LevelList");
            Assert.Contains("[image Level 1 - Image]", menu);
            Assert.Contains("Play Level 1", menu);

            game.Run("click Play Level 1");
            // A custom level runs with lastLoadedLevel -1 and starts with the two saved machines.
            Assert.Equal(("Gameplay", -1, 2), (Scene, Main.lastLoadedLevel, LevelInfo.GetPlacedMachines().Count));
            // One drag draws conveyors from the dispenser at (2, 4) through (2, 3), (3, 3), (3, 5)
            // and (6, 5) to the customer at (6, 4). Space starts the run and 300 frames let it
            // win.
            foreach (string command in "tile 2 4;down;tile 2 3;tile 3 3;tile 3 5;tile 6 5;tile 6 4;up;key Space;frames 300".Split(';')) game.Run(command);
            Assert.Contains("WinMenu", game.Run("dump"));
            game.Run("click MenuButton");
            Assert.Equal("CustomLevelSelectMenu", Scene);
            Assert.Empty(errors);
        }
        finally { Application.logMessageReceived -= Log; }
    }

    [Fact]
    public void ImportedLevelIsListedAndExportWritesWhereTheDialogSays()
    {
        string source = Path.Combine(TestGame.RepoRoot, "Assets", "Resources", "Levels", "FirstOrder.json");
        string answer = source, exported = Path.Combine(TestGame.NewTempDir(), "exported.json");
        // The lambda reads the local variable at each call, so reassigning answer below changes
        // what the next file dialog returns.
        SFB.StandaloneFileBrowser.ReadAnswer = () => answer;
        try
        {
            var game = TestGame.Start("CustomLevelSelectMenu");
            game.Run("click ImportButton");
            Assert.Contains("[text \"First Order\"]", game.Run("dump LevelList"));

            answer = exported;
            game.Run("click Export First Order");
            // Export must copy the imported level file unchanged, text for text.
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(exported));

            game.Run("key Escape");
            Assert.Equal("LevelSelect", Scene);
        }
        finally { SFB.StandaloneFileBrowser.ReadAnswer = Console.ReadLine; }
    }
}
