// What Gameplay asks the renderer to draw, as `dump` lists it: the floor highlight by case, belt scales, steam and
// frost, the outline and steam post-process effects with the colour table, and FlatColor index materials.
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using Xunit;

public class RenderingTests
{
    static string Line(string dump, string start) => dump.Split('\n').FirstOrDefault(l => l.StartsWith(start)) ?? "";
    static string Highlight(GamePlayer game, string commands)
    {
        foreach (string command in commands.Split(';')) game.Run(command);
        return Line(game.Run("dump"), "buffer Main Camera AfterImageEffects \"Floor Highlight Decal\":");
    }

    // Leap of Faith (10×5, tile (x, y) at world (x - 4.5, y - 2)): dispenser (0,0) →, faith plates (2,2) and (5,2) (range 3).
    [Fact]
    public void FloorHighlightShowsEachCaseAtTheHoveredTileAndNoneWhilePlaying()
    {
        Main.lastLoadedLevel = 3;
        var game = TestGame.Start("Gameplay");
        string dump = game.Run("dump");
        Assert.Matches(@"Floor Tile \(-4.5, -2, 1\) \[material FlatColor Index 0\]\n  Floor Tile \(-4.5, -1, 1\) \[material FlatColor Index 1\]", dump);

        string empty = Highlight(game, "tile 1.3 0;frames 15");
        Assert.Matches(@"FloorHoverOutline x1 .*at \(-3.5, -2, 0\); FloorHoverConveyorLeft x1 .*at \(-3.5, -2, -0.3\)$", empty);
        Assert.Contains("FloorHoverConveyorNone x1", Highlight(game, "tile 1.3 3;frames 15"));
        string plate = Highlight(game, "tile 5 2;frames 15");
        Assert.Matches(@"RedTarget x2 .*at \(3.5, 0, 0\); FloorHoverOutline x1 .*; FloorHoverMove x1 .*at \(0.5, 0, 0\)$", plate);
        string dragging = Highlight(game, "down;tile 5 4;frames 10");
        Assert.Matches(@"RedTarget x3 .*; FloorHoverMove x1 .*at \(0.5, 2, 0\)$", dragging);
        game.Run("tile 5 2"); game.Run("up");
        Assert.Matches(@"FloorHoverDrawing x1 .*at \(-3.5, -1, 0\)$", Highlight(game, "tile 1 0;down;tile 1 1;frames 10"));
        Assert.Matches(@"FloorHoverConveyorArrow x1 .*at \(-3.5, -1, -0.3\) rot 90$", Highlight(game, "up;tile 1 1.3;frames 15"));

        game.Run("tile 1 2"); game.Run("down"); game.Run("tile 2 2"); game.Run("up");
        Assert.EndsWith("nothing", Highlight(game, "key Space;frames 90"));
        // The gelato dispensed is cold: its frost flakes orbit it.
        string flakes = Line(game.Run("dump"), "        Flake1");
        game.Run("frames 2");
        Assert.NotEqual(flakes, Line(game.Run("dump"), "        Flake1"));
        Assert.StartsWith("        Flake1", flakes);
    }

    // Hot Plate: the belt drawn through the oven carries scales that move; the hot sashimi's steam wisps sway and the
    // steam composite draws them after the outline pass, which runs with the baked colour table.
    [Fact]
    public void BeltScalesAnimateAndThePostProcessEffectsRunEveryFrame()
    {
        Main.lastLoadedLevel = 2;
        var game = TestGame.Start("Gameplay");
        int Scales(string dump) => int.Parse(Regex.Match(dump, "\"Conveyor Scale DepthNormals\": ScaleTail x(\\d+)").Groups[1].Value);
        int before = Scales(game.Run("dump"));
        foreach (string command in "tile 1 6;down;tile 6 6;tile 6 3;up".Split(';')) game.Run(command);
        string built = game.Run("dump");
        Assert.True(Scales(built) >= before + 6, built);
        string draw = Line(built, "draw Mat1 {_Color=(0.02, 0.00, 0.00, 1.00)}: ScaleTail x");
        game.Run("frames 10");
        Assert.NotEqual(draw, Line(game.Run("dump"), "draw Mat1 {"));
        Assert.Contains(" first at ", draw);
        Assert.Equal("buffer Main Camera BeforeImageEffects \"PostProcessOutline\": blit x6 with PostProcess - Outline Post Process pass 0,1,2,3,4,5 to _PostProcessTemp0", Line(built, "buffer Main Camera BeforeImageEffects \"PostProcessOutline\""));
        Assert.Matches(@"^globals _OutlineSlotMappedColors=Vector4\[512\] \([1-9]\d* set\)", Line(built, "globals"));

        foreach (string command in "key Space;frames 100".Split(';')) game.Run(command);
        string hot = game.Run("dump");
        Assert.Matches(@"SteamComposite"": blit x1 pass 0 to CameraTarget; Fullscreen Triangle x1 with Hidden/SteamDepthDilate pass 0 .*; Line1 x1 with SteamWisp .*; Line3 x1 with SteamWisp", hot);
        string wisp = Line(hot, "        Line1");
        game.Run("frames 1");
        Assert.Contains("[line 8 points", wisp);
        Assert.NotEqual(wisp, Line(game.Run("dump"), "        Line1"));
    }

    // A 56×56 board of belts (an imported level) puts 1176 scales in each material's list: they are drawn in slices.
    [Fact]
    public void MoreThan1023ScalesOfOneMaterialAreDrawnInSlices()
    {
        string belts = string.Join(", ", Enumerable.Range(0, 56 * 56).Select(i => $"{{'type': 'Conveyor', 'x': {i % 56}, 'y': {i / 56}}}"));
        Main.lastLoadedLevel = LevelInfo.CustomLevelId;
        LevelInfo.editorLevelLoad = true;
        LevelInfo.editorLevelBlueprint = LevelInfo.LevelBlueprint.UnserializeLevelJson("{'width': 56, 'height': 56, 'boundingBoxes': [{'x1': 0, 'y1': 0, 'x2': 55, 'y2': 55}], 'machineBlueprints': [" + belts + "]}");
        string draw = Line(TestGame.Start("Gameplay").Run("dump"), "draw Mat1 {");
        LevelInfo.editorLevelLoad = false;
        Assert.Contains("ScaleTail x1023, ScaleTail x153, ScaleBody x1023, ScaleBody x153, ScaleTip x1023, ScaleTip x153 first at", draw);
    }
}
