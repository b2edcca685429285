// The level editor's tools as a user drives them: palette, Brush, Eraser, Fill, Move, Edit, size and name,
// Play, Export and Quit, and a mainline level opened from the map with Caps Lock and written back.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EditorToolsTests
{
    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Each machine becomes "Type@x,y", and the strings are sorted before joining, so comparisons
    /// ignore placement order; an empty board gives "", e.g. "Oven@1,1 Oven@3,1".
    /// </summary>
    static string Board => string.Join(" ", LevelInfo.GetPlacedMachines().Select(m => $"{m.GetMachineType().GetName()}@{m.GetX()},{m.GetY()}").OrderBy(s => s));
    static int Count(string type) => LevelInfo.GetPlacedMachines().Count(m => m.GetMachineType().GetName() == type);
    /// <summary>
    /// The tests call this only on tiles they have just filled, because the result of GetMachineAt
    /// is used without a null check.
    /// </summary>
    static string Blueprint(int x, int y) => JsonConvert.SerializeObject(LevelInfo.GetMachineAt(x, y).GenerateBlueprint());
    /// <summary>
    /// The split is on ';' with no trimming, so a command must not have spaces around the
    /// separators; the parts run in order.
    /// </summary>
    static void Run(GamePlayer game, string commands) { foreach (string command in commands.Split(';')) game.Run(command); }

    // The editor on an empty 9x9 level, as opened with no level chosen.
    static GamePlayer Editor()
    {
        // Clearing these statics, including the editor-load flag, makes the editor open the empty
        // 9x9 level whatever an earlier test left set.
        LevelEditor.LevelEditorInfo.currentLevelBlueprint = null;
        LevelEditor.LevelEditorInfo.justCreated = false;
        LevelInfo.editorLevelLoad = false;
        return TestGame.Start("LevelEditor");
    }

    [Fact]
    public void PalettePickSelectsBrushWhichPaintsAndEraserAndRightDragRemove()
    {
        var game = Editor();
        // Eraser is clicked first so that the checks below prove a palette pick switches the tool
        // back to Brush.
        Run(game, "click EraserButton;click OvenPaletteButton");
        string ui = game.Run("dump LevelEditorToolsPanel") + game.Run("dump LevelEditorPalettePanel");
        // The selected palette button is tinted blue and the others are transparent, while the
        // active tool's SelectedCircle is opaque black.
        Assert.Matches(@"OvenPaletteButton [^\n]*colour\(0.23,0.51,0.96,1\)", ui);
        Assert.Matches(@"DispenserPaletteButton [^\n]*colour\(0,0,0,0\)", ui);
        Assert.Matches(@"BrushButton [^\n]*\n\s*SelectedCircle [^\n]*colour\(0,0,0,1\)", ui);
        Assert.Matches(@"EraserButton [^\n]*\n\s*SelectedCircle [^\n]*colour\(0,0,0,0\)", ui);

        // One drag paints every tile it passes over: (1,1), (2,1) and (3,1).
        Run(game, "tile 1 1;down;tile 2 1;tile 3 1;up");
        Assert.Equal("Oven@1,1 Oven@2,1 Oven@3,1", Board);
        Run(game, "click EraserButton;tile 2 1;down;up");
        Assert.Equal("Oven@1,1 Oven@3,1", Board);
        // "down 1" and "up 1" use the right button, so even with Oven picked this drag erases.
        // Going from (3,1) to (1,1) it crosses the emptied (2,1) and leaves nothing.
        Run(game, "click OvenPaletteButton;tile 3 1;down 1;tile 1 1;up 1");
        Assert.Equal("", Board);
    }

    [Fact]
    public void FillCoversTheConnectedRegionOfAWideBoardAndMoveDropsOrSnapsBack()
    {
        var game = Editor();
        // "+" widens the board to 10. The crate line runs from y 0 and then through y 1..8, giving
        // 9 crates as a wall at x 4.
        Run(game, "click + Button;click CratePaletteButton;tile 4 0;down;" + string.Join(";", Enumerable.Range(1, 8).Select(y => $"tile 4 {y}")) + ";up");
        // Fill from (9,0) covers only the region connected to it, which is columns 5..9 across 9
        // rows, so 5 × 9 = 45 ovens. The wall stops it, so the smallest x stays 4.
        Run(game, "click OvenPaletteButton;click FillButton;tile 9 0;down;up");
        Assert.Equal((10, 9, 45, 4), (LevelInfo.GetWidth(), Count("Crate"), Count("Oven"), LevelInfo.GetPlacedMachines().Min(m => m.GetX())));

        // While a machine is held it leaves the grid, so (4,4) reads empty, and its clone follows
        // the pointer without snapping: tile y 4.3 shows as 0.3.
        Run(game, "click MoveButton;tile 4 4;down;tile 2 4.3");
        Assert.Null(LevelInfo.GetMachineAt(4, 4));
        Assert.Contains("Crate(Clone) (-2.5, 0.3, 0)", game.Run("dump"));
        // Release at (2,4) drops the crate there. Then a drag to x 15, off the 10-wide board,
        // snaps it back to the same tile and the same world position.
        Run(game, "up;tile 2 4;down;tile 15 4;up");
        Assert.Equal("Crate", LevelInfo.GetMachineTypeAt(2, 4)?.GetName());
        Assert.Contains("Crate(Clone) (-2.5, 0, 0)", game.Run("dump"));
    }

    [Fact]
    public void EditPicksADispensersItemAndEditsOtherMachinesAsJson()
    {
        var game = Editor();
        // The Dispenser goes to (2,2) and the Oven to (3,3), and an Edit click on the dispenser
        // opens the item picker.
        Run(game, "tile 2 2;down;up;click OvenPaletteButton;tile 3 3;down;up;click EditButton;tile 2 2;down;up");
        string picker = game.Run("dump LevelEditorPopupCanvas");
        Assert.Contains("ItemPicker(Clone) (780, 405, 0)", picker);
        Assert.Contains("Sushi_Button (487.5, 432, 0) [image Sushi] [button]", picker);
        game.Run("click Pizza_Button");
        Assert.Contains("\"itemType\":\"Pizza\"", Blueprint(2, 2));

        // In Edit mode, Shift with a click on a dispenser opens the JSON editor instead of the
        // picker.
        Run(game, "hold LeftShift;tile 2 2;down;up;release LeftShift");
        Assert.Contains("JsonEditor(Clone)", game.Run("dump LevelEditorPopupCanvas"));
        game.Run("click ButtonCancel");
        Assert.DoesNotContain("JsonEditor", game.Run("dump LevelEditorPopupCanvas"));

        Run(game, "tile 3 3;down;up");
        // The oven's editor shows its editable fields one per line with no braces. Text typed in
        // that brace-less form is merged into its blueprint on Confirm.
        Assert.Contains("[input \"\"direction\": \"Right\"\n\"draggable\": true\"]", game.Run("dump InputField"));
        Run(game, "set InputField \"direction\": \"Up\", \"draggable\": false;click ButtonConfirm");
        Assert.Contains("\"type\":\"Oven\",\"direction\":\"Up\",\"draggable\":false,\"x\":3,\"y\":3", Blueprint(3, 3));
        Assert.DoesNotContain("JsonEditor", game.Run("dump"));
        // Malformed JSON is refused and the oven stays.
        Run(game, "tile 3 3;down;up;set InputField \"direction\": ;click ButtonConfirm");
        // Malformed text leaves the blueprint as it was.
        Assert.Contains("\"type\":\"Oven\",\"direction\":\"Up\"", Blueprint(3, 3));
    }

    [Fact]
    public void SizeControlsClampAndDropMachinesOutside()
    {
        var game = Editor();
        Run(game, "tile 1 1;down;up;tile 7 7;down;up");
        // Twelve "+" clicks take width 9 up to its cap of 20. Seven clicks on the second "-" would
        // take height 9 to 2, but it stops at 3, so the machine at (7,7) is dropped and (1,1)
        // stays.
        Run(game, string.Join(";", Enumerable.Repeat("click + Button", 12).Concat(Enumerable.Repeat("click - Button#2", 7))));
        string panel = game.Run("dump LevelSizePanel");
        Assert.Matches(@"Width[^\n]*\n(.*\n){2}\s*Label [^\n]*\[text ""20""\]", panel);
        Assert.Matches(@"Height[^\n]*\n(.*\n){2}\s*Label [^\n]*\[text ""3""\]", panel);
        Assert.Equal((20, 3, "Dispenser@1,1"), (LevelEditor.GetCurrentLevelWidth(), LevelEditor.GetCurrentLevelHeight(), Board));
    }

    [Fact]
    public void PlayOpensTheEditedLevelWhereRestartReloadsItAndQuitReturnsWithTheEdits()
    {
        var game = Editor();
        // Play carries the edited level into Gameplay.
        Run(game, "tile 2 4;down;up;click CustomerPaletteButton;tile 6 4;down;up;click PlayButton");
        Assert.Equal(("Gameplay", "Customer@6,4 Dispenser@2,4"), (Scene, Board));
        // The drag starts on the dispenser yet draws belts on (3,4) and (4,4); Restart then
        // reloads the level without them.
        Run(game, "tile 2 4;down;tile 3 4;tile 4 4;up");
        Assert.Equal(2, Count("Conveyor"));
        Run(game, "click RestartButton;frames 2");
        Assert.Equal(("Gameplay", "Customer@6,4 Dispenser@2,4"), (Scene, Board));
        Run(game, "click QuitButton;frames 2");
        Assert.Equal(("LevelEditor", "Customer@6,4 Dispenser@2,4"), (Scene, Board));
    }

    [Fact]
    public void ExportWritesTheLevelAndItsScreenshotThenQuitGoesBackUnchanged()
    {
        // A temporary data folder holds one custom level, Test, that is opened from the custom
        // level menu.
        string data = TestGame.NewTempDir(), folder = Path.Combine(data, "CreatedLevels", "Test");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Test.json"), "{\"name\": \"Test\", \"width\": 9, \"height\": 9, \"boundingBoxes\": [{\"x1\": 0, \"y1\": 0, \"x2\": 8, \"y2\": 8}], \"machineBlueprints\": []}");
        var game = TestGame.Start("CustomLevelSelectMenu", dataDir: data);
        // The sixty frames give Export time to write its files, and the editor stays open
        // afterwards.
        Run(game, "click Edit Test;tile 2 4;down;up;set NameInput Renamed;click ExportButton;frames 60");
        Assert.Equal(("LevelEditor", "Dispenser@2,4"), (Scene, Board));
        Assert.Contains("[input \"Renamed\"]", game.Run("dump NameInput"));
        // The new name goes inside the file, but the file keeps its name Test.json; the screenshot
        // is written beside it.
        var saved = LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(Path.Combine(folder, "Test.json")));
        Assert.Equal(("Renamed", "Dispenser"), (saved.name, (string)saved.GetMachineBlueprints().Single()["type"]));
        // LoadImage replaces the 2x2 placeholder with the image's own size.
        var image = new Texture2D(2, 2);
        Assert.True(image.LoadImage(File.ReadAllBytes(Path.Combine(folder, "Test - Image.png"))));
        Assert.Equal((512, 512), (image.width, image.height));

        // Quit right after Export must not write the file again, so its timestamp is compared.
        DateTime written = File.GetLastWriteTimeUtc(Path.Combine(folder, "Test.json"));
        Run(game, "click QuitButton;frames 2");
        Assert.Equal("CustomLevelSelectMenu", Scene);
        Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(folder, "Test.json")));
    }

    [Fact]
    public void CapsLockOpensAMainlineLevelWhoseExportAndQuitWriteItBackIntoAssets()
    {
        var game = TestGame.Start(copyAssets: true);
        string levels = Path.Combine(Application.dataPath, "Resources", "Levels"), json = Path.Combine(levels, "FirstOrder.json");
        // The thumbnails' bytes are read before any edit so the test can show that Export rewrites
        // them.
        var thumbnails = new[] { "FirstOrder", "FirstOrder - Blurred" }.Select(n => Path.Combine(levels, "Thumbnails", n + ".png")).ToDictionary(f => f, File.ReadAllBytes);
        // Clicking a map tile with Caps Lock held opens that mainline level in the editor rather
        // than in Gameplay; FirstOrder has 4 machines.
        Run(game, "hold CapsLock;click B (1);release CapsLock;frames 2");
        Assert.Equal(("LevelEditor", 4), (Scene, LevelInfo.GetPlacedMachines().Count));
        Assert.Contains("[input \"First Order\"]", game.Run("dump NameInput"));

        // Export writes the added oven straight into the level's asset JSON, giving 4 + 1 = 5
        // blueprints.
        Run(game, "click OvenPaletteButton;tile 0 0;down;up;click ExportButton;frames 60");
        Assert.Equal(("LevelEditor", 5), (Scene, LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(json)).GetMachineBlueprints().Count));
        Assert.All(thumbnails, t => Assert.NotEqual(t.Value, File.ReadAllBytes(t.Key)));

        // Escape leaves the editor for the map and writes the level again, so the erased machine
        // takes the count back to 4.
        Run(game, "click EraserButton;tile 4 4;down;up;key Escape;frames 60");
        Assert.Equal(("LevelSelect", 4), (Scene, LevelInfo.LevelBlueprint.UnserializeLevelJson(File.ReadAllText(json)).GetMachineBlueprints().Count));
        // The map and Gameplay, in the same run, load the level as saved.
        Run(game, "click B (1);frames 2");
        // Gameplay then loads the file as saved: an oven at (0,0) and nothing at (4,4).
        Assert.Equal(("Gameplay", "Oven", null), (Scene, LevelInfo.GetMachineAt(0, 0)?.GetName(), LevelInfo.GetMachineAt(4, 4)));
    }
}
