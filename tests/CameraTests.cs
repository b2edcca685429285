// The Gameplay camera rig (orbit drag, idle sway) and the customers' word bubbles that face it, as `dump` shows them.
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Takes the first dump line that starts with Main Camera at six spaces of indent, its depth in
    /// the hierarchy. First throws if no line matches, so a renamed or moved camera fails the test
    /// here.
    /// </summary>
    static string CameraLine(GamePlayer game) => game.Run("dump").Split('\n').First(l => l.StartsWith("      Main Camera"));

    // Build mode orbits only where no drawing or dragging starts: off the board (in bounds every tile starts one).
    [Fact]
    public void LeftDragOffTheBoardTurnsTheViewAndADragThatDrawsDoesNot()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay");
        // With the sway off, only the drags below can move the camera, so the comparisons of whole
        // lines hold.
        SettingsManager.SetEnableCameraSway(false);
        game.Run("frames 1");
        string start = CameraLine(game);
        // This drag starts on board tile (3, 6), so it lays a conveyor and leaves the camera line
        // as it was.
        foreach (string command in "tile 3 6;down;screen 600 450;screen 500 400;up".Split(';')) game.Run(command);
        Assert.Equal(start, CameraLine(game));
        Assert.Contains("Conveyor(Clone)", game.Run("dump"));
        // Tile (-3, 4) lies off the board, so this drag orbits the view. Both the part before "
        // rot(" (the position) and the rotation must change.
        foreach (string command in "tile -3 4;down;screen 700 500;screen 600 450;up".Split(';')) game.Run(command);
        string turned = CameraLine(game);
        Assert.NotEqual(start.Split(" rot(")[0], turned.Split(" rot(")[0]);
        Assert.NotEqual(start.Split(" rot(")[1], turned.Split(" rot(")[1]);
        // The button is already up, so moving the pointer must not turn the view any further.
        game.Run("screen 900 700");
        Assert.Equal(turned, CameraLine(game));
    }

    [Fact]
    public void CameraSwayToggleSwitchesTheIdleSway()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay");
        game.Run("click SettingsButton");
        game.Run("set CameraSwayToggle off");
        string still = CameraLine(game);
        // With the toggle off, 30 frames leave the line unchanged. After it is switched on, the
        // same 30 frames must move the camera.
        game.Run("frames 30");
        Assert.Equal(still, CameraLine(game));
        game.Run("set CameraSwayToggle on");
        game.Run("frames 30");
        Assert.NotEqual(still, CameraLine(game));
    }

    // Customers facing up, down and left; two stacked in a column get the milder photo roll that overrides the global one.
    [Fact]
    public void WordBubblesFaceTheCameraAndPhotoModeRollsThemStackedOnesLess()
    {
        Main.lastLoadedLevel = 1;
        var game = TestGame.Start("Gameplay");
        LevelInfo.LoadLevelBeingEdited(LevelInfo.LevelBlueprint.UnserializeLevelJson("{\"name\": \"\", \"width\": 9, \"height\": 9, \"boundingBoxes\": [{\"x1\": 0, \"y1\": 0, \"x2\": 8, \"y2\": 8}], \"machineBlueprints\": [" +
            "{\"type\": \"Customer\", \"x\": 1, \"y\": 1, \"direction\": \"Up\", \"itemType\": \"Sushi\"}, {\"type\": \"Customer\", \"x\": 1, \"y\": 2, \"direction\": \"Down\", \"itemType\": \"Sushi\"}, {\"type\": \"Customer\", \"x\": 6, \"y\": 4, \"direction\": \"Left\", \"itemType\": \"Sushi\"}]}"));
        game.Run("frames 1");
        string camera = CameraLine(game).Trim();
        // Cuts out the camera's rotation text, from " rot(" up to the component list that opens
        // with " [", so it can be matched at the end of each bubble's line.
        string rotation = camera.Substring(camera.IndexOf(" rot("), camera.IndexOf(" [") - camera.IndexOf(" rot("));
        string[] bubbles = game.Run("dump").Split('\n').Where(l => l.Contains("WordBubble")).ToArray();
        Assert.Equal(3, bubbles.Length);
        Assert.All(bubbles, b => Assert.EndsWith(rotation + " <Billboard>", b));

        // Angle in degrees between the camera's rotation and the rotation of the Billboard nearest
        // grid cell (x, y). The 1.3-unit radius picks a single bubble even for the stacked pair.
        float Roll(int x, int y) => Quaternion.Angle(Camera.main.transform.rotation, GameObject.FindObjectsOfType<Billboard>()
            .First(b => Vector3.Distance(b.transform.position, Utility.GridToWorld(x, y)) < 1.3f).transform.rotation);
        MainlineThumbnailGenerator.EnterPhotoMode();
        game.Run("frames 1");
        // Rounding hides float noise. The stacked pair at (1, 1) and (1, 2) must each be 35
        // degrees off the camera, and the bubble at (6, 4) 145 degrees.
        Assert.Equal((35f, 35f, 145f), (Mathf.Round(Roll(1, 1)), Mathf.Round(Roll(1, 2)), Mathf.Round(Roll(6, 4))));
        MainlineThumbnailGenerator.ExitPhotoMode();
        game.Run("frames 1");
        // Leaving photo mode must bring every bubble back to the camera's exact rotation.
        Assert.Equal((0f, 0f, 0f), (Mathf.Round(Roll(1, 1)), Mathf.Round(Roll(1, 2)), Mathf.Round(Roll(6, 4))));
    }
}
