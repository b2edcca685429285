// The LevelEditor scene: it opens on the editor's level with its tool buttons and palette, and the brush paints.
using UnityEngine.SceneManagement;
using Xunit;

public class EditorSceneTests
{
    [Fact]
    public void EditorOpensOnItsLevelAndABrushStrokePlacesAMachine()
    {
        // Static fields keep their values between tests in one process, so clearing the editor's
        // blueprint and just-created flag keeps an earlier test from changing which level opens
        // here.
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = null;
        LevelEditor.LevelEditorInfo.justCreated = false;
        var game = TestGame.Start();
        // Level id 0 leads to the LevelEditor scene, as the check after two frames shows.
        LevelInfo.LoadLevel(0);
        game.Run("frames 2");
        Assert.Equal("LevelEditor", SceneManager.GetActiveScene().name);
        string screen = game.Run("dump");
        foreach (string shown in new[] { "BrushButton", "EraserButton", "FillButton", "MoveButton", "EditButton", "PlayButton", "ExportButton", "QuitButton", "DispenserPaletteButton", "CustomerPaletteButton", "[text \"Level Settings\"]" })
            Assert.Contains(shown, screen);
        // The level opened this way is 9 by 9 with nothing placed.
        Assert.Equal((9, 9, 0), (LevelInfo.GetWidth(), LevelInfo.GetHeight(), LevelInfo.GetPlacedMachines().Count));

        // A press and release on tile (2, 3) with no palette choice made places a Dispenser, so
        // that is the palette's starting pick.
        foreach (string command in new[] { "tile 2 3", "down", "up" }) game.Run(command);
        Assert.Equal("Dispenser", LevelInfo.GetMachineAt(2, 3)?.GetMachineType().GetName());
        // The dump confirms that a scene object was created, not only an entry in the level model.
        Assert.Contains("Dispenser(Clone)", game.Run("dump"));
    }
}
