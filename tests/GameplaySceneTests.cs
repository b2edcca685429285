// The Gameplay scene: the chosen level's machines, the side buttons LevelInfo wires, a belt drawn with the mouse.
using Xunit;

public class GameplaySceneTests
{
    [Fact]
    public void GameplayShowsTheLevelAndSideButtonsAndABeltDrawnWithTheMouse()
    {
        // Gameplay opens the level that this static names, and it is set before the game starts.
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay");
        string before = game.Run("dump");
        foreach (string name in new[] { "Dispenser(Clone) (-2, 0, 0)", "Customer(Clone) (2, 0, 0)", "Crate(Clone) (0, 0, 0)", "[sprite Sushi]",
                 "PlayButton (60, 960, 0) [image PlayIcon] [button]", "UndoButton", "RedoButton", "RestartButton", "QuitButton", "SettingsButton", "SpeedButton" })
            Assert.Contains(name, before);
        // No belts exist before the drawing.
        Assert.DoesNotContain("Conveyor(Clone)", before);

        // A drag from the dispenser's tile through (3,4) to (3,5) lays two belts, and the first
        // one is rotated 90° to point up at the second.
        foreach (string command in new[] { "tile 2 4", "down", "tile 3 4", "tile 3 5", "up" }) game.Run(command);
        game.Run("click PlayButton");
        string after = game.Run("dump");
        Assert.Contains("Conveyor(Clone) (-1, 0, 0)\n  Rotate (-1, 0, 0) rot(-0, 0, 90)", after);
        Assert.Contains("Conveyor(Clone) (-1, 1, 0)", after);
        // Pressing Play swaps the button's icon to the pause icon.
        Assert.Contains("PlayButton (60, 960, 0) [image PauseIcon]", after);
    }
}
